namespace AddressLookup
{
    /// <summary>
    /// Defines the types of address name that can be specified in this class.
    /// </summary>
    public enum AddressNameType
    {
        Street,
        LocalArea,
        GreaterArea,
        Postcode,
        /// <summary>
        /// Postcode is the house-list step reached after street and area. PostcodeOnly searches
        /// postcodes directly.
        /// </summary>
        PostcodeOnly
    }
}
