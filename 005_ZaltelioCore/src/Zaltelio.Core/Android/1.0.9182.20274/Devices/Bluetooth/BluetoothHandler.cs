using T = Zaltelio.Core.Bluetooth;

namespace Zaltelio.Devices.Bluetooth
{
	public class BluetoothHandler
	{
		public virtual int InitialiseBluetooth()
		{
			return 0;
		}

		public virtual bool PairedWithHeadset()
		{
			return false;
		}

		public virtual T.BluetoothPort CreatePort(T.BluetoothPort.BluetoothDeviceType aDeviceType, string aDeviceAddress, T.BluetoothPortType aPortType, int aAttempts)
		{
			return null;
		}

		public void HandleBtPiaWatchdog()
		{
			switch(iBtPiaWatchdogState)
			{
			case BtPiaWatchdogState.Connected:

				if(T.Pia.BtPiaController.Instance.Connected)
				{
					iBtPiaWatchdogTimer = 0;
				}
				else
				{
					++iBtPiaWatchdogTimer;

					if(iBtPiaWatchdogTimer > 30 && SetBluetoothEnabled(false))	// Allow 30 seconds for re-connection
					{
						iBtPiaWatchdogTimer = 0;
						iBtPiaWatchdogState = BtPiaWatchdogState.TurningOff;
					}
				}

				break;

			case BtPiaWatchdogState.TurningOff:

				if(IsBluetoothEnabled(false))
				{
					if(SetBluetoothEnabled(true))
					{
						iBtPiaWatchdogState = BtPiaWatchdogState.TurningOn;
					}
				}

				break;

			case BtPiaWatchdogState.TurningOn:

				if(IsBluetoothEnabled(true))
				{
					iBtPiaWatchdogState = BtPiaWatchdogState.Idle;
				}

				break;

			case BtPiaWatchdogState.Idle:

				++iBtPiaWatchdogTimer;

				if(iBtPiaWatchdogTimer > 600)	// Try re-connecting after 10 minutes idle time
				{
					iBtPiaWatchdogTimer = 0;
					iBtPiaWatchdogState = BtPiaWatchdogState.Connected;
				}

				break;
			}
		}

		protected virtual bool SetBluetoothEnabled(bool aEnable)
		{
			return true;
		}

		protected virtual bool IsBluetoothEnabled(bool aEnable)
		{
			return true;
		}

		private enum BtPiaWatchdogState
		{
			Connected,
			TurningOff,
			TurningOn,
			Idle
		}

		private BtPiaWatchdogState iBtPiaWatchdogState = BtPiaWatchdogState.Connected;
		private int iBtPiaWatchdogTimer = 0;
	}
}
