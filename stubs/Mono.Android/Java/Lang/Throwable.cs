// Stand-in for Java.Lang.Throwable: a Java exception, a System.Exception in Xamarin.Android.
using System;

namespace Java.Lang
{
    public class Throwable : System.Exception, IDisposable
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public void Dispose()
        {
        }
    }
}
