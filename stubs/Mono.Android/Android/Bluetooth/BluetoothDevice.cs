// Stand-in for Android.Bluetooth.BluetoothDevice, BluetoothClass and its enums (Mono.Android).
namespace Android.Bluetooth
{
    public enum MajorDeviceClass
    {
        Misc = 0x0000,
        AudioVideo = 0x0400,
        Uncategorized = 0x1f00
    }

    public enum ServiceClass
    {
        Audio = 0x200000
    }

    /// <summary>
    /// This is always Uncategorized, and HasService is always false, whatever the device. Android
    /// reports the class that the remote device advertises.
    /// </summary>
    public sealed class BluetoothClass : Java.Lang.Object
    {
        public MajorDeviceClass MajorDeviceClass
        {
            get { return MajorDeviceClass.Uncategorized; }
        }

        public bool HasService(ServiceClass aService)
        {
            return false;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";

        private readonly int iTcpPort;

        internal BluetoothDevice(string aName, string aAddress, int aTcpPort)
        {
            Name = aName;
            Address = aAddress;
            iTcpPort = aTcpPort;
        }

        public string Name { get; }
        public string Address { get; }

        public BluetoothClass BluetoothClass
        {
            get { return new BluetoothClass(); }
        }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID aUuid)
        {
            return new BluetoothSocket(iTcpPort);
        }
    }
}
