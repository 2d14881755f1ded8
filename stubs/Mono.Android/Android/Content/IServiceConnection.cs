// Stand-in for Android.Content.IServiceConnection: told when a bound service is connected.
using Android.OS;

namespace Android.Content
{
    public interface IServiceConnection
    {
        void OnServiceConnected(ComponentName name, IBinder service);

        void OnServiceDisconnected(ComponentName name);
    }
}
