/*
 * Builds a fixed, ordered list of Bluetooth device types when constructed, skipping any type that
 * the device or configuration does not support. SelectType then moves the selection to a given
 * type if it is listed.
 */
using Zaltelio.Core.Bluetooth;
using Zaltelio.Data;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.BluetoothTypes
{
	public class BluetoothTypeDataSource : TableDataSource<BluetoothTypeDataRow>
	{
		public BluetoothTypeDataSource()
		{
			CreateTypes();
		}

		public bool IsDeviceTypeAvailable(BluetoothPort.BluetoothDeviceType aType)
		{
			// Headset, meter and PIA rows depend on device or configuration settings, and every
			// other type is always offered.
			switch (aType)
			{
                case BluetoothPort.BluetoothDeviceType.Headset:
					return Zaltelio.Devices.Device.Current.Bluetooth.SupportsHeadsets();

                case BluetoothPort.BluetoothDeviceType.Meter:
					return Configuration.Current.Meter.TypeSupportsBluetooth;

                case BluetoothPort.BluetoothDeviceType.PiaSystem:
					return Configuration.Current.Misc.EnableBtPia;

                default:
					return true;
			}
		}

        /// <summary>
        /// Selects the first row of the given type. It returns false when that type was filtered
        /// out at construction.
        /// </summary>
        public bool SelectType(BluetoothPort.BluetoothDeviceType aType)
		{
			for (int i = 0; i < Count; ++i)
			{
				if (this[i].DeviceType == aType)
				{
					SetSelectedItemPos(i);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Rows appear in this order. Availability is checked only here, so later configuration
		/// changes are not reflected until a new instance is built.
		/// </summary>
		private void CreateTypes()
		{
            AddRow(BluetoothPort.BluetoothDeviceType.Headset);
            AddRow(BluetoothPort.BluetoothDeviceType.Printer);
            AddRow(BluetoothPort.BluetoothDeviceType.Meter);
            AddRow(BluetoothPort.BluetoothDeviceType.PaymentPad);
            AddRow(BluetoothPort.BluetoothDeviceType.PiaSystem);
		}

        private void AddRow(BluetoothPort.BluetoothDeviceType aDeviceType)
		{
			if (IsDeviceTypeAvailable(aDeviceType))
			{
                string name = BluetoothPort.GetTypeName(aDeviceType);

				// The type name is used both as the translation key and as the base of the icon
				// key, for example a name N gives the icon N + ".Icon".
				Add(new BluetoothTypeDataRow(aDeviceType, name, name + ".Icon"));
			}
		}
	}
}
