/*
 * Turns one hardware meter-on input into Hired and EndTrip meter commands, with no serial traffic.
 * The base class's worker thread calls HandleMeter repeatedly. Each call polls the input and acts
 * only on a change of level, tracked by a two-state machine. Off-to-on issues Hired and calls the
 * StartFare hook, and on-to-off issues EndTrip. Each command goes through ReceivedMeterCommand,
 * which may call back into SendMessage to send a Meter message to base.
 */
using Zaltelio.Devices;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Meter
{
    class DefaultMeterHandler : ExternalMeterHandler
    {
        enum DefaultMeterState
        {
            CheckForOn,
            CheckForOff
        }

        /// <summary>
        /// One command object is reused for every transition; only its Id is changed before it is
        /// handed on.
        /// </summary>
        ExternalMeterCommand iCommand = new ExternalMeterCommand(true);

        DefaultMeterState iState;

        public DefaultMeterHandler()
        {
            iState = DefaultMeterState.CheckForOn;
        }

        /// <summary>
        /// Returns true without opening a serial port, so the worker loop runs on the hardware
        /// input alone.
        /// </summary>
        protected override bool Init()
        {
            return true;
        }

        protected override void SendMessage(ExternalMeterCommand aMeterCmd)
        {
            if (aMeterCmd.Id == ExternalMeterCommands.EndTrip)
            {
                // Trip end is sent with retry, while meter-on is sent once; neither carries a
                // payload.
                TaxiDataSource.Current.TransmitMeterMessageWithRetry(Zaltelio.Parameters.Globals.MobileToBaseMessage.Meter, null);
            }
            else
            {
                TaxiDataSource.Current.TransmitMeterMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.Meter, null);
            }
        }

        protected override void HandleMeter()
        {
            bool bSendCommand = false;
            bool bIsMeterOn = Device.Current.HardwareInputMonitor.IsMeterOn();

            // An unchanged input leaves the state as it is, so a meter held on yields one Hired,
            // not one per poll.
            switch (iState)
            {
                case DefaultMeterState.CheckForOn:
                    if (bIsMeterOn)
                    {
                        iLogger.Log("Meter on");
                        iCommand.Id = ExternalMeterCommands.Hired;
                        iState = DefaultMeterState.CheckForOff;
                        bSendCommand = true;

                        // StartFare runs on the handler thread, after the state has moved to
                        // CheckForOff.
                        StartFare();
                    }
                    break;

                case DefaultMeterState.CheckForOff:
                    if (!bIsMeterOn)
                    {
                        iLogger.Log("Meter off");
                        iCommand.Id = ExternalMeterCommands.EndTrip;
                        iState = DefaultMeterState.CheckForOn;
                        bSendCommand = true;
                    }
                    break;
            }

            if (bSendCommand)
            {
                ReceivedMeterCommand(iCommand);
            }
        }

        /// <summary>
        /// Empty hook; subclasses use it to reset per-trip counters at hire.
        /// </summary>
        protected virtual void StartFare()
        {
        }
    }
}
