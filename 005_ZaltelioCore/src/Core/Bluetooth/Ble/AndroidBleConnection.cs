namespace Zaltelio.Core.Bluetooth.Ble
{
    /// <summary>
    /// A Bluetooth Low Energy link to a device. The GATT service the program's devices offer for their
    /// serial data is not in this program, so the link cannot be made.
    /// </summary>
    public class AndroidBleConnection
    {
        private Android.Bluetooth.BluetoothDevice iDevice;

        public AndroidBleConnection(Android.Bluetooth.BluetoothDevice aDevice)
        {
            iDevice = aDevice;
        }

        public bool Connect()
        {
            return false;
        }
    }
}
