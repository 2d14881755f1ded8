/*
 * Base Bluetooth handler with two parts: a device scan that runs on its own thread and reports
 * through events, and a watchdog that switches the radio off and on when the BtPia controller
 * stays disconnected. Subclasses supply the platform parts by overriding ScanProcedure, CreatePort
 * and the enable and state checks. The defaults here report a failed scan, no port and an
 * immediate state change.
 */
using System.Threading;
using Zaltelio.Core.Threading;
using T = Zaltelio.Core.Bluetooth;

namespace Zaltelio.Devices.Bluetooth
{
	public class BluetoothHandler
	{
		public delegate void OnDeviceFoundDelegate(string aName, string aAddress);
		public delegate void OnSearchCompleteDelegate(bool aSuccess);

		public event OnDeviceFoundDelegate DeviceFound;
		public event OnSearchCompleteDelegate SearchComplete;

		/// <summary>
		/// Starts a search for devices on a thread: each is reported by DeviceFound, the end by SearchComplete
		/// </summary>
		public void StartScan()
		{
			StopScan();

			iScanStopped = false;
			// The new thread runs ScanProcedure and then raises SearchComplete with its result;
			// both events are raised on that thread.
			iScanThread = new ZaltelioThread("BluetoothScan", new ThreadStart(ScanThreadMain));
			iScanThread.Start();
		}

		public void StopScan()
		{
			// Only sets a flag; ScanProcedure overrides end early when they poll IsStopped.
			iScanStopped = true;
		}

		public virtual bool Available()
		{
			return true;
		}

		public virtual bool SupportsHeadsets()
		{
			return false;
		}

		protected virtual bool ScanProcedure()
		{
			return false;
		}

		protected bool IsStopped()
		{
			return iScanStopped;
		}

		protected void AddBluetoothDevice(string aName, string aAddress)
		{
			if (DeviceFound != null)
			{
				DeviceFound(aName, aAddress);
			}
		}

		private void ScanThreadMain()
		{
			bool success = ScanProcedure();

			if (SearchComplete != null)
			{
				SearchComplete(success);
			}
		}

		private ZaltelioThread iScanThread;
		private volatile bool iScanStopped;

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

		public T.BluetoothPort CreatePort(T.BluetoothPort.BluetoothDeviceType aDeviceType, string aDeviceAddress, int aMaxMilliSecsBetweenReceives)
		{
			// Always asks for an Spp port with aAttempts 1, which bypasses the Auto transport
			// choice.
			return CreatePort(aDeviceType, aDeviceAddress, T.BluetoothPortType.Spp, 1);
		}

		public void HandleBtPiaWatchdog()
		{
			// Each call advances the timer by one, so the counts here mean seconds only when this
			// runs once a second. After 31 disconnected calls and an accepted switch-off, the
			// state becomes TurningOff. Once the radio is fully off and a switch-on is accepted,
			// it becomes TurningOn, then Idle once fully on, then Connected again after 601 idle
			// calls. A refused request is retried on the next call.
			switch(iBtPiaWatchdogState)
			{
			case BtPiaWatchdogState.Connected:

				if(T.Pia.BtPiaController.Instance.Connected)
				{
					// Any connected call resets the count, so only consecutive disconnected calls
					// reach the limit.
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
