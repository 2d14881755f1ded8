/*
 * Bluetooth handler for devices without Bluetooth: it reports itself unavailable, initialisation
 * returns 0 and every scan returns false.
 */
namespace Zaltelio.Devices.Bluetooth
{
    public class NoBluetoothHandler : BluetoothHandler
    {
        public override int InitialiseBluetooth()
        {
            return 0;
        }

        public override bool Available()
        {
            return false;
        }

        protected override bool ScanProcedure()
        {
            return false;
        }
    }
}
