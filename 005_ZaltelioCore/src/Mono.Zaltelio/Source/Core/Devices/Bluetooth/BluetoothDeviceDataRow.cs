/*
 * Table row for one discovered Bluetooth device, holding its name and address. Both getters fall
 * back to the locale's Bluetooth.Unknown translation when the stored value is null or empty, so
 * readers never see a blank. Only the name is exported, as a single text column for table display.
 */
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Devices.Bluetooth
{
    public class BluetoothDeviceDataRow : TableDataRow
    {
        private string iName, iAddress;
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(iName))
                    return Locale.Current.Translations["Bluetooth.Unknown"];
                else
                    return iName;
            }
            // Stores the value as given, including null or empty; the fallback is applied only
            // when the property is read.
            set
            {
                iName = value;
            }
        }

        public string Address
        {
            get
            {
                if (string.IsNullOrEmpty(iAddress))
                    return Locale.Current.Translations["Bluetooth.Unknown"];
                else
                    return iAddress;
            }
            set
            {
                iAddress = value;
            }
        }

        public BluetoothDeviceDataRow()
        {
            iName    = string.Empty;
            iAddress = string.Empty;
        }

        public BluetoothDeviceDataRow(string aName, string aAddress)
        {
            iName    = aName;
            iAddress = aAddress;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection dr = new TableDataRowColumnCollection();
            dr.Add(new TableDataRowColumn(Name,TableDataRowColumn.TableDataType.Text));
            return dr;
        }
    }
}
