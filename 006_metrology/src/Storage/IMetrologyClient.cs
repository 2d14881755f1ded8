using System;

namespace Zaltelio.Metrology
{
    /// <summary>
    /// Contains the vehicle components needed by the metrology software (most notably the Meter and the Totalizer)
    /// </summary>
    public interface IMetrologyClient
    {
        /// <summary>
        /// Obtains the cradle's serial number.
        /// </summary>
        UInt64 GetCradleId();

        /// <summary>
        /// Reads data from the cradle's EEPROM.
        /// </summary>
        Byte[] ReadCradleData();

        /// <summary>
        /// Writes data to the cradle's EEPROM.
        /// </summary>
        Boolean WriteCradleData(Byte[] aData);

        /// <summary>
        /// Obtains the vehicle's serial number.
        /// </summary>
        Byte[] GetHeadId();

        /// <summary>
        /// Starts counting the pulses from the pulser.
        /// </summary>
        void StartPulseCount();

        /// <summary>
        /// Obtains the number of pulses since the last cycle.
        /// </summary>
        UInt64 GetPulseCount();

        /// <summary>
        /// Gets the GPS sample most recently provided.
        /// </summary>
        GpsSample GetGpsSample();

        /// <summary>
        /// Tells the hardware to flag itself according to the state of the meter - that the meter is moving.
        /// </summary>
        void SetVehicleMoving(Boolean aMoving);

        /// <summary>
        /// Notifies the client that one or more of the meter fare details has changed.
        /// </summary>
        Boolean OnMeterDisplayChanged(MeterChangeFlags aFlags);

        /// <summary>
        /// Notifies the client that one or more pieces of distance/money totals data has changed.
        /// </summary>
        void OnTotalsChanged(TotalsItem aItem, ITotals aShiftTotals, ITotals aTotals);

        /// <summary>
        /// Logs informational messages produced by the metrology software.
        /// </summary>
        /// <param name="aMessage">Text for the message.</param>
        void Log(String aMessage);
    }

    /// <summary>
    /// Holds the interface to the totalizer.
    /// </summary>
    public interface ITotalizer
    {
        /// <summary>
        /// Returns an ITotals instance representing the current vehicle totals or shift totals.
        /// </summary>
        /// <param name="aShift">If true, the totals representing the shift totals are returned. Otherwise vehicle totals are returned.</param>
        ITotals GetTotals(bool aShift);
    }

    /// <summary>
    /// Encapsulates the distance/money totals.
    /// </summary>
    public interface ITotals
    {
        /// <summary>
        /// Shift totals and vehicle totals both use this read-only interface, as
        /// ITotalizer.GetTotals shows.
        /// </summary>
        UInt64 NotHiredDistance { get; }
        UInt64 HiredDistance { get; }
        UInt32 NumberOfHirings { get; }
        UInt64 Extras { get; }
        UInt64 Fares { get; }
        Boolean Secure { get; }
    }
}
