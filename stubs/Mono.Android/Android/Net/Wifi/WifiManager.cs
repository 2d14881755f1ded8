// Stand-in for Android.Net.Wifi.WifiManager: the host's Wi-Fi is not switched.
namespace Android.Net.Wifi
{
    [Android.Content.SystemService(Android.Content.Context.WifiService)]
    public class WifiManager : Java.Lang.Object
    {
        public bool SetWifiEnabled(bool enabled)
        {
            return true;
        }
    }
}
