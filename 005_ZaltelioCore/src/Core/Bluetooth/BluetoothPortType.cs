namespace Zaltelio.Core.Bluetooth
{
    /// <summary>
    /// How a Bluetooth device is connected: serial port profile or Bluetooth Low Energy (Auto tries both)
    /// </summary>
    public enum BluetoothPortType : byte
    {
        None,
        Auto,
        Spp,
        Ble
    }
}
