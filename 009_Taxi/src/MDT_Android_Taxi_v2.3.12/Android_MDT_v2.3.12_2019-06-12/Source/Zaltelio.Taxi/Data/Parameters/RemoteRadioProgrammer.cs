/*
 * Handles programming commands that arrive as single radio messages. The first byte of each
 * request selects an update or a program session, and the rest is decoded as one command string.
 * Strings prefixed MDTU are handled here against the update state in persistent storage; anything
 * else goes to the shared command handler. Replies go back as mobile-to-base messages only when
 * the request code asks for one, and parameters are saved and cleaned up after every request.
 */
using System;
using System.Text;
using Zaltelio.Taxi.Data;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Core.Threading;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Taxi.Data.DriverMessages;
using Zaltelio.Taxi.Data.ZoneChannels;


namespace Zaltelio.Taxi.Data.Parameters
{
    class RemoteRadioProgrammer : Programmer
    {
        #region Data Members

        /// <summary>
        /// Request codes compared with the first byte of each request.
        /// </summary>
        private const byte KUpdateRequestCode = 94;
        private const byte KProgramRequestCode = 81;

        /// <summary>
        /// True when the first byte matched either request code; otherwise every reply, including
        /// ACK and NAK, is dropped.
        /// </summary>
        private bool iResponseExpected;

        #endregion

        #region Code

        public RemoteRadioProgrammer()
        {
            // Cleared for every remote session.
            this.iFullProgram = false;
        }


        public void HandleRequest(byte[] aData)
        {
            if (aData.Length > 0)
            {
                this.iUpdate = aData[0] == KUpdateRequestCode;
                this.iResponseExpected = this.iUpdate || aData[0] == KProgramRequestCode;

                this.Start();
                // Set after Start so each request is processed without a prior MDTPE.
                this.iEnableStringReceived = true;

                string progString = this.Encoding.GetString(aData, 1, aData.Length - 1);

                if (!HandleUpdateStringReceived(progString))
                {
                    HandleProgramStringReceived(progString);
                }
                // Save and Cleanup run after every non-empty request, whether or not it changed
                // anything.
                this.Save();
                this.Cleanup();
            }
        }


        protected override void SendACK()
        {
            byte[] data = new byte[] { Ack };
            this.SendResponse(data);
        }


        protected override void SendNAK()
        {
            byte[] data = new byte[] { Nak };
            this.SendResponse(data);
        }


        protected override void SendMdtResponse(string aResponse)
        {
            this.SendResponse(this.Encoding.GetBytes(aResponse));
        }


        private void SendResponse(byte[] aData)
        {
            if (this.iResponseExpected)
            {
                Zaltelio.Parameters.Globals.MobileToBaseMessage msg = this.iUpdate ? Zaltelio.Parameters.Globals.MobileToBaseMessage.TX_MDT_UPDATE : Zaltelio.Parameters.Globals.MobileToBaseMessage.TX_MDT_PROGRAM;

                // The message type follows iUpdate; the retry count comes from the current
                // configuration.
                TaxiDataSource.Current.TransmitMessage(msg, true, false, aData, Zaltelio.Parameters.Configuration.Current.AckRetry.MessageRetries, MessageSource.None);
            }
        }

        /// <summary>
        /// Returns true when the string was consumed here, so the program handler is skipped;
        /// outside update sessions it returns false. MDTUQ, MDTUE and MDTUF end with
        /// SendUpdateResponse, and other MDTU suffixes return false. A non-MDTU string while no
        /// update is recorded as started is answered MDTUN and consumed.
        /// </summary>
        private bool HandleUpdateStringReceived(string aRxString)
        {
            if (this.iUpdate == false)
            {
                return false;
            }

            //check for an MDT update request
            if (aRxString.StartsWith("MDTU"))
            {
                switch (aRxString.Substring(4))
                {
                    case "Q":   // the job is done, send the status of the update
                        break;

                    case "E":   // we think the update was successful, save the parameters and the status
                        // If storage refuses the flag change, nothing is saved but the status is
                        // still sent.
                        if (PersistentStorage.SetUpdateComplete(false) == false)
                        {
                            break;
                        }

                        TaxiDataSource.Current.SaveParameters(Zaltelio.Parameters.Configuration.Current, true);

                        TaxiDataSource.Current.StorageDatabase.DriverMessages.Save(TaxiDataSource.Current.DriverMessages, true);
                        TaxiDataSource.Current.StorageDatabase.Zones.Save(TaxiDataSource.Current.ZoneInformation, true);
                        TaxiDataSource.Current.StorageDatabase.ZonePoints.Save(TaxiDataSource.Current.ZoneLocator.ZonePolygons, true);
                        TaxiDataSource.Current.StorageDatabase.AutoChCh.Save(TaxiDataSource.Current.ZoneChannelsInfo, true);
                        TaxiDataSource.Current.StorageDatabase.DeviceSecurity.Save(DeviceSecurity.Current, true);
                        break;

                    case "F": // we think the update was not successful
                        PersistentStorage.SetUpdateComplete(true);

                        break;

                    default:
                        return false;
                }

                this.SendUpdateResponse();

                return true;
            }

            if (PersistentStorage.IsUpdateStarted() == false)
            {
                this.SendMdtResponse("MDTUN");

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports MDTUF if the update is marked complete, else MDTUE if it is marked started, else
        /// MDTUN.
        /// </summary>
        private void SendUpdateResponse()
        {
            if (PersistentStorage.IsUpdateComplete())
            {
                this.SendMdtResponse("MDTUF");

                return;
            }

            if (PersistentStorage.IsUpdateStarted())
            {
                this.SendMdtResponse("MDTUE");

                return;
            }

            this.SendMdtResponse("MDTUN");
        }
        #endregion
    }
}
