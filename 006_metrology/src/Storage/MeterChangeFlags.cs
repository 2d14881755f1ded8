using System;

namespace Zaltelio.Metrology
{
    /// <summary>
    /// Indicates which details have changed on the meter for the host environment.
    /// </summary>
    [Flags]
    public enum MeterChangeFlags
    {
        /// <summary>
        /// Each value is a single bit, so several changes can be combined in one notification.
        /// </summary>
        None = 0,
        Fare = 1,
        Distance = 2,
        WaitingState = 4,
        Time = 8,
        Tariff = 16,
        /// <summary>
        /// Alias of WaitingState. Both names share bit 4 and compare equal.
        /// </summary>
        Waiting = WaitingState,
    }
}
