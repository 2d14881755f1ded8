// Stand-in for Android.App.Service: a component that activities bind to.
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract class Service : ContextWrapper
    {
        public abstract IBinder OnBind(Intent intent);
    }
}
