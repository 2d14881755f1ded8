// Stand-in for Android.Telephony.TelephonyManager and SimState (Mono.Android): one SIM on a test network.
namespace Android.Telephony
{
    public enum SimState
    {
        Unknown = 0,
        Absent = 1,
        Ready = 5
    }

    [Android.Content.SystemService(Android.Content.Context.TelephonyService)]
    public class TelephonyManager : Java.Lang.Object
    {
        private TelephonyManager()
        {
        }

        public SimState SimState
        {
            // All values are fixed: the SIM is always Ready and GetDeviceId ignores its slot;
            // Android reports the real device.
            get { return SimState.Ready; }
        }

        public string NetworkOperator
        {
            get { return "00101"; }
        }

        public bool IsNetworkRoaming
        {
            get { return false; }
        }

        public int PhoneCount
        {
            get { return 1; }
        }

        public string DeviceId
        {
            get { return "356938035643809"; }
        }

        public string GetDeviceId(int aSlotIndex)
        {
            return DeviceId;
        }

        public string SubscriberId
        {
            get { return "001010123456789"; }
        }

        public string SimSerialNumber
        {
            get { return "8901010123456789012"; }
        }
    }
}
