#region Using Directives

using System;
using System.IO; 

using Comms;

using Zaltelio.Core.Gps;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Threading;
using Zaltelio.Data;
using Zaltelio.Data.Web;
using Zaltelio.Debug;
using Zaltelio.Devices;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.AutoPlotting;
using Zaltelio.Taxi.Data.BluetoothTypes;
using Zaltelio.Taxi.Data.Diagnostics;
using Zaltelio.Taxi.Map;
using Zaltelio.UI.Controls;
using Zaltelio.UI.WindowManagement;

using Thread = System.Threading.
	Thread ;

#endregion

namespace Zaltelio.Taxi.Data
{
	///<summary>
	/// Data to support the core Taxi application.
	///</summary>
	public partial class TaxiDataSource : Zaltelio.Core.Data.TaxiLogic, Zaltelio.Comms.EventLog.IEventInitialiser
	{
	#region Send external card transaction message to Base

		/// <summary>
		/// Builds and sends a loyalty card transaction message to Base.
		/// </summary>
		/// <param name="aSource">The message source.</param>
		private bool DoSendLoyaltyCardMessage(MessageSource aSource)
		{
			// Returns true once the message is queued for sending. The reply arrives later in
			// CommHandler_CreditCardMessageHandler.
			byte[] test = iCreditCardInformation.BuildLoyaltyCardMessage(iLoyaltyPassword);
			this.TransmitMessage(Globals.MobileToBaseMessage.LoyaltyCardReceived, true, false, test, Configuration.Current.Command.CommandRetries, aSource);
			return true;
		}

		/// <summary>
		/// Builds and sends a credit card transaction to Base.
		/// Then a 'are you happy' responce can be awaited.
		/// </summary>
		/// <param name="aSource">The message source.</param>
		private bool DoSendCreditCardMoney(MessageSource aSource)
		{
			// Returns true regardless of delivery. Base's result arrives in
			// CommHandler_CreditCardMessageHandler.
			byte[] test = iCreditCardInformation.BuildMoneyMessage();
			this.TransmitMessage(Globals.MobileToBaseMessage.CreditCardMoney, true, false, test, Configuration.Current.Command.CommandRetries, aSource);
			return true;
		}

		/// <summary>
		/// Request external card parameters
		/// from base.
		/// </summary>
		/// <param name="aSource">The message source.</param>
		private bool DoRequestExternalCardParameters(MessageSource aSource)
		{     
            // Uses the ack retry count, not the command retry count that the card messages use.
            this.TransmitMessage(Globals.MobileToBaseMessage.ChipAndPinTransactionReceived, true, false, new byte[]{1}, Configuration.Current.AckRetry.MessageRetries, aSource);
			return true;
		}

		#endregion

		#region External card reader events

		/// <summary>
		/// Called when transaction thread ends.
		/// </summary>
		private void  OnExternalCardTransactionEnd()
		{
			// Invoke blocks the reader's thread until the UI thread has finished the end handling.
			if(Window.Synchroniser.InvokeRequired)
			{
				Window.Synchroniser.Invoke(new ExternalCardHandler.OnThreadEndDelegate(OnExternalCardTransactionEnd));
			}
			else
			{
                // Undoes the SetPreventNetDisconnect(true) in StartExternalCardTransaction. This
                // runs on every end, including errors and denials.
                iCommHandler.SetPreventNetDisconnect(false);
				if(iCurrentExternalCardTransaction!=null)
				{
					// Cleared before the screen and completion run, so
					// CancelExternalCardTransaction no longer calls Abort on a transaction that
					// has already ended.
					iCurrentExternalCardTransaction.InProgress = false;
					//This is also received for any 'error' or 'deny'.
					ExternalCreditCardScreen  ugh = (ExternalCreditCardScreen)iWindowManager.GetScreen("ExternalCreditCardScreen");
					if(ugh!=null)
					{
						ugh.OnTransactionEnd(iCurrentExternalCardTransaction);
					}
					// This must run while iCurrentExternalCardTransaction still refers to the
					// finished transaction. CompleteExternalCardTransaction then passes false to
					// AddNew, because the transaction was already added as new when it started.
					// Replacing the reference first would add it a second time.
					CompleteExternalCardTransaction(iCurrentExternalCardTransaction);
					// A new object replaces the reference, so later changes to the current
					// transaction cannot reach the one just stored. The current transaction also
					// stays non-null, which StartExternalCardTransaction requires.
					iCurrentExternalCardTransaction = new ExternalCardTransaction(iCurrentExternalCardTransaction);
					iCurrentExternalCardTransaction.Status = ExternalCardHandler.CardStatus.NoTransaction;
				}
			}
		}


        /// <summary>
        /// The card reader's transaction thread has ended.
        /// </summary>
        protected override void ExternalCardTransactionEnd(ExternalCardTransaction aTransaction)
        {
            OnExternalCardTransactionEnd();
        }

        /// <summary>
        /// The card reader reports a transaction made on it without the MDT: keep it as a completed one.
        /// </summary>
        protected override void PassiveExternalCardTransaction(PassiveCardTransaction aTransaction)
        {
            // This object is never iCurrentExternalCardTransaction, so
            // CompleteExternalCardTransaction stores it as a new entry.
            CompleteExternalCardTransaction(new ExternalCardTransaction(aTransaction, iDriverCallsign));
        }

        /// <summary>
        /// A card was swiped: keep its track 2 data and let the user interface know whether it was read.
        /// </summary>
        protected override void CreditCardSwiped(string aTrack2Data, string aTrack3Data)
        {
            Zaltelio.Taxi.Data.CreditCard.CardSwipeInfo lInfo;
            // The card number and expiry change only on a successful parse. A failed read leaves
            // the previous card's data in place, but the user interface is still told.
            bool lRead = Zaltelio.Taxi.Data.CreditCard.CardSwipeParser.Parse(aTrack2Data, out lInfo);

            if (lRead)
            {
                iRawTrack2Data = aTrack2Data;
                iCreditCardInformation.CardNumber = lInfo.CardNumber;
                iCreditCardInformation.ExpiryDateYYMM = lInfo.ExpiryDate;
            }
            iUserInterface.OnCardSwiped(lRead);
        }

        #region Credit and loyalty cards

        public Zaltelio.Taxi.Data.CreditCard.CreditCardDataSource CreditCardInformation
        {
            get { return iCreditCardInformation; }
        }

        /// <summary>
        /// Shows the credit card screen for a swiped card, or for a card number typed in (manual).
        /// </summary>
        public void ShowCreditCardScreen(bool aManual, Zaltelio.Taxi.Data.CreditCard.CreditCardDataSource.SwipeType aSwipeType)
        {
            // With an external reader, a manual entry goes to the amount prompt, and the reader
            // takes the card itself.
            if (aManual && iExternalCardHandler != null)
            {
                //The external card reader takes the card: prompt for the amount (NewExternalCardTransaction).
                PopUpExternalCardAmountScreen();
                return;
            }
            if (aManual)
            {
                // A typed card number must not go out with track 2 data from an earlier swipe.
                iRawTrack2Data = String.Empty;
            }
            iCreditCardInformation.SwipeDataType = aSwipeType;
            iWindowManager.PopUp("CreditCardScreen");
        }

        /// <summary>
        /// Sends the card's details; when base acks them the amount follows (OnCreditCardAckorNak).
        /// </summary>
        public void SendCreditCardInfo()
        {
            // iRawTrack2Data may still be null if no card has been swiped yet, so an empty string
            // is sent instead.
            byte[] lData = iCreditCardInformation.BuildCardInformationMessage(iRawTrack2Data ?? String.Empty);

            // Set before sending, so an ack that arrives quickly is still matched.
            // OnCreditCardAckorNak sends the money only while this flag is set.
            iAwaitingCardInfoResponse = true;
            TransmitMessage(Globals.MobileToBaseMessage.CreditCard, true, false, lData, Configuration.Current.Command.CommandRetries, MessageSource.CreditCard);
        }

        private void SendCreditCardMoney()
        {
            iAwaitResponseManager.ShowAwaitResponseScreen(DoSendCreditCardMoney, MessageSource.CreditCard);
        }

        /// <summary>
        /// A loyalty card was swiped: ask for its password, which sends it (SendLoyaltyCardMessage).
        /// </summary>
        public void DoLoyaltyCard()
        {
            MainForm.Instance.PopUpNumericEntryScreen("LoyaltyPasswordScreen.Title", String.Empty, MaxLoyaltyPasswordLength, ValueEntryAction.LoyaltyPassword, true);
        }

        /// <summary>
        /// Asks for a loyalty card's number (LoyaltyCardNumberEntered), then for its password.
        /// </summary>
        public void DoManualLoyaltyCard()
        {
            MainForm.Instance.PopUpNumericEntryScreen("LoyaltyCardNumberScreen.Title", String.Empty, Zaltelio.Core.Text.FormatType.Integer, ValueEntryAction.LoyaltyCardNumber, true);
        }

        public void LoyaltyCardNumberEntered(string aCardNumber)
        {
            iRawTrack2Data = String.Empty;
            iCreditCardInformation.CardNumber = aCardNumber;
            DoLoyaltyCard();
        }

        public void SendLoyaltyCardMessage(string aPassword)
        {
            // Kept in a field because the await-response callback receives only the message
            // source.
            iLoyaltyPassword = aPassword;
            iAwaitResponseManager.ShowAwaitResponseScreen(DoSendLoyaltyCardMessage, MessageSource.CreditCard);
        }

        #endregion

        #region External card transactions

        /// <summary>
        /// Creates the external card handler the parameters name, hooks its events and starts the swipe reader.
        /// </summary>
        private void InitialiseSwipe()
        {
            // Defaults apply until base sends parameters in CommHandler_ChipAndPinMessageHandler.
            iExternalCardParameters = new ExternalCardParameters();
            iExternalCardTransactionMode = ExternalCardTransaction.Mode.Normal;

            // Only the Uniteller type creates a handler. Any other type leaves the handler unset,
            // and the status becomes NotInstalled.
            switch (Configuration.Current.Swipe.ExternalCardReaderType)
            {
                case SwipeParameters.CardReaderType.Uniteller:
                    iExternalCardHandler = new UnitellerCardHandler(Configuration.Current.Swipe.CardReaderComPort, DeviceSecurity.Current.VerboseLogging);
                    break;
            }

            if (iExternalCardHandler != null)
            {
                // Hooked before Initialise, so status changes raised during initialisation are not
                // missed.
                iExternalCardHandler.HandlerStatusChanged += OnHandlerStatusChanged;
                iExternalCardHandler.ProgressMessage += OnProgressMessage;
                iExternalCardHandler.Initialise();
                iSynchroniseTransactionsEnabled = Configuration.Current.Swipe.ExternalCardHandlerUploadEnabled;
            }
            else
            {
                iExternalCardHandlerStatus = ExternalCardHandler.HandlerStatus.NotInstalled;
            }

            // Runs even without a handler, so transactions already stored are still listed.
            iExternalCardTransactionDataSource.UpdateFilteredList();

            if (Configuration.Current.Swipe.UsingSwipe)
            {
                Device.Current.Swipe.Start();
            }
        }

        /// <summary>
        /// The chip and pin parameters from base: tell the user interface whether card payments are allowed.
        /// </summary>
        private void ChipAndPinParametersReceived()
        {
            iUserInterface.OnPaymentInitialised(iExternalCardAllowed, iExternalCardParameters);
        }

        private void SetExternalCardHandlerAvailable(bool aAvailable)
        {
            iExternalCardHandlerAvailable = aAvailable;
        }

        /// <summary>
        /// A new driver: show his transactions and ask base for his card parameters.
        /// </summary>
        private void ExternalCreditCardDriverChanged()
        {
            iExternalCardTransactionDataSource.UpdateFilteredList();
            if (iExternalCardHandler != null)
            {
                DoRequestExternalCardParameters(MessageSource.ChipAndPin);
            }
        }

        /// <summary>
        /// A transaction has finished (or a passive one was reported): store it, count a payment taken and send it to base.
        /// </summary>
        private void CompleteExternalCardTransaction(ExternalCardTransaction aTransaction)
        {
            //A passive transaction was never started here, so it is new to the list.
            iExternalCardTransactionDataSource.AddNew(aTransaction, aTransaction != iCurrentExternalCardTransaction);
            // The list treats a transaction as new only when it is not the current one. A passive
            // transaction is never current, so it is always added as new. A transaction that ends
            // after StartExternalCardTransaction was already added there.
            iExternalCardTransactionInProgress = false;

            // Only an authorised transaction counts as a payment taken. Declined or failed ones
            // are still stored and sent.
            if (aTransaction.Status == ExternalCardHandler.CardStatus.Authorised)
            {
                MdtStatus.Instance.OnExternalCardPaymentTaken(aTransaction);
            }
            iExternalCardTransactionDataSource.UpdateFilteredList();
            // Sends the oldest pending transaction. Base's ack comes back as chip and pin version
            // 2.
            iExternalCardTransactionDataSource.SendNext();
        }

        private void PopUpExternalCardAmountScreen()
        {
            MainForm.Instance.PopUpNumericEntryScreen("CreditCardScreen.Amount", String.Empty, Zaltelio.Core.Text.FormatType.Price, ValueEntryAction.ExternalCreditCard, true);
        }

        /// <summary>
        /// The amount for a card transaction was entered: show it with its surcharge on the external credit card screen.
        /// </summary>
        public void NewExternalCardTransaction(uint aAmount)
        {
            // Replaces any earlier current transaction. It uses the mode chosen at the time and
            // the parameters last received from base.
            iCurrentExternalCardTransaction = new ExternalCardTransaction(iExternalCardTransactionMode, aAmount, DriverCallsign, iExternalCardParameters);

            ExternalCreditCardScreen lScreen = (ExternalCreditCardScreen)iWindowManager.GetScreen("ExternalCreditCardScreen");
            if (lScreen != null)
            {
                lScreen.SetAmount(iCurrentExternalCardTransaction, iExternalCardParameters.WarnIfOffline(iCurrentExternalCardTransaction.Subtotal));
            }
            iWindowManager.BringToFront("ExternalCreditCardScreen");
        }

        /// <summary>
        /// Hands the current transaction to the card reader.
        /// </summary>
        public bool StartExternalCardTransaction()
        {
            // iExternalCardAllowed is false after base answers with parameter version 0.
            if (iExternalCardHandler == null || iCurrentExternalCardTransaction == null || !iExternalCardAllowed)
            {
                return false;
            }

            // InProgress is set before the reader starts and is reset if Start refuses. A refused
            // start leaves no other state changed: no disconnect prevention and no list entry.
            iCurrentExternalCardTransaction.InProgress = true;
            if (!iExternalCardHandler.Start(iCurrentExternalCardTransaction))
            {
                iCurrentExternalCardTransaction.InProgress = false;
                return false;
            }

            iExternalCardTransactionInProgress = true;
            // Keeps the network link up while the reader works. Only OnExternalCardTransactionEnd
            // clears this.
            iCommHandler.SetPreventNetDisconnect(true);
            // Added as new here, which is why completion later passes false for the current
            // transaction.
            iExternalCardTransactionDataSource.AddNew(iCurrentExternalCardTransaction, true);
            return true;
        }

        /// <summary>
        /// The external credit card screen is left: stop a transaction still running; the next one is a normal one.
        /// </summary>
        public void EndExternalCardTransaction()
        {
            // The mode goes back to Normal, so a test or training mode lasts for one visit to the
            // screen only.
            CancelExternalCardTransaction(iCurrentExternalCardTransaction);
            iExternalCardTransactionMode = ExternalCardTransaction.Mode.Normal;
        }

        /// <summary>
        /// Asks the card reader to stop the transaction if it is still running.
        /// </summary>
        public void CancelExternalCardTransaction(ExternalCardTransaction aTransaction)
        {
            // Abort is sent only for a running transaction. A transaction that has not started or
            // has already ended is left alone.
            if (aTransaction != null && aTransaction.InProgress && iExternalCardHandler != null)
            {
                iExternalCardHandler.Abort();
            }
        }

        public void CancelLastExternalCardTransaction()
        {
            MainForm.Instance.PopUpYesNoScreen("ExternalCreditCard.CancelQuestion", true, "CreditCardScreen.Title", YesNoAction.ExternalCreditCardCancel, true);
        }

        public void PrintExternalCardReceipts()
        {
            if (iExternalCardHandler != null)
            {
                iExternalCardHandler.ReprintReceipts();
            }
        }

        /// <summary>
        /// Sends the card reader's stored transactions; OnTransactionsSynchronised shows the result.
        /// </summary>
        public void SynchroniseTransactions()
        {
            if (iExternalCardHandler != null)
            {
                iWindowManager.PopUp("ExternalCardSynchroniseScreen");
                iExternalCardHandler.SynchroniseTransactions(OnTransactionsSynchronised);
            }
        }

        /// <summary>
        /// The test password was entered: if it is base's test pin, ask to confirm the test or training mode asked for.
        /// </summary>
        public void OnExternalCardTestPasswordEntered(string aPassword)
        {
            // Nothing is prompted for a wrong pin.
            if (aPassword == iExternalCardParameters.TestPin)
            {
                switch (iExternalCardConfigAction)
                {
                    case ExternalCardConfigAction.TestMode:
                        MainForm.Instance.PopUpYesNoScreen("ExternalCreditCard.TestModeQuestion", true, "CreditCardScreen.Title", YesNoAction.CreditCardTestMode, true);
                        break;
                    case ExternalCardConfigAction.TrainingMode:
                        MainForm.Instance.PopUpYesNoScreen("ExternalCreditCard.TrainingModeQuestion", true, "CreditCardScreen.Title", YesNoAction.CreditCardTrainingMode, true);
                        break;
                }
            }
            // Cleared whatever was entered, so a wrong pin means choosing test or training mode
            // again.
            iExternalCardConfigAction = ExternalCardConfigAction.None;
        }

        /// <summary>
        /// Sets the mode of the next transaction and prompts for its amount.
        /// </summary>
        public void SetExternalCardTransactionMode(ExternalCardTransaction.Mode aMode)
        {
            iExternalCardTransactionMode = aMode;
            PopUpExternalCardAmountScreen();
        }

        public Zaltelio.Taxi.Data.CreditCard.ExternalCardTransactionDataSource ExternalCardTransactions
        {
            get { return iExternalCardTransactionDataSource; }
        }

        public ExternalCardHandler.HandlerStatus ExternalCardHandlerStatus
        {
            get { return iExternalCardHandlerStatus; }
        }

        public bool ExternalCardRequiresPrinter
        {
            get { return iExternalCardHandler != null && iExternalCardHandler.RequiresSeparatePrinter; }
        }

        public bool SynchroniseTransactionsEnabled
        {
            get { return iSynchroniseTransactionsEnabled; }
        }

        /// <summary>
        /// Whether card transactions are still waiting to be sent to base.
        /// </summary>
        public bool ExternalCardOfflineTransactionsPending
        {
            // False until CreateData has loaded the transaction list.
            get { return iExternalCardTransactionDataSource != null && iExternalCardTransactionDataSource.TransactionsPending; }
        }

        #endregion

        /// <summary>
        /// The GPRS connection state changed: keep whether we are connected and show it.
        /// </summary>
        private void OnGprsConnectionStateChanged()
        {
            // BeginInvoke does not block the thread that raised the change. The return is needed
            // because the rest must run only on the UI thread.
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.BeginInvoke(new SimpleAction(OnGprsConnectionStateChanged));
                return;
            }

            GprsConnectionState lState = iGprsDiagnostics.ConnectionState;

            // Connected if either modem is Connected or ACK_1. The external modem is checked only
            // when CreateData created its diagnostics.
            iConnectedOnGprs = lState == GprsConnectionState.Connected || lState == GprsConnectionState.ACK_1 ||
                (iExternalGprsDiagnostics != null && (iExternalGprsDiagnostics.ConnectionState == GprsConnectionState.Connected ||
                iExternalGprsDiagnostics.ConnectionState == GprsConnectionState.ACK_1));
            // Only the internal modem's state is shown.
            iUserInterface.UpdateGprsStatus(lState);
        }

        /// <summary>
        /// Called on completion of a send external card transactions to base request.
        /// If called when transaction end received, then failed the network is dead so data
        /// wont be sent, so we should send complete.             
        /// </summary>
        private void OnTransactionsSynchronised(bool aSuccess)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.Invoke(new ExternalCardHandler.TransactionsSynchronisedDelegate(OnTransactionsSynchronised), aSuccess );
            }
            else
            { 
                ExternalCardSynchroniseScreen transactionScreen = (ExternalCardSynchroniseScreen)iWindowManager.GetPopUp("ExternalCardSynchroniseScreen");
                transactionScreen.OnSendComplete(aSuccess);
            }
        }

        #endregion

		/// <summary>
		/// Called from card info awiting response method in call back Ack method.
		/// If Ack then send the money bit.
		/// </summary>
		private void OnCreditCardAckorNak(bool aAck)
		{	
			// Money follows only an ack to a card info message that this unit sent.
			if(aAck && iAwaitingCardInfoResponse)
			{
				SendCreditCardMoney();
			}
			// Cleared on ack and nak alike, so a repeated ack cannot send the money a second time.
			iAwaitingCardInfoResponse = false;
		}

		/// <summary>
		/// Handle response from base.
		/// </summary>
		/// <param name="aPacket"></param>
		private void CommHandler_ChipAndPinMessageHandler(Packet aPacket)
		{
			using(MemoryStream ms = new MemoryStream(aPacket.data))
			{
				using(BinaryReader rdr = new BinaryReader(ms))
				{
					// The first byte is skipped and the second selects the handling. Any version
					// not listed below is ignored.
					rdr.ReadByte();

					byte ReceivedParameterVersion = rdr.ReadByte();
					switch (ReceivedParameterVersion)
					{
						// Version 0 turns card payments off, but the user interface is still told.
						case 0:
							iExternalCardAllowed = false;
							ChipAndPinParametersReceived();
							break;
						case 1:
						case 3:
						case 4:
						case 5:
							iExternalCardAllowed = true;
							// Parameters and then handler config are read in that order from the
							// same reader. The new parameters replace the old ones only after
							// Parse returns, so if Parse throws, the previous parameters stay.
							ExternalCardParameters extcardParams = new ExternalCardParameters();
							extcardParams.Parse(rdr, ReceivedParameterVersion);
							this.iExternalCardParameters = extcardParams;
							ExternalCardHandlerConfig extCardHandlerConfig = new ExternalCardHandlerConfig();
							extCardHandlerConfig.Parse(rdr);
							if (this.iExternalCardHandler != null)
							{
								iExternalCardHandler.Configure(extCardHandlerConfig);
							}
							ChipAndPinParametersReceived();
							break;
						case 2:
							// Version 2 carries no parameters. It acknowledges the transaction
							// last sent by SendNext.
							iExternalCardTransactionDataSource.OnTransactionAck();
							break;
					}
				}
			}
		}


		/// <summary>
		/// Handle response from base.
		/// </summary>
		/// <param name="aPacket"></param>
		private void CommHandler_CreditCardMessageHandler(Packet aPacket)
		{
			string deviceOutput = string.Empty;

			using(MemoryStream ms = new MemoryStream(aPacket.data))
			{
				using(BinaryReader br = new BinaryReader(ms))
				{
					// Four header bytes: message type, return code, connection number and a
					// reserved byte.
					byte messageType = br.ReadByte();
					byte returnCode = br.ReadByte();
					byte connectionNumber = br.ReadByte();
					
					br.ReadByte(); //Reserved

					// Replies for any other connection number are dropped, and nothing is shown
					// for them.
					if(connectionNumber == this.iCreditCardInformation.CreditCardConnectionNumber)
					{
						switch((Globals.BaseToMobileMessage)messageType)
						{
							case Globals.BaseToMobileMessage.CreditCardResult:
								Zaltelio.Taxi.Data.CreditCard.Messages.StdCCMessage retMessage = null;
								switch((Globals.CreditCardMessageTypes)returnCode)
								{
									case Globals.CreditCardMessageTypes.TransactionComplete:
										retMessage = new Zaltelio.Taxi.Data.CreditCard.Messages.CCMessageComplete(br);
										break; 
									case Globals.CreditCardMessageTypes.TransactionYetToApprove:
										retMessage = new Zaltelio.Taxi.Data.CreditCard.Messages.StdCCMessage(br, Zaltelio.Locales.Locale.Current.Translations["CreditCard.MoneyNotYetReceived"]);
										break;
									case Globals.CreditCardMessageTypes.TransactionInProgress:
										retMessage = new Zaltelio.Taxi.Data.CreditCard.Messages.StdCCMessage(br, Zaltelio.Locales.Locale.Current.Translations["CreditCard.TransactionInProgress"]);
										break;
									case Globals.CreditCardMessageTypes.CreditCardUnitBusy:
										// This return code has no body, so nothing more is read.
										deviceOutput = Zaltelio.Locales.Locale.Current.Translations["CreditCard.SwipeSystemBusy"];
										break;
									case Globals.CreditCardMessageTypes.TransactionOk:
										retMessage = new Zaltelio.Taxi.Data.CreditCard.Messages.StdCCMessage(br, Zaltelio.Locales.Locale.Current.Translations["CreditCard.NoPreviousTransaction"]);
										break;
									case Globals.CreditCardMessageTypes.TransactionFailed:
										retMessage = new Zaltelio.Taxi.Data.CreditCard.Messages.CCMessageFailed(br);
										break;
									case Globals.CreditCardMessageTypes.TransactionExpired:
										retMessage = new Zaltelio.Taxi.Data.CreditCard.Messages.StdCCMessage(br, Zaltelio.Locales.Locale.Current.Translations["CreditCard.MoneyTimeout"]);
										break;
								}
								if(retMessage!= null)
								{
									deviceOutput = retMessage.ToString();	
								}
								break;
							case Globals.BaseToMobileMessage.LoyaltyCardResult:
								Zaltelio.Taxi.Data.CreditCard.Messages.StdCDMessage retLoyaltyCardMessage = new Zaltelio.Taxi.Data.CreditCard.Messages.StdCDMessage(br);

								deviceOutput = retLoyaltyCardMessage.ToString();
								break;
						}
					}
				}
			}

			// Stays empty for mismatched connections and unknown codes, so no message pops up for
			// them.
			if(deviceOutput.Length >0)
			{
				this.UserMessageReceived(new Taxi.Data.Messages.MessageDataRow(deviceOutput, Zaltelio.Taxi.Data.Messages.MessageDataRow.MessageType.Normal), UserMessagePopupMode.Normal);
			}
		}


		#region External Card Handler events

		/// <summary>
		/// Status of handler changed.
		/// </summary>
		private void OnHandlerStatusChanged(Zaltelio.Devices.ExternalCardHandler.HandlerStatus aStatus)
		{
			// Asynchronous, so the card handler does not wait for the screen.
			if(Window.Synchroniser.InvokeRequired)
			{
				Window.Synchroniser.BeginInvoke(new ExternalCardHandler.HandlerStatusChangedDelegate(OnHandlerStatusChanged), aStatus);
			}
			else
			{
				this.iExternalCardHandlerStatus = aStatus;
                // Available only in Ready. Every other status makes the handler unavailable.
                SetExternalCardHandlerAvailable(aStatus == ExternalCardHandler.HandlerStatus.Ready);
				ExternalCreditCardScreen progressScreen = (ExternalCreditCardScreen)this.iWindowManager.GetScreen("ExternalCreditCardScreen");
				if(progressScreen!=null)
				{
					progressScreen.OnHandlerStatusChanged(aStatus);
				}
			}
		}


		/// <summary>
		/// Progress message to display on screen.
		/// Results from String.format have already been locale translated in external card handler.
		/// </summary>
		private void OnProgressMessage(string aText, bool aTranslate)
		{
			// Invoke is synchronous, so the handler waits until the text is on screen.
			if(Window.Synchroniser.InvokeRequired)
			{
				Window.Synchroniser.Invoke(new ExternalCardHandler.ProgressMessageDelegate(OnProgressMessage), aText, aTranslate);
			}
			else
			{
				ExternalCreditCardProgressScreen progressScreen = (ExternalCreditCardProgressScreen)this.iWindowManager.GetPopUp("ExternalCreditCardProgressScreen");
				if(progressScreen!=null)
				{
					progressScreen.OnProgressMessage(aText, aTranslate);
				}
			}

		}

		/// <summary>
		/// Notes: Always invoke, this will be invoked from external card handler print controller and it wont be marshalled.
		/// </summary>
		private void OnReceiptAvailable( PrintJob aPrintJob )
		{
			if(Window.Synchroniser.InvokeRequired)
			{
				Window.Synchroniser.Invoke(new ExternalCardHandler.ReceiptAvailableDelegate(OnReceiptAvailable), aPrintJob );
			}
			else
			{
				this.StartPrinting(aPrintJob);
			}
		}
		#endregion

        #region Printing


        public event Action<bool> PrinterChanged;
		#endregion

		#region Disconnect properties
		private object iNoCommTimerLock = new object();

		private ThreadSafeInt iLastReceiveTime = new ThreadSafeInt();

		#endregion

		#region External card properties
		private Zaltelio.Devices.ExternalCardHandler.HandlerStatus iExternalCardHandlerStatus = ExternalCardHandler.HandlerStatus.Unknown;
		private bool iExternalCardAllowed = true;
		#endregion

		#region Printing

		private System.Collections.Generic.Queue<PrintJob> iPrintQueue = new System.Collections.Generic.Queue<PrintJob>();

		#endregion

		private DebugLogger iLogger = new DebugLogger();

		private int iReceiptNumber = 1000;

		private AutoPlotPosition iCurrentGpsAutoplotPos = new AutoPlotPosition();
		private object iCurrentGpsAutoplotPosLock = new object();
		private bool iUpdateSystemClock = true;

        #region Mdt link - job sequence numbering

        private object iMdtJobSequenceNumLock = new object();

        #endregion

        #region Communications status


		private object iJobStatusLock = new object();


		private string iVehicleCallsign = string.Empty;
		private string iDriverCallsign = string.Empty;

		private object iCallsignLock = new object();
		#endregion

		#region Messages

		private Zaltelio.Taxi.Data.Messages.MessageDataRow iLastMessage = new Zaltelio.Taxi.Data.Messages.MessageDataRow();

		#endregion

		///<summary>
		/// The last known passenger location.
		///</summary>
		private Zaltelio.Core.Gps.MapPoint iPassengerLocation = Zaltelio.Core.Gps.MapPoint.Invalid;

		private object iMeterActiveLock = new object();

		private bool iPrinterDetected = true;
		private bool iMeterEnabled = true;

		#region Programmer

		private Zaltelio.Taxi.Data.Parameters.RemoteRadioProgrammer iRemoteRadioProgrammer = new Taxi.Data.Parameters.RemoteRadioProgrammer();

		#endregion

		private bool iDefaultZoneSortAscending = true;



		/// <summary>
		/// Creates a new TaxiLogic instance.
		/// </summary>
		/// <param name="aUserInterface">the user interface.</param>
		public TaxiDataSource(IUserInterface aUserInterface)
		{
			iUserInterface = aUserInterface;
			iTaxiLogicInstance = this;
			
			//Always set volume to full.
            Zaltelio.Devices.Device.Current.AudioPlayer.MaxVolume();            
            Zaltelio.OperatingSystems.OpSystem.Current.RemoveEcr();

			//Create database before other databases.
			iStorageDatabase =  new Zaltelio.Taxi.Data.Database.StorageDatabase();

			// The directory must exist before any pending update can be applied.
			PersistentStorage.CreateDirectory();

			// The result tells LoadParameters whether an update was just applied.
			bool justUpdated = PersistentStorage.ApplyUpdateIfComplete();

			Zaltelio.Core.UI.Settings.Brightness.Current = new Zaltelio.Core.UI.Settings.Brightness();
			iStorageDatabase.Brightness.Load(Zaltelio.Core.UI.Settings.Brightness.Current);

			// Loaded before parameters and logging, because DebugLogger.Enabled reads from it
			// below.
			DeviceSecurity.Current = iStorageDatabase.DeviceSecurity.Load(false);
			LoadParameters(justUpdated);

			// Enabled is set before the logging thread starts.
			DebugLogger.Enabled = DeviceSecurity.Current.RDLoggingEnabled;
			DebugLogger.StartThread();

			iLogger.Open("\\TaxiDataSource.log");
			Zaltelio.Taxi.Data.MdtStatus.Init();

			// ShutDown sets this to true.
			ZaltelioWebRequestProcessor.Instance.Stopped = false;
		}

		///<summary>
		/// Load all parameters. This only needs to happen after a super user reprograms the radio. 
		///</summary>
		public void LoadProgrammerData()
		{
			//Load basic zones cache
			iZoneLocator = new ZoneLocating.ZoneLocator(iStorageDatabase.ZonePoints.Load(false));
			iDriverMessages = iStorageDatabase.DriverMessages.Load(false);
			iZonesInformation = iStorageDatabase.Zones.Load(false);
			iZoneChannelsInfo = iStorageDatabase.AutoChCh.Load(false);
			iZoneSortMethods = new Zones.ZonesSortDataSource();

			iZonesInformation.FilterZones();

			//Give zonelocator zone polygons.
			iZonesInformation.UpdateZonePolygons(iZoneLocator.ZonePolygons);

			//# Check if we have downloaded updates whilst mobile and that the update is still available.
			iRemoteUpdateHandler = new Zaltelio.Taxi.Data.Parameters.UpdateHandler(iUserInterface);
			iRemoteUpdateHandler.ApplyDownloadedUpdates();

            Configuration.Current.InitCachedParameters();
            //These may have changed, so set them here.
            SetInputPolarities();

            //Bluetooth Data types contains a list of devices which have types of device and their serial number. This is our most basic form of authentication
            //for a GPS or Printer.
            iBluetoothTypes = new BluetoothTypeDataSource();

            //Force meter creation.
            CreateExternalMeter();
		}

		/// <summary>
		/// Create remaining data sources.
		/// </summary>
		/// <param name="aWindowManager">The window manager to allow data to open windows.</param>
		public void CreateData(WindowManager aWindowManager)
		{
			SetSystemTimeZone();

			Device.Current.Configure(Configuration.Current.GetDeviceConfig());

			if(Configuration.Current.Comm.UseExternalModem)
			{
				Device.Current.EnableExternalModem(Configuration.Current.Comm.GprsComPort);
			}
			CreateVolumes();
			iGprsDiagnostics = new GprsDiagnosticsDataSource();
			iGprsDiagnostics.ConnectionStateChanged += this.OnGprsConnectionStateChanged;

			if(Device.Current.ExternalModemAvailable && Configuration.Current.Comm.DualActive)
			{
				// A second diagnostics source exists only when an external modem is available and
				// dual active is set. Otherwise it stays null, which OnGprsConnectionStateChanged
				// allows for.
				iExternalGprsDiagnostics = new GprsDiagnosticsDataSource();
				iExternalGprsDiagnostics.ConnectionStateChanged += this.OnGprsConnectionStateChanged;
			}
			iRadioDiagnostics = new RadioDiagnosticsDataSource();
			iCurrentTxStatistics = new TxStatsDataSource();
			iOverallTxStatistics = iStorageDatabase.TxStats.Load();

			iAutoPlotHandler = new AutoPlotting.AutoPlotHandler();
			iRadioChannelChanger = new Comms.ChannelChange.ChannelChanger();
			// iZoneLocator is created in LoadProgrammerData, so that must run before CreateData.
			iZoneLocator.ZoneChanged += new ZoneLocating.ZoneLocator.OnZoneChangedDelegate(this.iRadioChannelChanger.ZoneChanged);

			RestartNoCommTimer();
			
			// position detected information is needed even when diagnostics / logging is off 

			iInternalGpsDiagnostics = new GpsDiagnosticsDataSource();
			iExternalGpsDiagnostics = new GpsDiagnosticsDataSource();

			iCurrentInternalGpsData = new Zaltelio.Core.Gps.GpsData(iInternalGpsDiagnostics, Configuration.Current.Gps.LocationMode);
			iCurrentExternalGpsData = new Zaltelio.Core.Gps.GpsData(iExternalGpsDiagnostics, Configuration.Current.Gps.LocationMode);

			//Set up comm handler
			CreateCommHandler();

			//Remember window manager
			this.iWindowManager = aWindowManager;

			//Create other data sources
			iAwaitResponseManager = new AwaitResponseManager(iUserInterface);

			//need to restore jobs from database on start-up
			iJobsHistory = iStorageDatabase.JobHistory.Load();

			//need to restore messages from database on start-up
			iMessageHistory = iStorageDatabase.MessageHistory.Load();

			iCommands = iStorageDatabase.Commands.Load();
			iShortcuts = iStorageDatabase.Shortcuts.Load();

            iCustomDestinations = new Zaltelio.Taxi.Data.CustomDestinations.CustomDestinationDataSource();  
			iStorageDatabase.CustomDestinations.Load(iCustomDestinations);

            iCurrentJobActions = new Zaltelio.Taxi.Data.CurrentJobActions.CurrentJobActionDataSource();  
			iStorageDatabase.CurrentJobActions.Load(iCurrentJobActions);

			iLocales = new Zaltelio.Taxi.Data.Locales.LocalesDataSource();
			iThemes = new Zaltelio.Taxi.Data.Themes.ThemesDataSource();
			CreateMeterData();

			iAirportInformation = new Zaltelio.Taxi.Data.AirportInformation.AirportDataSource();
			iFlightsInformation = new Zaltelio.Taxi.Data.AirportInformation.FlightDataSource();
			iStorageDatabase.Airports.Load(iAirportInformation);

			// Both card data sources must exist before InitialiseSwipe, which refreshes the
			// transaction list.
			iCreditCardInformation = new Zaltelio.Taxi.Data.CreditCard.CreditCardDataSource();
			iExternalCardTransactionDataSource = iStorageDatabase.ExternalCardTransactions.Load();

			InitialiseSwipe();

			//While comms are not running authentication always fails. Because always failed create GPS after comms.
			CreateInternalGpsReader();
			CreateExternalGpsReader();

			InitialisePanic();

			//Create pulse handler, depending on parameter
			if(Configuration.Current.Meter.MeterPulseInput == MeterPulseInput.RadioSerialPortCts)
			{
				Device.Current.Pulse = new Zaltelio.Devices.Pulse.SerialPulseHandler();
			}

            iNavigationTree = new Zaltelio.Taxi.Map.NavigationTree();
			iLookupAddresses = new Zaltelio.Taxi.Data.Addresses.AddressLookupDataSource();
			iSignatureDataSource = iStorageDatabase.SignatureStorage.Load();
			iFareInformation = new Zaltelio.Taxi.Data.Fare.FareDataSource();
			iBidJobList = new Zaltelio.Taxi.Data.Bids.BidJobListDataSource();
			iFormRequest = new Zaltelio.Taxi.Data.FormRequest.FormRequestDataSource();
			iMapViews = new Zaltelio.Taxi.Data.MapViews.MapViewDataSource();
			iMapConfig = iStorageDatabase.MapConfig.Load();
			iDistanceUnits = new Zaltelio.Taxi.Data.DistanceUnits.DistanceUnitsDataSource();
			iPulseCalibration = new Zaltelio.Taxi.Data.PulseCalibration.PulseCalibrationDataSource();
			iCurrentEmergency = null;
			iEditCustomDestination = null;

			
			// The background tick runs every 1000 ms and the idle task every 60000 ms (once a
			// minute).
			iBackgroundTimer = OpSystem.Current.CreateUiTimer(BackgroundTimerTick, 1000);
			iBackgroundTimer.Enabled = true;

			iIdleTaskTimer = OpSystem.Current.CreateUiTimer(IdleTimerTick, 60000);
			iIdleTaskTimer.Enabled = true;

			#region The printer reference

			switch(Configuration.Current.Misc.PrinterType)
			{
				case PrinterType.ExternalCardPrinter:
					// This depends on InitialiseSwipe having run. Without a card handler, no
					// printer is set.
					if(iExternalCardHandler!=null)
					{
						iPrinter = iExternalCardHandler.Printer;
					}
					break;
				case PrinterType.SerialPrinter:
					iPrinter = new SerialPrinter(true);
					break;
				case PrinterType.SerialPrinterNoHandshaking:
					iPrinter = new SerialPrinter(false);
					break;
				case PrinterType.ExternalMeterPrinter:
					if(iExternalMeterHandler!=null)
					{
						iPrinter = iExternalMeterHandler.Printer;
					}
					break;
			}

			if(iPrinter != null)
			{
				iPrinter.PrintingComplete +=new Zaltelio.Core.Printing.Printer.OnPrintingCompleteDelegate(OnPrinterPrintingComplete);
			}
			#endregion

			// Runs after iPrinter is chosen, so the chosen printer gets the configured port and
			// baud rate.
			ConfigPrinter();

            MdtStatus.Instance.MdtStatusChanged += new SimpleAction(this.OnMdtStatusChanged);
		}

		/// <summary>
		/// Save the brightness
		/// </summary>
		public void SaveBrightness()
		{
			iStorageDatabase.Brightness.Save(Zaltelio.Core.UI.Settings.Brightness.Current);
		}

		///<summary>
		/// Called when splash screen is closed,
		/// we now open the first Homescreen.
		///</summary>
		public void OnSplashScreenClosed()
		{
			if(iJobsHistory.CurrentJob != null)
			{
				// restore the job on pickup screen For Running old jobs
				this.ShowJobPickupAndDestination(iJobsHistory.CurrentJob);
			}

			iWindowManager.SplashScreenActive = false;
			if(Zaltelio.Devices.Device.Current.IsCloudApp && !Zaltelio.Parameters.DeviceSecurity.Current.ActivationComplete)
			{
				iWindowManager.BringToFront("ActivationWelcomeScreen");
			}
			else if(ConfigSecurityError != Zaltelio.OperatingSystems.ConfigSecurityError.None)
			{
				iWindowManager.BringToFront("ParametersProblemScreen");
			}
			else
			{
                //Comms are started once all resources are created.
				iCommHandler.Start();

				InitPowerHandler();
                iWindowManager.BringToFront("MainMenuScreen");
			
				// MainForm may not exist yet, and the warning is skipped then.
				if(ExternalCardOfflineTransactionsPending && Zaltelio.Taxi.Application.MainForm.Instance != null)
				{
					string message = Zaltelio.Locales.Locale.Current.Translations["Warning.OfflineTransactionsPending"];
					Zaltelio.Taxi.Application.MainForm.Instance.PopUpMessage(message, false, UserMessagePopupMode.NoTimer);
				}
			}
		}
		
		///<summary>
		/// Called when the taxi is switched off. This method should run thread safe, in case UI thread dies
		///<param name="aRestart">Whether to restart after shutdown completes.</param>
		///</summary>
		public void ShutDown(bool aRestart)
		{
			ZaltelioWebRequestProcessor.Instance.Stopped = true;

			StopAutoPlotting();

			//Stop reading from things.
			StopBluetoothConnections();
			StopBluetoothScan();

            StopExternalMeter(false);
            iZoneLocator.Stop = true;
			// Both GPS readers are created in CreateData, which must have run before shutdown.
			iInternalGpsReader.Stop();
			iExternalGpsReader.Stop();
            iCommHandler.Stop(iRadioChannelChanger.VoiceChannel);

			Device.Current.Swipe.Stop();
			Device.Current.StopMonitoring();
            iStorageDatabase.TxStats.Save(iOverallTxStatistics);
			// Removal works with a new delegate because delegates compare equal by target and
			// method.
			MdtStatus.Instance.MdtStatusChanged -= new SimpleAction(OnMdtStatusChanged);
			Zaltelio.Taxi.Data.MdtStatus.Instance.CancelStartWaiting();

			if(iExternalCardHandler!=null)
			{
				iExternalCardHandler.Shutdown();
			}

			if(iPrinter!=null)
			{
                iPrinter.StopThread();
			}
			
			// The final shutdown work runs on the thread pool, so this method returns without
			// waiting. aRestart is passed through to ShutdownCallback.
			System.Threading.
				ThreadPool.QueueUserWorkItem(ShutdownCallback, aRestart);
		}

		/// <summary>
		/// Start printing every print job in the queue.
		/// </summary>
		/// <param name="aPrintJob">Job to print.</param>
		public void StartPrinting(PrintJob aPrintJob)
		{
			// Without any printer the job is dropped, not queued.
			if(iPrinter!=null || iBluetoothPrinter != null)
			{
				//Add a bit of padding to the end of every job so we can manually tear it off without loosing text.
				aPrintJob.Append("\n\n\n\n");

				iPrintQueue.Enqueue(aPrintJob);
				NextPrintJob();
			}
		}

		/// <summary>
		/// Abort all printing
		/// </summary>
		public void AbortPrinting()
		{
			IPrinter pr = this.GetPrinter();
			if(pr!=null)
			{
				pr.AbortPrinting();
			}
		}

		/// <summary>
		/// Called when the user confirms that printing has completed successfully.
		/// </summary>
		/// <param name="aPrintAgain">true if user wants printer to print again from beginning, false if they want next job.</param>
		public void PrintConfirmed(bool aPrintAgain)
		{
			if(!aPrintAgain)
			{
				// On a reprint the head job stays queued, and NextPrintJob prints it again.
				iPrintQueue.Dequeue();
			}

			// Must be cleared first, because NextPrintJob does nothing while a job is printing.
			iPrinting = false;
			NextPrintJob();
		}

		/// <summary>
		/// Go ahead with the update.
		/// </summary>
		/// <param name="aActivationCode"></param>
		/// <param name="aReplaceExisting"></param>
		public void StartActivation(string aActivationCode, bool aReplaceExisting)
		{
			iRemoteUpdateHandler.StartActivation(aActivationCode, aReplaceExisting);
		}

		///<summary>
		/// Set the power saving mode(toggle through menu). This tells the GPS to send updates in time sequence
		/// a fixed number of times per minute. The report rate is not affected by power saving mode.
		///</summary>
		///<param name="aPowerSaving">True to enable power saving, false to disable.</param>
		public void SetPowerSaving(bool aPowerSaving)
		{
			// Applied at once: with power saving off, the GPS stays enabled whatever the MDT
			// status.
			iPowerSaving = aPowerSaving;

			// tell the MDT power saving state 
			OnMdtStatusChanged();

		}

		///<summary>
		/// Get the warnings currently active on the unit.
		///</summary>
		///<returns></returns>
		public UserWarning GetCurrentWarnings()
		{
			UserWarning warnings = UserWarning.None;

			if(Zaltelio.Parameters.Configuration.Current.Job.RejectJobIfNoExternalPower && !Zaltelio.Devices.Device.Current.OnExternalPower())
			{
				warnings |= UserWarning.PowerDisconnected;
			}
			
			// A timeout of zero or less turns this warning off. The same applies to the no-data
			// timeout below.
			int noSignalTimeout = Zaltelio.Parameters.Configuration.Current.Radio.DisconnectedWarningTime;
			if(noSignalTimeout > 0 && !Zaltelio.Devices.Device.Current.HardwareInputMonitor.RadioSignalDetected(noSignalTimeout))
			{
				warnings |= UserWarning.NoRadioSignal;
			}

			int noDataInAirTimeout = Configuration.Current.Comm.NoDataInAirTimeout;
			if(noDataInAirTimeout > 0 && HaveNotReceivedDataFor(noDataInAirTimeout))
			{
				warnings |= UserWarning.NoDataInAir;
			}

			if(this.ExternalCardOfflineTransactionsPending)
			{
				warnings |= UserWarning.OfflineTransactions;
			}

			if(Configuration.Current.Misc.NoBtPiaWarning && !Zaltelio.Core.Bluetooth.Pia.BtPiaController.Instance.Configured)
			{
				warnings |= UserWarning.BtPiaNotConnected;
			}

			return warnings;
		}

		void OnPrinterPrintingComplete()
		{
			if(Window.Synchroniser.InvokeRequired)
			{
				Window.Synchroniser.Invoke(new SimpleAction(this.OnPrinterPrintingComplete));
			}
			else
			{
				iUserInterface.OnPrintingComplete();
			}
		}

		/// <summary>
		/// Called when the MDT changes". Sets the GPS
		/// into fixed report rate or time sequence based on whether or not the battery is in use.
		/// Also when the MDT sets itself into driving mode it gives the zones information class the opportunity
		/// to refresh the cached zones from disk memory.
		/// </summary>
		void OnMdtStatusChanged()
		{
			// if never been driving then we want a GPS report rate of once per second permanently
			iInternalGpsReader.Enable(Zaltelio.Taxi.Data.MdtStatus.Instance.Working || !iPowerSaving);

			// Zones get a chance to refresh their cache on every status change.
			iZonesInformation.OnMdtStatusChanged();
		}

		/// <summary>
		/// Set up the polarities of the input lines used on the hardware interface
		/// </summary>
		void SetInputPolarities()
		{
            Device.Current.HardwareInputMonitor.SetPolarities(Configuration.Current.Emergency.PanicPolarity, Configuration.Current.Meter.MeterPolarity, Configuration.Current.Meter.SeatSensorPolarity);
		}

		IPrinter GetPrinter()
		{
			// Copied to a local, so the Started check and the return use the same reference even
			// if another thread replaces the field.
			Zaltelio.Core.Bluetooth.BluetoothPrinter bluePrinter = iBluetoothPrinter;
			// A started Bluetooth printer takes priority over the configured one.
			if(bluePrinter!=null && bluePrinter.Started)
			{
				return bluePrinter;
			}
			else
			{
				return iPrinter;
			}
		}

		/// <summary>
		/// Called when the Config has been reprogrammed,
		/// this sorts on/off of printer,protocol.
		/// </summary>
		void ConfigPrinter()
		{
			if(iPrinter!=null)
			{
				iPrinter.Configure(Configuration.Current.Misc.PrinterComPort, Configuration.Current.Misc.PrinterBaudRate);
			}

			bool clear = PrinterProtocolHandler.Instance.Configure(Configuration.Current.Misc.PrinterProtocol, Configuration.Current.Swipe.SwipeFromPrinter, Configuration.Current.Misc.DetectPrinter);
			// Receipt printing is set up the first time it is needed, or again whenever the
			// protocol handler reports that it must be cleared.
			if(this.iReceiptLogo == null || clear)
			{
				this.InitReceiptPrinting();
			}
		}

		/// <summary>
		/// Add jobs to the print queue and get things underway.
		/// </summary>
		void NextPrintJob()
		{
			if(iPrintQueue.Count > 0 && !iPrinting)
			{
				//Actually send something to be printed!.
				PrintJob job = iPrintQueue.Peek();

				Zaltelio.Taxi.Application.ConfirmPrintScreen confirm = (Zaltelio.Taxi.Application.ConfirmPrintScreen)this.iWindowManager.GetPopUp("ConfirmPrintScreen");
				if(confirm !=null)
				{
					confirm.SetPrintJob(job);
				}

				iWindowManager.PopUp("PrintScreen");

				iPrinting = true;

				IPrinter printer = this.GetPrinter();
				if(printer!=null)
				{
					printer.StartPrinting(job);
				}
				else
				{
					// With no printer, completion is raised at once so the user can still confirm
					// and the queue moves on.
					this.OnPrinterPrintingComplete();			
				}
			}
		}

		void FirePrinterChanged()
		{
			if(this.PrinterChanged!=null)
			{
				this.PrinterChanged(this.PrinterAvailable);
			}
		}

		void BackgroundTimerTick(object aSender, System.EventArgs aArgs)
		{ 
			this.UpdateGpsPosition();

			// The watchdog runs only for a headset, not a PIA card reader, and only while no
			// headset is in use or paired.
			if(Configuration.Current.Misc.EnableBtPiaWatchdog && UsingBluetoothDeviceType(Zaltelio.Core.Bluetooth.BluetoothPort.BluetoothDeviceType.Headset)
				&& Configuration.Current.Swipe.ExternalCardReaderType != SwipeParameters.CardReaderType.Bluetooth_PIA
				&& !this.UsingBluetoothHeadset && !Device.Current.Bluetooth.PairedWithHeadset())
			{
				Device.Current.Bluetooth.HandleBtPiaWatchdog();
			}

			MdtStatus.Instance.OnTick();
			iUserInterface.OnBackgroundTick();
		}

		/// <summary>
		/// Gets the storage database.
		/// </summary>
		internal Zaltelio.Taxi.Data.Database.StorageDatabase StorageDatabase
		{
			get
			{
				return iStorageDatabase;
			}
		}

		/// <summary>
		/// Gets or sets whether the vehicle is moving.
		/// When set, the user interface may be disabled while mobile.
		/// </summary>
		public bool VehicleMoving
		{
			get
			{
				return iVehicleMoving;
			}
			set
			{
				iVehicleMoving = value;
				// The value is always stored. The UI is disabled only when configured to be and
				// MainForm exists.
				if(Configuration.Current.Misc.DisableUiWhenMobile && Zaltelio.Taxi.Application.MainForm.Instance != null)
				{
					Zaltelio.Taxi.Application.MainForm.Instance.GlobalUiDisable = value;
				}
			}
		}

		#region printing

		#region Taxi Printer

		/// <summary>
		/// Gets whether or not the printer is available.
		/// </summary>
		/// <returns></returns>
		public bool PrinterAvailable
		{
			get
			{
                return this.GetPrinter() != null;
            }
		}
		#endregion

		#endregion
	}
}
