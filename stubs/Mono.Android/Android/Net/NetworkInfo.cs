// Stand-in for Android.Net.NetworkInfo: the state of a network, here the host's.
namespace Android.Net
{
    public class NetworkInfo : Java.Lang.Object
    {
        public enum DetailedState
        {
            Connected,
            Disconnected
        }

        private readonly bool iConnected;

        internal NetworkInfo(bool connected)
        {
            iConnected = connected;
        }

        public bool IsConnected
        {
            get { return iConnected; }
        }

        public bool IsAvailable
        {
            get { return iConnected; }
        }

        public string TypeName
        {
            // Always "MOBILE" here, whatever the network; Android names the real type, e.g.
            // "WIFI".
            get { return "MOBILE"; }
        }

        public DetailedState GetDetailedState()
        {
            return iConnected ? DetailedState.Connected : DetailedState.Disconnected;
        }
    }
}
