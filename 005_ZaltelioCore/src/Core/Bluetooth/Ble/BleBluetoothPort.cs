namespace Zaltelio.Core.Bluetooth.Ble
{
    /// <summary>
    /// A Bluetooth port over a Bluetooth Low Energy link.
    /// </summary>
    public class BleBluetoothPort : BluetoothPort
    {
        private AndroidBleConnection iConnection;

        public BleBluetoothPort(AndroidBleConnection aConnection)
            : base(BluetoothPortType.Ble)
        {
            iConnection = aConnection;
        }

        public override bool Open()
        {
            return iConnection.Connect();
        }
    }
}
