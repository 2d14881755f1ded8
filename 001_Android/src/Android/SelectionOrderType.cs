namespace AddressLookup
{
    /// <summary>
    /// Defines the order in which the data will be selected.
    /// </summary>
    public enum SelectionOrderType
    {
        StreetAreaHouse,
        LocalAreaStreetHouse,
        /// <summary>
        /// Greater area first, then its local areas, then the street, then the house.
        /// </summary>
        CompositeAreaStreetHouse,
        PostcodeOnly
    }
}
