/*
 * Typed view over TableDataSource for Bluetooth device rows. The indexer, the selected item and
 * the move methods hide the base members with new and cast their results. Each cast needs every
 * row to be a BluetoothDeviceDataRow, or it throws InvalidCastException. Because the members are
 * hidden rather than overridden, calls made through a TableDataSource reference reach the untyped
 * base members.
 */
using Zaltelio.Data;

namespace Zaltelio.Devices.Bluetooth
{
    public class BluetoothDeviceDataSource : TableDataSource
    {
        public BluetoothDeviceDataSource()
        {
        }

        public new BluetoothDeviceDataRow this[int pos]
        {
            get
            {
                return (BluetoothDeviceDataRow)base[pos];
            }
        }

        public new BluetoothDeviceDataRow SelectedItem
        {
            get { return (BluetoothDeviceDataRow)base.SelectedItem; }
        }

        public new BluetoothDeviceDataRow MoveSelectedTop()
        {
            return (BluetoothDeviceDataRow)base.MoveSelectedTop();
        }

        public new BluetoothDeviceDataRow MoveSelectedUp()
        {
            return (BluetoothDeviceDataRow)base.MoveSelectedUp();
        }

        public new BluetoothDeviceDataRow MoveSelectedDown()
        {
            return (BluetoothDeviceDataRow)base.MoveSelectedDown();
        }

        public new BluetoothDeviceDataRow MoveSelectedBottom()
        {
            return (BluetoothDeviceDataRow)base.MoveSelectedBottom();
        }
    }
}
