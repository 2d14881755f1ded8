/*
 * Adapts the metrology engine's requests to this device and the taxi data. It returns the cradle
 * and device ids, runs the pulse counter, and samples the current GPS position. It mirrors totals
 * changes and surge into the MeterTotalizer given at construction. WriteCradleData reports false,
 * and SetVehicleMoving does nothing.
 */
using Zaltelio.Core.Gps;
using Zaltelio.Debug;
using Zaltelio.Parameters;
using Zaltelio.Devices;
using Zaltelio.Metrology;

namespace Zaltelio.Taxi.Data.Meter
{
    class MetrologyClient : IMetrologyClient
    {
        private DebugLogger iLogger = new DebugLogger();
        private MeterTotalizer iMeterTotalizer;

        /// <summary>
        /// AddSurgeToTotals and OnTotalsChanged use the totalizer directly, so they need a non-null
        /// one; the GPS handler constructs this with null.
        /// </summary>
        public MetrologyClient(MeterTotalizer aMeterTotalizer)
        {
            iMeterTotalizer = aMeterTotalizer;
        }

        public void StartLogging()
        {
            iLogger.Open("\\MetrologyClient.log");
        }

        public void AddSurgeToTotals(long aSurge)
        {
            // The same surge goes into both the shift and the all-time totals, where it is stored
            // on each Fares row.
            iMeterTotalizer.ShiftTotals.Surge += aSurge;
            iMeterTotalizer.Totals.Surge += aSurge;
        }

        ulong IMetrologyClient.GetCradleId()
        {
            return Device.Current.GetCradleUniqueId();
        }

        byte[] IMetrologyClient.ReadCradleData()
        {
            return Device.Current.ReadCradleData();
        }

        bool IMetrologyClient.WriteCradleData(byte[] aData)
        {
            return false;
        }

        byte[] IMetrologyClient.GetHeadId()
        {
            return Device.Current.GetDeviceUniqueId();
        }

        void IMetrologyClient.StartPulseCount()
        {
            Device.Current.Pulse.Start();
        }

        ulong IMetrologyClient.GetPulseCount()
        {
            return Device.Current.Pulse.Count();
        }

        GpsSample IMetrologyClient.GetGpsSample()
        {
            AutoPlotPosition lPos = TaxiDataSource.Current.CurrentGpsPosition;
            // Built from the data source's latest position; speed is passed in centimetres per
            // second as that position gives it.
            return new GpsSample(lPos.HaveGpsFix, lPos.UtcTime, lPos.SpeedInCmPerSecond, lPos.LatitudeDegrees, lPos.LongitudeDegrees);
        }

        void IMetrologyClient.SetVehicleMoving(bool aMoving)
        {
        }

        bool IMetrologyClient.OnMeterDisplayChanged(MeterChangeFlags aFlags)
        {
            // Display changes go to the taxi meter data, and its result is returned to the engine.
            return TaxiDataSource.Current.MeterData.OnMeterDisplayChanged(aFlags);
        }

        void IMetrologyClient.OnTotalsChanged(TotalsItem aItem, ITotals aShiftTotals, ITotals aTotals)
        {
            // Only these five items are mirrored, with both shift and all-time values taken from
            // the engine's totals; Secure and any other item are ignored.
            switch (aItem)
            {
                case TotalsItem.NotHiredDistance:
                    iMeterTotalizer.ShiftTotals.SetValue(aItem, aShiftTotals.NotHiredDistance);
                    iMeterTotalizer.Totals.SetValue(aItem, aTotals.NotHiredDistance);
                    break;

                case TotalsItem.HiredDistance:
                    iMeterTotalizer.ShiftTotals.SetValue(aItem, aShiftTotals.HiredDistance);
                    iMeterTotalizer.Totals.SetValue(aItem, aTotals.HiredDistance);
                    break;

                case TotalsItem.NumberOfHirings:
                    iMeterTotalizer.ShiftTotals.SetValue(aItem, aShiftTotals.NumberOfHirings);
                    iMeterTotalizer.Totals.SetValue(aItem, aTotals.NumberOfHirings);
                    break;

                case TotalsItem.Extras:
                    iMeterTotalizer.ShiftTotals.SetValue(aItem, aShiftTotals.Extras);
                    iMeterTotalizer.Totals.SetValue(aItem, aTotals.Extras);
                    break;

                case TotalsItem.Fares:
                    iMeterTotalizer.ShiftTotals.SetValue(aItem, aShiftTotals.Fares);
                    iMeterTotalizer.Totals.SetValue(aItem, aTotals.Fares);
                    break;
            }
        }

        void IMetrologyClient.Log(string aMessage)
        {
            // Messages go to the log opened by StartLogging.
            iLogger.Log(aMessage);
        }
    }
}
