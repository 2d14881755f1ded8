// Stand-in for Java.Lang.Object, the base of Java objects in Xamarin.Android.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class
        {
            get { return new Class(GetType()); }
        }

        public static implicit operator Object(int value)
        {
            return new Integer(value);
        }

        public static implicit operator Object(bool value)
        {
            return new Boolean(value);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
