using System;
using System.Collections.Generic;
using System.Threading;
using Zaltelio.Core.Bluetooth;
using Zaltelio.Core.Data;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Threading;

namespace Zaltelio.Devices
{
    /// <summary>
	/// Handler for external card transactions
	/// </summary>
	public abstract class ExternalCardHandler
	{
		/// <summary>
		/// Each alias shares its number with another member, so a switch cannot have a case for
		/// both, and ToString may return either name.
		/// </summary>
		public enum HandlerStatus
		{
			NotInstalled,
			Initialising,
			Ready,
			RestartRequired,
			CheckConnection,
			Unknown,
			Offline,
			/// <summary>
			/// Same value as RestartRequired, so a status reported as one is also the other.
			/// </summary>
			ActiveTransaction = RestartRequired,
			CommsError = CheckConnection
		}

        public enum CardStatus
		{
			Error,
			ErrorNoGprs,
			Authorised,
			NotAuthorised,
			OfflineNotAuthorised,
			Incomplete,
			NoTransaction,
			/// <summary>
			/// The aliases below map onto the seven base values, so a switch over CardStatus needs
			/// only those seven cases.
			/// </summary>
			Accepted = Authorised,
			CardAccepted = Authorised,
			Declined = NotAuthorised,
			CardAborted = Incomplete,
			NoConnection = ErrorNoGprs,
			OffLineNotAuthorised = OfflineNotAuthorised,
		}

        public delegate void OnThreadEndDelegate();
        public delegate void TransactionsSynchronisedDelegate(bool aSuccess);
        public delegate void ReceiptAvailableDelegate(PrintJob aPrintJob);

        public delegate void HandlerStatusChangedDelegate(ExternalCardHandler.HandlerStatus aStatus);
        public event HandlerStatusChangedDelegate HandlerStatusChanged;

        public delegate void ProgressMessageDelegate(string aText, bool aTranslate);
		public event ProgressMessageDelegate ProgressMessage;

		public bool ConnectedOnGprs
		{
			set { iConnectedOnGprs = value; }
		}

		public bool RequiresSeparatePrinter { get { return iRequiresSeparatePrinter; } }
        public Printer Printer { get { return iPrinter; } }

		protected ExternalCardHandlerConfig iConfig;
		protected ExternalCardTransaction iTransaction;
        protected ExternalCardPrinter iPrinter;
		protected bool iConnectedOnGprs;
        protected bool iConfigChanged;
        protected object iConfigLock = new object();
		protected bool iInitialised;
        protected bool iRequiresSeparatePrinter = true;
		protected bool iSystemTimeChanged = true;
		protected bool iShutDown;
		protected byte[] iReceiptLogo;

        private ZaltelioThread iThread;
        private bool iRunning;

		/// <summary>
		/// Constructor
		/// </summary>
		public ExternalCardHandler()
		{
            // iConfig is guarded by iConfigLock wherever it is read or replaced, including here.
            lock (iConfigLock)
            {
                iConfig = ExternalCardHandlerConfig.Load();
            }
		}

        /// <summary>
		/// Performs initialisation after construction
		/// </summary>
		public virtual void Initialise()
		{
		}

        /// <summary>
		/// Applies configuration, starting initialisation if required
		/// </summary>
		/// <param name="aConfig"></param>
		public virtual void Configure(ExternalCardHandlerConfig aConfig)
		{
            // Only a valid config replaces the current one. A config with the same merchant and
            // terminal ID is neither saved nor flagged as changed, and the Configured flag plays
            // no part in the comparison.
            lock (iConfigLock)
            {
                if (aConfig.Valid)
                {
                    if (iConfig.IsDifferent(aConfig))
                    {
                        // Valid has just been checked, so both strings written by Save are
                        // non-empty here.
                        iConfig = aConfig;
                        iConfig.Save();
                        // Raised for derived handlers to act on. It is never cleared in this
                        // class.
                        iConfigChanged = true;
                    }
                }
			}
		}

		/// <summary>
		/// Performs required tidying before application is shut down
		/// </summary>
		public virtual void Shutdown()
		{
			iShutDown = true;
		}

		/// <summary>
		/// Starts processing this transaction
		/// </summary>
		/// <returns>Whether started successfully</returns>
		public bool Start(ExternalCardTransaction aTransaction)
		{
			// Returns false while a previous transaction's thread is still running; iRunning is
			// cleared only when that thread ends.
			if (!iRunning)
			{
				// Stored before the thread starts, because the thread reads iTransaction both for
				// the transaction and for the end notification.
				iTransaction = aTransaction;
                iThread = new ZaltelioThread("ExternalCardHandler", TransactionThreadFunc);
				// Set before Start so that a second call made while the thread spins up is
				// refused.
				iRunning = true;
                iThread.Start();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Handles cancel button being pressed
		/// </summary> 
        public virtual void Abort()
		{
		}

		/// <summary>
		/// Called when Bluetooth message is received
		/// </summary>
		public virtual void OnBluetoothRead(byte[] aMessage, int aLength)
		{
		}

		/// <summary>
		/// Requests another copy of any receipts
		/// </summary>
		public virtual void ReprintReceipts()
		{
		}

		/// <summary>
		/// Sends the transactions the reader keeps to its host, then calls aHandler with the result.
		/// A reader that keeps none has nothing left to send.
		/// </summary>
		public virtual void SynchroniseTransactions(TransactionsSynchronisedDelegate aHandler)
		{
			// A reader with nothing stored always reports success, and reports it synchronously on
			// the caller's thread.
			aHandler(true);
		}

		public virtual bool CanStart()
		{
			return true;
		}

		/// <summary>
		/// Sets the printer graphics of the logo to print at the top of receipts
		/// </summary>
		public void SetReceiptLogo(byte[] aReceiptLogo)
		{
			iReceiptLogo = aReceiptLogo;
		}

		/// <summary>
		/// Called when system time changes so that e.g. payments taken on correct day,
        /// IIS driver updates date etc.
		/// </summary> 
		public void SystemTimeChanged()
		{
			iSystemTimeChanged = true;
		}

		/// <summary>
		/// Override for derived class to fake an external card transaction when training
		/// </summary>
		protected virtual void DoDummyTransaction()
		{
		}

		/// <summary>
		/// Polls every 500 ms. It returns false on shutdown or after just over 5 seconds, so the
		/// wait is 5000 to about 5500 ms. The int subtraction of TickCount values stays correct
		/// when TickCount wraps.
		/// </summary>
		protected bool WaitForInitialisation()
		{
			// Wait up to 5 seconds for initialisation to complete/shutdown
			int tickCountNow = Environment.TickCount;
			while (!iInitialised)
			{
				if (iShutDown || (Environment.TickCount - tickCountNow > 5000))
				{
					return false;
				}

				Thread.Sleep(500);
			}

			return true;
		}

		protected void OnHandlerStatusChanged(HandlerStatus aStatus)
		{
			// Nothing is raised when no handler is subscribed.
			if (HandlerStatusChanged != null)
				HandlerStatusChanged(aStatus);
		}

		protected void OnProgressMessage(string aText, bool aTranslate)
		{
			if (ProgressMessage != null)
				ProgressMessage(aText, aTranslate);
		}

        protected abstract void DoTransaction();

        private void TransactionThreadFunc()
		{
			// If initialisation times out or CanStart refuses, no transaction runs, but the end is
			// still reported below.
			if (WaitForInitialisation() && CanStart())
			{
				if (iTransaction.Training)
				{
					// Allow training mode to run even if Vf Ebs dll ceases to respond
					DoDummyTransaction();
				}
				else
				{
					DoTransaction();
				}
			}

			// Cleared before TaxiLogic is notified, so code reacting to the end can call Start
			// again straight away.
			iRunning = false;

			// Inform Taxi logic that transaction has finished, e.g. to continue job or show complete screen
			TaxiLogic.Instance.OnExternalCardTransactionEnd(iTransaction);
		}
    }

    /// <summary>
	/// Configuration of an external card handler
	/// </summary>
	public class ExternalCardHandlerConfig
	{
		/// <summary>
		/// Field order in Parse, Load and Save must stay merchant, terminal ID, Configured, or
		/// existing files will be misread.
		/// </summary>
		private string iMerchant;
		private string iTerminalId;
        private bool iConfigured;

		public string Merchant
		{
			get { return iMerchant; }
		}

		public string TerminalId
		{
			get { return iTerminalId; }
		}

		public bool Configured
		{
			get { return iConfigured; }
			set { iConfigured = value; }
		}

		public bool Valid
		{
			// Null and empty both make the config invalid, and both fields are required.
			get { return !string.IsNullOrEmpty(iMerchant) && !string.IsNullOrEmpty(iTerminalId); }
		}

		public ExternalCardHandlerConfig()
		{
		}

		public ExternalCardHandlerConfig(string aMerchant, string aTerminalId)
		{
			iMerchant = aMerchant;
			iTerminalId = aTerminalId;
		}

		public void Parse(System.IO.BinaryReader aReader)
        {
            iMerchant = aReader.ReadString();
            iTerminalId = aReader.ReadString();
        }

		/// <summary>
		/// Any failure, such as a missing or truncated file, is swallowed. The caller then gets a
		/// default config, or one filled only up to the failing field, and Valid reports false for
		/// it.
		/// </summary>
		public static ExternalCardHandlerConfig Load()
        {
			ExternalCardHandlerConfig config = new ExternalCardHandlerConfig();

            // Read config file
			try
			{
				using (System.IO.FileStream fileStream = new System.IO.FileStream(
					ConfigPath(), System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					using (System.IO.BinaryReader reader = new System.IO.BinaryReader(fileStream))
					{
                        config.Parse(reader);
                        // Configured is read after Parse because Save writes it after the two
                        // strings.
                        config.iConfigured = reader.ReadBoolean();
					}
				}
			}
			catch
			{
			}

            return config;
        }

		/// <summary>
		/// Write failures are swallowed, so the file can be out of step with the config in memory.
		/// </summary>
		public void Save()
        {
			try
			{
				// File mode FileMode.Create truncates existing file
				using (System.IO.FileStream fileStream = new System.IO.FileStream(
					ConfigPath(), System.IO.FileMode.Create, System.IO.FileAccess.Write))
				{
					using (System.IO.BinaryWriter writer = new System.IO.BinaryWriter(fileStream))
					{
						writer.Write(iMerchant);
						writer.Write(iTerminalId);
                        writer.Write(iConfigured);
                    }
				}
			}
			catch
			{
			}
        }

		/// <summary>
		/// Configured is deliberately ignored, so a change only to that flag never triggers a save.
		/// </summary>
		public bool IsDifferent(ExternalCardHandlerConfig aOther)
		{
			return (aOther.iMerchant != iMerchant) ||
				   (aOther.iTerminalId != iTerminalId);
		}

        private static string ConfigPath()
		{
			// With AndroidCoreDevice this builds "Root\Zaltelio\Echc.dat".
			return Device.Current.GetInstallationRootFolder() + "\\Zaltelio\\Echc.dat";
		}
    }

    /// <summary>
	/// Parameters received from Chockstone confirm
	/// </summary>    
    public class ExternalCardParameters
	{
		/// <summary>
		/// Flag bits in iFlags, which is read only when aSubId is not 1.
		/// </summary>
		private const byte KProhibitTransactionsWhileClear = 0x01;
		private const byte KFloorLimitWarning = 0x02;

		private class ChargingBand
		{
			private uint iStartFare;
			private uint iSurchargePercentageHundredths;
			private int iSurchargeFixedAmount;

			public uint StartFare { get{ return iStartFare; } }
			public uint SurchargePercentageHundredths { get{ return iSurchargePercentageHundredths; } }
			public int SurchargeFixedAmount { get{ return iSurchargeFixedAmount; } }

			public ChargingBand(System.IO.BinaryReader aReader, bool aMultipleBands)
			{
				if (aMultipleBands)
				{
					iStartFare = aReader.ReadUInt32();
					iSurchargePercentageHundredths = aReader.ReadUInt32();
				}
				else
				{
					// Note that limit is expressed in percent here, but hundredths of a percent elsewhere
					iStartFare = 0;
					// A single band carries a whole percent, so 5 becomes 500 hundredths.
					iSurchargePercentageHundredths = aReader.ReadUInt32() * 100;
				}

                iSurchargeFixedAmount = aReader.ReadInt32();
			}
		}

		private uint iFloorLimit;
		private uint iSurchargeIncrement;
		private uint iSurchargeMinimum;
		private uint iSurchargeMaximum;

		private uint iDriverPaymentSurchargeMinimum;
		private uint iDriverPaymentSurchargeMaximum;

        private uint iOverallMinimum;
		private uint iOverallMaximum;
		private uint iTestPin;
		private byte iFlags;

		private List<ChargingBand> iChargingBands = new List<ChargingBand>();
		private List<ChargingBand> iDriverPaymentChargingBands = new List<ChargingBand>();

        public uint OverallMinimum { get { return iOverallMinimum; } }
        public uint OverallMaximum { get { return iOverallMaximum; } }

        public string TestPin { get { return iTestPin.ToString(); } }
		/// <summary>
		/// Transactions are allowed unless the prohibit bit is set.
		/// </summary>
		public bool AllowTransactionWhileClear { get { return (iFlags & KProhibitTransactionsWhileClear) == 0; } }

		/// <summary>
		/// Layout depends on aSubId. Below 4 there is one band with no start fare and no floor
		/// limit; 4 and above give a band count, bands and then a floor limit. Min and max follow.
		/// All except 1 then carry increment, test PIN and flags, and above 4 driver payment bands
		/// come last.
		/// </summary>
		public void Parse(System.IO.BinaryReader aReader, byte aSubId)
        {
            iChargingBands.Clear();
            iDriverPaymentChargingBands.Clear();
			// Both band lists are cleared above, but scalar fields not present in this sub ID keep
			// their values from any earlier Parse.
			if (aSubId < 4)
			{
				// Historic confirm with single optional charging band
				iChargingBands.Add(new ChargingBand(aReader, false));
			}
			else
			{
				// Multiple charging bands
				byte bandCount = aReader.ReadByte();
				for (int bandIndex = 0; bandIndex < bandCount; bandIndex++)
				{
					iChargingBands.Add(new ChargingBand(aReader, true));
				}
				iFloorLimit = aReader.ReadUInt32();
			}

            iSurchargeMinimum = aReader.ReadUInt32();
            iSurchargeMaximum = aReader.ReadUInt32();
            iOverallMinimum = aReader.ReadUInt32();
            iOverallMaximum = aReader.ReadUInt32();

			if (aSubId != 1)
			{
				// Not Chockstone 5.3
                iSurchargeIncrement = aReader.ReadUInt32();
                iTestPin = aReader.ReadUInt32();
                iFlags = aReader.ReadByte();
			}

            // True only for sub ID 5 and above.
            if (4 < aSubId)
            {
                // Supports driver payments
                // NB Chockstone parameters apply to driver payments where driver payment bands & minimum & maximum not defined
                byte bandCount = aReader.ReadByte();
                for (int bandIndex = 0; bandIndex < bandCount; bandIndex++)
                {
				    iDriverPaymentChargingBands.Add(new ChargingBand(aReader, true));
			    }

			    iDriverPaymentSurchargeMinimum = aReader.ReadUInt32();
                iDriverPaymentSurchargeMaximum = aReader.ReadUInt32();
            }
        }

		public uint CalculateSurcharge(uint aFare, bool aDriverPayment)
		{
			if (!aDriverPayment)
			{
				return CalculateSurcharge(aFare, iChargingBands, iSurchargeMinimum, iSurchargeMaximum);
			}
			else
			{
				return CalculateSurcharge(aFare, iDriverPaymentChargingBands,
					iDriverPaymentSurchargeMinimum, iDriverPaymentSurchargeMaximum);
			}
		}

		public bool IsValidAmount(uint aAmount)
		{
			// A maximum of 0 means no upper limit, while the minimum always applies. With min 100
			// and max 0, 99 is invalid and any amount from 100 up is valid.
			return !((iOverallMaximum > 0 && aAmount > iOverallMaximum) ||
				     (iOverallMinimum > aAmount));
		}

		public bool WarnIfOffline(uint aAmount)
		{
			// Warns only when the flag bit is set and the amount is strictly above the floor
			// limit.
			return ((iFlags & KFloorLimitWarning) > 0) && (aAmount > iFloorLimit);
		}

		/// <summary>
		/// Both fare kinds share iSurchargeIncrement. An empty band list, or a fare below every
		/// start fare, gives 0 before rounding and clipping.
		/// </summary>
		private uint CalculateSurcharge(uint aFare,
										List<ChargingBand> aChargingBands,
										uint aSurchargeMinimum,
										uint aSurchargeMaximum)
		{
			uint surcharge = 0;

			ChargingBand fareBand = null;
			foreach (ChargingBand b in aChargingBands)
			{
				// Picks the band with the highest StartFare not above the fare. Among bands with
				// equal start fares, the first one wins.
				if (b.StartFare <= aFare)
				{
					if ((fareBand==null) || (fareBand.StartFare < b.StartFare))
					{
						fareBand = b;
					}
				}
			}

			if (fareBand != null)
			{
				// The ulong product avoids uint overflow, and adding 9999 makes the division round
				// up. For fare 1234 at 250 hundredths: 308500 + 9999 = 318499, divided by 10000
				// gives 31 (30.85 rounded up).
				long value = (long)((ulong)aFare * fareBand.SurchargePercentageHundredths + 10000 - 1);
				value /= 10000;
				// The fixed amount is signed and may be negative, so the result is clamped at 0
				// below.
				value += fareBand.SurchargeFixedAmount;
				surcharge = (uint)(value > 0 ? value : 0);
			}

			// Round up to next surcharge increment
			if (iSurchargeIncrement > 0)
			{
                // With surcharge 31 and increment 5: (31 + 4) / 5 = 7, times 5 = 35.
                uint rounded = (surcharge + iSurchargeIncrement - 1) / iSurchargeIncrement;
				surcharge = rounded * iSurchargeIncrement;
			}

			// Clip to configured minimum and maximum
			if (surcharge < aSurchargeMinimum)
			{
				surcharge = aSurchargeMinimum;
			}
			// A maximum of 0 means no cap. The cap is applied after the minimum, so it wins if the
			// minimum exceeds it.
			if ((surcharge > aSurchargeMaximum) && (aSurchargeMaximum > 0))
			{
				surcharge = aSurchargeMaximum;
			}

			return surcharge;
		}
	}
}
