/*
 * Implements the Bluetooth handler on Android's default BluetoothAdapter. InitialiseBluetooth
 * fetches the adapter through the UI synchroniser and returns at once. CreatePort and
 * ScanProcedure then poll every 100 ms until that has run, so InitialiseBluetooth must be called
 * first or they wait forever. The scan reports bonded devices only, and the watchdog's enable and
 * state checks map onto the adapter's four states.
 */
using System.Threading;

using Android.Bluetooth;

using Zaltelio.Core.Threading;

using T = Zaltelio.Core.Bluetooth;

namespace Zaltelio.Devices.Bluetooth
{
    internal class AndroidBluetoothHandler : BluetoothHandler
    {
		public override int InitialiseBluetooth()
		{
			UI.Controls.Window.Synchroniser.BeginInvoke(new SimpleAction(() =>
			{
				iAdapter = BluetoothAdapter.DefaultAdapter;
				iInitialised = true;
			}));
			return 0;
		}

		public override bool PairedWithHeadset()
		{
			if(iAdapter != null)
			{
				foreach(var aDevice in iAdapter.BondedDevices)
				{
					// A headset here is any bonded device in the audio/video major class that
					// offers the audio service.
					if(aDevice.BluetoothClass.MajorDeviceClass == MajorDeviceClass.AudioVideo &&
						aDevice.BluetoothClass.HasService(ServiceClass.Audio))
					{
						return true;
					}
				}
			}

			return false;
		}

        public override T.BluetoothPort CreatePort(T.BluetoothPort.BluetoothDeviceType aDeviceType, string aDeviceAddress, T.BluetoothPortType aPortType, int aAttempts)
        {
			while(!iInitialised)
			{
				Thread.Sleep(100);
			}

			if(iAdapter != null && iAdapter.IsEnabled)
			{
				var aDevice = iAdapter.GetRemoteDevice(aDeviceAddress);
			
				// Auto and None pick a transport: with bit 0 of aAttempts set and a BLE-capable
				// device the result is Ble, so aAttempts 3 gives Ble and 2 gives Spp.
				if(aPortType == T.BluetoothPortType.Auto || aPortType == T.BluetoothPortType.None)
				{
					const int KBleAttempt = 1;

					if((aAttempts & KBleAttempt) != 0 && OperatingSystems.AndroidAppContext.Wrapper.PackageManager.HasSystemFeature("android.hardware.bluetooth_le"))
					{
						aPortType = T.BluetoothPortType.Ble;
					}
					else
					{
						aPortType = T.BluetoothPortType.Spp;
					}
				}

				switch(aPortType)
				{
				case T.BluetoothPortType.Spp:
					return new T.AndroidBluetoothPort(aDeviceType, aDevice);
				case T.BluetoothPortType.Ble:
					return new T.Ble.BleBluetoothPort(new T.Ble.AndroidBleConnection(aDevice));
				}
			}

			// Reached when the adapter is missing or off, or when the type asked for is neither
			// Spp nor Ble.
			return null;
        }

		public override bool Available()
		{
			return iAdapter != null;
		}

		public override bool SupportsHeadsets()
		{
			return true;
		}

		/// <summary>
		/// Reports the devices paired with this one
		/// </summary>
		protected override bool ScanProcedure()
		{
			while(!iInitialised)
			{
				Thread.Sleep(100);
			}

			if(iAdapter == null || !iAdapter.IsEnabled)
			{
				return false;
			}

			foreach(var aDevice in iAdapter.BondedDevices)
			{
				if(IsStopped())
				{
					break;
				}

				AddBluetoothDevice(aDevice.Name, aDevice.Address);
			}

			return true;
		}

		protected override bool SetBluetoothEnabled(bool aEnable)
		{
			if(iAdapter != null)
			{
				// Returns true when the adapter is already where asked, is heading there, or the
				// platform accepted the enable or disable request. A transition in the other
				// direction returns false.
				switch(iAdapter.State)
				{
                case State.Off:
						return !aEnable || iAdapter.Enable();
                case State.TurningOn:
						return aEnable;
                case State.On:
						return aEnable || iAdapter.Disable();
                case State.TurningOff:
						return !aEnable;
				}
			}

			return false;
		}

		protected override bool IsBluetoothEnabled(bool aEnable)
		{
			if(iAdapter != null)
			{
				// Transitional states count as neither on nor off, so the watchdog waits through
				// them.
				if(aEnable)
				{
					return iAdapter.State == State.On;
				}

				return iAdapter.State == State.Off;
			}

			return false;
		}

		private BluetoothAdapter iAdapter;
		private volatile bool iInitialised = false;
    }
}
