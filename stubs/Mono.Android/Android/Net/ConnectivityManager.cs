// Stand-in for Android.Net.ConnectivityManager: the active network is the host's network.
using System.Net.NetworkInformation;

namespace Android.Net
{
    [Android.Content.SystemService(Android.Content.Context.ConnectivityService)]
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo
        {
            get { return new NetworkInfo(NetworkInterface.GetIsNetworkAvailable()); }
        }

        public ConnectivityType NetworkPreference { get; set; }
    }

    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }
}
