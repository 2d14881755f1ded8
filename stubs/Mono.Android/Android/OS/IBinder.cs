// Stand-in for Android.OS.IBinder: the interface to a bound service.
namespace Android.OS
{
    public interface IBinder
    {
    }
}
