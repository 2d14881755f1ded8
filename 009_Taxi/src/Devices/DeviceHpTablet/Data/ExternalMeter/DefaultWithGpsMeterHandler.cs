/*
 * Adds GPS-estimated distance and waiting time to the input-driven handler, so that the end-trip
 * message carries a fare record. A GpsSpeedometer reports distance increments, which are summed
 * only while the meter is active. A 500 ms UI timer drives the speedometer and counts whole
 * seconds spent below a speed threshold while the meter is active. StartFare zeroes both totals on
 * each hire, and SendMessage builds the fare record from them at EndTrip. The totals are guarded
 * by iLock because the timer, the speedometer callback and the handler thread all touch them.
 */
using System;
using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.Locales;
using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data.SpeedDistance;

namespace Zaltelio.Taxi.Data.Meter
{
    class DefaultWithGpsMeterHandler : DefaultMeterHandler, IGpsEstimatedDistance
    {
        private Speedometer iSpeedometer;
        private ZaltelioTimer iWaitingTimeTimer;
        /// <summary>
        /// Reference tick, moved forward in exact 1000 ms steps so that leftover milliseconds carry
        /// into the next tick.
        /// </summary>
        private int iLastTickCount;

        private object iLock = new object();
        private ulong iTotalDistance;
        private ulong iTotalWaitingTime;

        public DefaultWithGpsMeterHandler()
            : base()
        {
            // Passes itself as the IGpsEstimatedDistance source, whose IsEnabled returns false and
            // NoGpsSpeed returns 0.
            iSpeedometer = new GpsSpeedometer(new MetrologyClient(null), this);
            iSpeedometer.DistanceTravelled += OnSpeedometerDistanceTravelled;
            iLastTickCount = Environment.TickCount;

            iWaitingTimeTimer = OpSystem.Current.CreateUiTimer(OnWaitingTimeTimerTick, 500);
            iWaitingTimeTimer.Enabled = true;
        }

        bool IGpsEstimatedDistance.IsEnabled()
        {
            return false;
        }

        ushort IGpsEstimatedDistance.NoGpsSpeed()
        {
            return 0;
        }

        private void OnSpeedometerDistanceTravelled(ulong aDistance)
        {
            // Increments of zero, and any distance reported while the meter is inactive, are
            // dropped.
            if (aDistance > 0 && TaxiDataSource.Current.MeterActive)
            {
                lock (iLock)
                {
                    iTotalDistance += aDistance;
                }
            }
        }

        private void OnWaitingTimeTimerTick(object aSender, EventArgs aArgs)
        {
            iSpeedometer.OnTick();

            // Catches up on missed seconds. For example, 2600 ms since the reference gives two
            // iterations and leaves 600 ms carried over.
            while (Environment.TickCount - iLastTickCount > 1000)
            {
                iLastTickCount += 1000;

                // A second counts as waiting only if the meter is active and the speed, sampled at
                // this tick, is below 139.0.
                if (TaxiDataSource.Current.MeterActive && iSpeedometer.Speed < 139.0)
                {
                    lock (iLock)
                    {
                        iTotalWaitingTime++;
                    }
                }
            }
        }

        protected override void SendMessage(ExternalMeterCommand aMeterCmd)
        {
            if (aMeterCmd.Id == ExternalMeterCommands.EndTrip)
            {
                // Only EndTrip carries the built fare record; meter-on is sent as a Fare message
                // with no payload.
                TaxiDataSource.Current.TransmitMeterMessageWithRetry(Zaltelio.Parameters.Globals.MobileToBaseMessage.Fare, BuildFareMessage());
            }
            else
            {
                TaxiDataSource.Current.TransmitMeterMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.Fare, null);
            }
        }

        private byte[] BuildFareMessage()
        {
            lock (iLock)
            {
                // Distance goes through the locale into tenths, and waiting seconds are truncated
                // to whole minutes, so 119 s gives 1.
                int lDistance = Locale.Current.DistanceToTenths(iTotalDistance);
                int lWaitingTime = (int)(iTotalWaitingTime / 60);
                byte[] lFareValue = new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x00 };
                // The fare field here is a fixed byte pattern, not a value computed from distance
                // or time.
                return ExternalMeterCommand.BuildFareMessage(0, lDistance, lWaitingTime, 0, lFareValue, null);
            }
        }

        protected override void StartFare()
        {
            // Zeroed under the lock so that a timer tick cannot add to the old totals mid-reset.
            lock (iLock)
            {
                iTotalDistance = 0;
                iTotalWaitingTime = 0;
            }
        }
    }
}
