/*
 * Drives an external Cabcharge meter over a serial link at 38400 baud. Raw bytes go to
 * CabchargeTransceiver, which frames them and calls back through ICabchargeHandler:
 * ProcessRxMessage for a frame and ProcessRxFailed for a bad one. Outgoing frames return through
 * Send to MeterWrite. Each idle status ('2') and status update ('B') frame becomes a Hired or
 * EndTrip command, chosen by whether the external meter state is active. These commands are built
 * in one reused ExternalMeterCommand. OnIdle watches for silence and re-probes the meter.
 */
using System;

using Zaltelio.Taxi.Data.Meter.Implementation;
using Zaltelio.Taxi.Logging;

namespace Zaltelio.Taxi.Data.Meter
{
    class CabchargeMeterHandler: SerialMeterHandler, ICabchargeHandler
    {
        CabchargeTransceiver iTransceiver;
        /// <summary>
        /// Reused for every command: a Hired command sets only Id, so its Fare fields keep the last
        /// EndTrip values.
        /// </summary>
        ExternalMeterCommand iCommand = new ExternalMeterCommand(false);
        /// <summary>
        /// Odometer reading at hire from a 'B' frame, or 0 when the hire came from a '2' frame;
        /// EndTrip distance is measured from it.
        /// </summary>
        int iStartDistance;

        public CabchargeMeterHandler()
            : base(true)
        {
            // The transceiver holds this handler so that framed messages and failures come back
            // through ICabchargeHandler.
            iTransceiver = new CabchargeTransceiver(this, iLogger);
            iSerialPortBaudRate = 38400;
            iSleepPeriod = 150;
        }

        protected override void ProcessData(byte[] aData, int aLength)
        {
            iTransceiver.ProcessRxData(aData, aLength);
        }

        protected override void OnIdle()
        {
            // The transceiver returns the tick of the last received frame; subtracting TickCount
            // values still gives the right gap across wrap-round.
            int lastReceivedRefresh = iTransceiver.OnIdle();

            // in 10 seconds after no received command, the connection is lost
            // as we don't get a reply back, we are also sure we lose hand 
            if (Environment.TickCount - lastReceivedRefresh > 10000)
            {
                // Repeats on each idle call while silence lasts beyond 10 seconds, each time
                // reporting no connection and sending another '2' probe.
                OnTryConnect(false);

                // any command to refresh the connection
                iTransceiver.Send(new CabchargeMessage('2'));
            }
        }

        void ICabchargeHandler.ProcessRxMessage()
        {
            byte[] buffer = iTransceiver.Buffer;
            int length = iTransceiver.Length;

            SendAck(); // ack everything regardless

            if (length > 0)
            {
                switch ((char)buffer[0])
                {
                    case '2':
                        // sent by the meter on idle - this means a connection is established
                        // see base meter handler for connection handling logic
                        if (length > 7)
                        {
                            string controllerId = iTransceiver.ReadString(1, 2);

                            bool meterHired = TaxiDataSource.Current.ExternalMeterState.Active;

                            // When hired, only id "Y1" ends the trip, with distance 0 and the
                            // docket reset; when not hired, the three listed ids start one. Any
                            // other pairing is ignored.
                            if (meterHired && controllerId == "Y1")
                            {
                                int fare = iTransceiver.ReadBcd(3, 3);
                                int extras = iTransceiver.ReadBcd(6, 2);

                                iCommand.Id = ExternalMeterCommands.EndTrip;
                                iCommand.Fare.Fare = (uint)fare;
                                iCommand.Fare.Extras = (uint)extras;
                                iCommand.Fare.Distance = 0;
                                iCommand.Fare.ResetDocket();

                                iLogger.Log(String.Format("Meter Not Hired - Fare: {0}, Extras: {1}", fare, extras));
                                ReceivedMeterCommand(iCommand);
                            }
                            else if (!meterHired &&
                                (
                                 controllerId == "00" ||
                                 controllerId == "Y2" ||
                                 controllerId == "Y3"
                                )
                            )
                            {
                                iCommand.Id = ExternalMeterCommands.Hired;
                                iStartDistance = 0; // unknown

                                iLogger.Log("Meter Hired");
                                ReceivedMeterCommand(iCommand);
                            }
                        }
                        break;

                    case 'B':
                        // sent when new status is available
                        if (length > 12 && (buffer[1] == 2 || buffer[1] == 4))
                        {
                            // all commands are the same format
                            // 0     2 = Meter ON, 4 = Meter OFF
                            // 1   1 Journey Status
                            // 2   3 Time Hours Minutes Seconds BCD
                            // 5   3 Time Day Month Year BCD
                            // 8   3 Odometer Mileage BCD
                            // 11  1 Tariff BCD
                            // 12  3 Fare Amount BCD
                            // 15  2 Extras Amount BCD
                            // 17  2 Sequence Number
                            // 19  3 Time Restart Day Month Year BCD

                            string time = String.Format("{0:00}:{1:00}:{2:00} {3:00}/{4:00}/{5:00}",
                                                        iTransceiver.ReadBcd(2, 1), // hours
                                                        iTransceiver.ReadBcd(3, 1), // minutes
                                                        iTransceiver.ReadBcd(4, 1), // seconds
                                                        iTransceiver.ReadBcd(5, 1), // day
                                                        iTransceiver.ReadBcd(6, 1), // month
                                                        iTransceiver.ReadBcd(7, 1));  // year

                            int distance = iTransceiver.ReadBcd(8, 3);
                            bool meterHired = TaxiDataSource.Current.ExternalMeterState.Active;

                            // When hired, an OFF status (4) ends the trip; when not hired, either
                            // status starts one, and an ON status while hired is ignored.
                            if (meterHired && buffer[1] == 4)
                            {
                                int tariff = iTransceiver.ReadBcd(11, 1);
                                int fare = iTransceiver.ReadBcd(12, 3);
                                int extras = iTransceiver.ReadBcd(15, 2);
                                int sequence = iTransceiver.ReadHex(17, 2);

                                iCommand.Id = ExternalMeterCommands.EndTrip;
                                iCommand.Fare.Fare = (uint)fare;
                                iCommand.Fare.Extras = (uint)extras;
                                // Distance is relative to the hire reading: start 1200 and end
                                // 1235 give 35 * 10 = 350; a reading not above the start gives 0.
                                iCommand.Fare.Distance = (uint)(distance > iStartDistance ? (distance - iStartDistance) * 10 : 0);
                                // The tariff becomes a two-digit docket code, e.g. 3 gives "03".
                                iCommand.Fare.SetDocket(tariff.ToString("00"), (uint)sequence);

                                iLogger.Log(String.Format("Meter Clear - {0} Distance: {1}, Tariff: {2}, Fare: {3}, Extras: {4}, Sequence: {5}",
                                                            time, distance, tariff, fare, extras, sequence));

                                ReceivedMeterCommand(iCommand);
                            }
                            else if (!meterHired)
                            {
                                // On hire, the sequence is read as hex from offset 11 rather than
                                // from offset 17 as at trip end.
                                int sequence = iTransceiver.ReadHex(11, 2);

                                iCommand.Id = ExternalMeterCommands.Hired;
                                iStartDistance = distance;

                                iLogger.Log(String.Format("Meter Start - {0} Distance: {1}, Sequence: {2}",
                                                            time, distance, sequence));

                                ReceivedMeterCommand(iCommand);
                            }
                        }
                        break;
                }
            }
        }

        void ICabchargeHandler.ProcessRxFailed()
        {
            // A frame the transceiver could not process is answered with a NAK.
            SendNak();
        }

        void ICabchargeHandler.Send(byte[] aTxMessage)
        {
            MeterWrite(aTxMessage, aTxMessage.Length);
        }
    }
}
