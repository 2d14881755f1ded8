namespace Zaltelio.Metrology
{
    /// <summary>
    /// Possible totals that have changed.
    /// </summary>
    public enum TotalsItem
    {
        /// <summary>
        /// One value per ITotals property, in the same order.
        /// </summary>
        NotHiredDistance,
        HiredDistance,
        NumberOfHirings,
        Extras,
        Fares,
        Secure,
    }
}
