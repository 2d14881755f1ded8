/*
 * Scans for Bluetooth devices through the OS layer. It starts a scan, then reads one device per
 * call and adds it, until the scan has no more or the handler is stopped. The result is that of
 * ending the scan, or false if the scan could not start.
 */
using Zaltelio.OperatingSystems;

namespace Zaltelio.Devices.Bluetooth
{
    public abstract class WSABluetoothHandler : BluetoothHandler
    {
        protected override bool ScanProcedure()
        {
            if (OpSystem.Current.InitBluetoothScan())
            {
                while (!IsStopped())
                {
                    string deviceName = string.Empty;
                    string deviceAddress = string.Empty;

                    if (!OpSystem.Current.BluetoothScan(out deviceName, out deviceAddress))
                    {
                        break;
                    }

                    AddBluetoothDevice(deviceName, deviceAddress);
                }

                // Reached on both loop exits, so a started scan is always ended.
                return OpSystem.Current.UnInitBluetoothScan();
            }

            return false;
        }
    }
}
