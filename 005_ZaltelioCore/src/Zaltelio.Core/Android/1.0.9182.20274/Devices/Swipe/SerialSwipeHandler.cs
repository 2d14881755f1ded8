/*
 * Drives a serial link that carries both a card swipe reader and a printer's status and
 * configuration traffic. The sender polls GetCommand for the next command, reports send failures
 * to SendCommandFailed and passes replies to DataReceived. DataReceived routes replies to the
 * status parser while a status check is pending, to the config parser while a config read is
 * pending, and otherwise into swipe-track assembly. The request and in-progress flags are changed
 * under iLock. A status check or config read left unanswered for 3000 ms is abandoned.
 */
using System.Text;

using Zaltelio.Core.Data;
using Zaltelio.Core.Printing;


namespace Zaltelio.Devices.Swipe
{
	public class SerialSwipeHandler : SwipeHandler
	{
		public SerialSwipeHandler()
		{}

		public bool Enabled
		{
			get
			{
				// && binds tighter than ||, so a read-config command counts only while the config
				// is unsaved; swipe use or a status command keeps this true regardless.
				return PrinterProtocolHandler.Instance.UseSwipe ||
                    PrinterProtocolHandler.Instance.StatusCheckCommand != null ||
                      PrinterProtocolHandler.Instance.ReadConfigCommand != null && !iConfigSaved;
			}
		}

		public PrinterStatus LastKnownStatus
		{
			get
			{
				lock(iLock)
				{
					// The timeout is checked when the status is read: a check unanswered for over
					// 3000 ms shows as NotResponding, and GetCommand can send again.
					if(iStatusCheckInProgress && (System.Environment.TickCount - iStatusCheckTime) > KStatusCheckTimeout)
					{
						SetStatus(PrinterStatus.NotResponding);
					}

					return iLastKnownStatus;
				}
			}
		}

		public byte[] GetCommand()
		{
		    lock (iLock)
		    {
		        // A config read unanswered for over 3000 ms is given up for good, because marking
		        // the config saved stops further read attempts.
		        if (iReadConfigInProgress && (System.Environment.TickCount - iReadConfigTime) > KStatusCheckTimeout)
		        {
		            iReadConfigInProgress = false;
		            iConfigSaved = true;
		        }
		    }

		    // Nothing is sent while a status check or config read awaits its reply, and a
		    // requested status check goes ahead of any config step.
		    if (!iStatusCheckInProgress && !iReadConfigInProgress)
			{
				if(iStatusCheckRequested)
				{
					lock(iLock)
					{
						iStatusCheckTime = System.Environment.TickCount;
						iStatusCheckInProgress = true;
						iStatusCheckRequested = false;
					}

                    return PrinterProtocolHandler.Instance.StatusCheckCommand;
				}
                
                // Config steps go out one per call: first the read, then the write command the
                // parser produced, then the save command. After that, iConfigSaved ends the
                // sequence.
                if (PrinterProtocolHandler.Instance.ReadConfigCommand != null && !iReadConfigInProgress && !iConfigSaved)
                {
                    lock (iLock)
                    {
                        if (iConfigWritten)
                        {
                            iConfigSaved = true;
                            return PrinterProtocolHandler.Instance.SaveConfigCommand;
                        }
                        
                        if (iWriteConfigCommand != null)
                        {
                            iConfigWritten = true;
                            return iWriteConfigCommand;
                        }

                        iReadConfigTime = System.Environment.TickCount;
                        iReadConfigInProgress = true;
                    }

                    return PrinterProtocolHandler.Instance.ReadConfigCommand;
                }
			}

			return null;
		}

		public void SendCommandFailed()
		{
			// A failed status send records NotReceiving. A failed config read just clears its
			// flag, so the next GetCommand sends the read again.
			if(iStatusCheckInProgress)
			{
				SetStatus(PrinterStatus.NotReceiving);
			}

            if (iReadConfigInProgress)
            {
                lock (iLock)
                {
                    iReadConfigInProgress = false;
                }
            }
		}

		public void CheckStatus()
		{
			lock(iLock)
			{
                // Only a request is recorded here, and the command goes out at the next
                // GetCommand; a check already in flight makes this do nothing.
                if (PrinterProtocolHandler.Instance.StatusCheckCommand != null && !iStatusCheckInProgress)
				{
					iStatusCheckRequested = true;
				}
			}
		}

		public void DataReceived(byte[] aData, int aDataLength)
		{
			// While a status check is pending, every received chunk is treated as its reply and
			// ends the check.
			if(iStatusCheckInProgress)
			{
				SetStatus(PrinterProtocolHandler.Instance.ParseStatusResponse(aData, aDataLength));
				return;
			}

            if (iReadConfigInProgress)
            {
                SetWriteConfigCommand(PrinterProtocolHandler.Instance.ParseConfigResponse(aData, aDataLength));
                return;
            }

			// Get the tick count so that we know if it has been too long
			// since the last data was received and we should wipe out
			// any partial track data we have.
			int aTickCount = System.Environment.TickCount;

			if((aTickCount - iLastRxTime) > 5000)
			{
				// Drop the track data we had into the bit bucket
				iTracksReceived = 0;
				iPartialData = string.Empty;
			}

			// Append this data to any data we have already received.

            iPartialData += Encoding.ASCII.GetString(aData, 0, aDataLength);
			iLastRxTime = aTickCount;

			int aCarriageReturnPos;
			while((aCarriageReturnPos = iPartialData.IndexOf('\r')) >= 0)
			{				
				// Get the first line.
				string aLine = iPartialData.Substring(0, aCarriageReturnPos);

				// Remove the line from the partial data.
				iPartialData = iPartialData.Substring(aCarriageReturnPos + 1);

				// A line containing '%' starts a new card in slot 0, and the next two lines fill
				// slots 1 and 2 and trigger Callback with them. Lines "%A", "B", "C" give
				// Callback("B", "C"). Three lines without '%' also fill the slots and trigger it.
				if(aLine.IndexOf('%') >= 0)
				{
					iTracks[0] = aLine;
					iTracksReceived = 1;
				}
				else
				{
					iTracks[iTracksReceived] = aLine;
					++iTracksReceived;

					if(iTracksReceived >= 3)
					{
						Callback(iTracks[1], iTracks[2]);
						iTracksReceived = 0;
					}
 				}
 			}

			// Unterminated data longer than 104 characters keeps only its last 104.
			if(iPartialData.Length > KMaxTrackLength)
			{
				iPartialData = iPartialData.Substring(iPartialData.Length - KMaxTrackLength);
			}
		}

		private void SetStatus(PrinterStatus aStatus)
		{
			lock(iLock)
			{
				iLastKnownStatus = aStatus;
				iStatusCheckInProgress = false;
			}
		}

        private void SetWriteConfigCommand(byte[] aWriteConfigCommand)
        {
            lock (iLock)
            {
                // A null parse result means there is nothing to write, so the config sequence ends
                // here; otherwise GetCommand sends the write command next.
                if (aWriteConfigCommand == null)
                {
                    iConfigSaved = true;
                }

                iWriteConfigCommand = aWriteConfigCommand;
                iReadConfigInProgress = false;
            }
        }

		const int KMaxTrackLength = 104;
		const int KStatusCheckTimeout = 3000;

		// Some swipe machine commands are read in on multiple lines
		private int iTracksReceived = 0;
		int iLastRxTime = 0;

        private object iLock = new object();

        private string iPartialData = string.Empty;
        private string[] iTracks = new string[3];

		PrinterStatus iLastKnownStatus = PrinterStatus.NotResponding;
		int iStatusCheckTime = 0;

        int iReadConfigTime = 0;
        byte[] iWriteConfigCommand = null;

        bool iStatusCheckRequested = false;
		bool iStatusCheckInProgress = false;

        bool iConfigWritten = false;
        bool iConfigSaved = false;
        bool iReadConfigInProgress = false;
	}


	public class SwipeHandler
	{
		public virtual void Start()
		{
		}

		public virtual void Stop()
		{
		}

		protected void Callback(string aTrack2Data, string aTrack3Data)
		{
			// Track data is dropped when no TaxiLogic instance exists.
			TaxiLogic aTaxiLogic = TaxiLogic.Instance;

			if(aTaxiLogic != null)
			{
				aTaxiLogic.OnSwipeDataRead(aTrack2Data, aTrack3Data);
			}
		}
	}

}
