/*
 * Describes one selectable Bluetooth device type as a table row: an image column taken from the
 * icon string, followed by the translated name.
 */
using Zaltelio.Core.Bluetooth;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.BluetoothTypes
{
	public class BluetoothTypeDataRow : TableDataRow
	{
		private BluetoothPort.BluetoothDeviceType iDeviceType;
		public BluetoothPort.BluetoothDeviceType DeviceType
		{
			get { return iDeviceType; }
			set { iDeviceType = value; }
		}

		private string iName;
		public string Name
		{
			get { return iName; }
			set { iName = value; }
		}

		private string iIcon;
		public string Icon
		{
			get { return iIcon; }
			set { iIcon = value; }
		}

		public	BluetoothTypeDataRow(BluetoothPort.BluetoothDeviceType aDeviceType, string aName, string aIcon)
		{
			iDeviceType = aDeviceType;
			iName = aName;
			iIcon = aIcon;
		}

		public override TableDataRowColumnCollection GetTableData()
		{
			TableDataRowColumnCollection data = new TableDataRowColumnCollection();
			
			// Name holds a translation key, not display text. It is looked up each time the row is
			// drawn, so the current locale applies.
			string name = Locale.Current.Translations[iName];
			
			data.Add(new TableDataRowColumn(
				iIcon,
				TableDataRowColumn.TableDataType.Image));
			
			data.Add(new TableDataRowColumn(
				name,
				TableDataRowColumn.TableDataType.Text));

			return data;
		}
	}
}
