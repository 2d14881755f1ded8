// Stand-in for Android.OS.Binder: a local IBinder.
namespace Android.OS
{
    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
