/*
 * Runs card sales on an external terminal through a UnitellerTransport, which delivers every
 * received message and every failure to the two observer methods on its read thread. Each request
 * is a two-character command, the terminal ID, a two-digit hex data length and the data.
 * Initialise opens the port and logs in. A ready reply marks the handler initialised and may store
 * a new terminal ID. DoTransaction sends a sale and polls iTransactionInProgress, which only the
 * observer callbacks clear, then reads the outcome from the stored authorisation message. Each
 * callback that ends a request calls RequestComplete, since the transport accepts no new request
 * until then.
 */
using System;
using System.Text;
using Zaltelio.Debug;
using Zaltelio.Core;

#nullable enable

namespace Zaltelio.Devices
{
   public class UnitellerCardHandler : ExternalCardHandler, IUnitellerTransportObserver
   {
      private DebugLogger iLogger = new DebugLogger();
      private UnitellerTransport iTransport;
      private string iPort;
      private string iTID;
      private string? iAuthorisationResponse;
      private bool iTransactionInProgress;

      const int KTidLength = 10;
      const int KRequestTimeout = 120000; // 2 minutes

      public UnitellerCardHandler(string aPort, bool aVerboseLogging)
      {
         iLogger.Open("\\UnitellerCardHandler.log");
         iPort = aPort;
         iTransport = new UnitellerTransport(this, iLogger, aVerboseLogging);
         iRequiresSeparatePrinter = false;
         iTID = iConfig.TerminalId;
         // A configured terminal ID of any length other than ten is replaced by ten zeros. The
         // terminal can then propose its own, which GetTid adopts.
         if (null == iTID || KTidLength != iTID.Length)
         {
            iTID = new string('0', KTidLength);
         }
      }

      public override void Initialise()
      {
         if (iTransport.Open(iPort))
         {
            iLogger.Log("Opened " + iPort);
            SendLogin();
         }
      }

      public override void Shutdown()
      {
         base.Shutdown();
         iTransport.Close();
      }

      protected override void DoTransaction()
      {
         iLogger.Log("Beginning transaction...");
         iAuthorisationResponse = null;
         iTransactionInProgress = true;
         SendSale();
         // Polls every 100 ms until a callback clears the flag or the handler shuts down.
         while (iTransactionInProgress && !iShutDown)
         {
            System.Threading.Thread.Sleep(100);
         }
         // Only an authorisation message of at least 73 characters changes the status here. On any
         // other ending the status stays as the callbacks left it: Error, or unchanged. Characters
         // 71 and 72 hold the result, with "00" meaning authorised. The rest is split on ESC into
         // the auth code and then the card number.
         if (null != iAuthorisationResponse && iAuthorisationResponse.Length >= 73)
         {
            string lResult = iAuthorisationResponse.Substring(71, 2);
            iTransaction.Status = "00" == lResult ? ExternalCardHandler.CardStatus.Authorised : ExternalCardHandler.CardStatus.Declined;
            string[] lDataParts = iAuthorisationResponse.Substring(73).Split('\u001B');
            if (lDataParts.Length > 0) iTransaction.AuthCode = lDataParts[0];
            if (lDataParts.Length > 1) iTransaction.SetCardNumber(lDataParts[1]);
         }
      }

      private bool Send(string aCommand, string aData)
      {
         StringBuilder sb = new StringBuilder(aCommand);
         sb.Append(iTID);
         // Example: a sale with subtotal 1250 sends data "000000001250", so the length field is
         // "0C". A login has no data and sends length "00". Returns false while the transport is
         // still busy with an earlier request.
         sb.Append(aData.Length.ToString("X2"));
         sb.Append(aData);

         string req = sb.ToString();
         iLogger.Log("Sending " + req);
         return iTransport.SendRequest(req, KRequestTimeout);
      }

      private bool SendLogin()
      {
         return Send("30", string.Empty);
      }

      private bool SendSale()
      {
         return Send("10", iTransaction.Subtotal.ToString("D12"));
      }

      /// <summary>
      /// Received messages share the request layout, so the data starts at character 14, after the
      /// command, the ID and the length. The first two data characters are the error code.
      /// </summary>
      private string? GetErrorCode(string aMessage)
      {
         return (aMessage.Length >= 16) ? aMessage.Substring(14, 2) : null;
      }

      /// <summary>
      /// Adopts the ID in characters 2 to 11, and returns true only when it differs from the
      /// current one.
      /// </summary>
      private bool GetTid(string aMessage)
      {
         if (aMessage.Length >= 12)
         {
            string msgTid = aMessage.Substring(2, KTidLength);
            if (iTID != msgTid)
            {
               iTID = msgTid;
               return true;
            }
         }
         return false;
      }

      void IUnitellerTransportObserver.OnEftPosMessage(string aMessage)
      {
         iLogger.Log("Received " + aMessage);
         // Ready reply to a login. A pending sale is sent again here, since a re-login may have
         // happened while it was in progress.
         if (aMessage.StartsWith("31")) // Object ready
         {
            iInitialised = true;
            iTransport.RequestComplete();
            OnHandlerStatusChanged(HandlerStatus.Ready);
            // A changed terminal ID is saved to the configuration, so the next start uses it.
            if (iTID != iConfig.TerminalId)
            {
               iConfig = new ExternalCardHandlerConfig(string.Empty, iTID);
               iConfig.Save();
            }
            if (iTransactionInProgress) SendSale();
         }
         else if (aMessage.StartsWith("36")) // Card error message
         {
            // Only the codes PPPEC and PPPET end the sale as an error. Other card errors leave the
            // request open.
            if (iTransactionInProgress && aMessage.Length >= 19)
            {
               string error = aMessage.Substring(14, 5);
               if ("PPPEC" == error || "PPPET" == error) // card error or processing timeout
               {
                  iTransport.RequestComplete();
                  iTransaction.Status = ExternalCardHandler.CardStatus.Error;
                  iTransactionInProgress = false;
               }
            }
         }
         else if (aMessage.StartsWith("50")) OnProgressMessage("ExternalCreditCardProgress.InsertCard", true);
         else if (aMessage.StartsWith("51")) // IO compatibility proposal
         {
            // The terminal asks to renegotiate. The handler drops back to not initialised, takes
            // any ID in the message and logs in again.
            iTransport.RequestComplete();
            iInitialised = false;
            OnHandlerStatusChanged(HandlerStatus.CheckConnection);
            GetTid(aMessage);
            SendLogin();
         }
         else if (aMessage.StartsWith("52")) OnProgressMessage("ExternalCreditCardProgress.EnterPin", true);
         else if (aMessage.StartsWith("53")) OnProgressMessage("ExternalCreditCardProgress.PleaseWait", true);
         else if (aMessage.StartsWith("5X")) // Response message
         {
            string? error = GetErrorCode(aMessage);
            iTransport.RequestComplete();

            // Code 06 with a new ID means the terminal proposed a terminal ID. The handler logs in
            // with it and returns early, leaving any sale pending so that the ready reply resends
            // it.
            if ("06" == error && GetTid(aMessage))  // Proposed TID
            {
               SendLogin();
               return;
            }
            // Codes 0C and 1E during a sale mark it as an error. Every response message ends the
            // wait for the sale. With no authorisation message stored, DoTransaction then leaves
            // the status as it is.
            if (iTransactionInProgress)
            {
               if ("0C" == error || "1E" == error) // Card decline or Hosted host indicates card is good
               {
                  iTransaction.Status = ExternalCardHandler.CardStatus.Error;
               }
            }
            iTransactionInProgress = false;
         }
         else if (aMessage.StartsWith("60")) // Authorisation message
         {
            iAuthorisationResponse = aMessage;
            iTransport.RequestComplete();
            iTransactionInProgress = false;
         }
      }

      void IUnitellerTransportObserver.OnEftPosTxFailed(string aRequest, bool aRequestSent)
      {
         if (aRequest.StartsWith("10")) // Sale failed
         {
            iTransport.RequestComplete();
            // A sale that failed before its frame went out is an error. A sale that was sent but
            // not answered keeps its status.
            if (iTransactionInProgress && !aRequestSent) // a timeout, NAK or error occured during sale transmission
            {
               iTransaction.Status = ExternalCardHandler.CardStatus.Error;
            }
            iTransactionInProgress = false;
         }
         else if (aRequest.StartsWith("30"))
         {
            // A failed login is retried at once, so logins repeat until one succeeds or the
            // transport is closed.
            iTransport.RequestComplete();
            SendLogin();
         }
      }
   }
}
