// Stand-in for Android.Net.ConnectivityManager: the device's mobile data network is always connected.
namespace Android.Net
{
    [Android.Content.SystemService(Android.Content.Context.ConnectivityService)]
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo
        {
            get { return new NetworkInfo(true); }
        }

        public ConnectivityType NetworkPreference { get; set; }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }
}
