/*
 * A postcode search result that also carries a street name, which ToString shows as "Name ( Street
 * )"; a name X with street Y prints "X ( Y )".
 */
namespace AddressQuery
{
	public class Postcode : SearchResult
	{
        //-----------------------------------------------------------------------------
        public Postcode()
        {
        }
        //-----------------------------------------------------------------------------
		public Postcode(int aId, string aName, string aStreet)
			: base(aId, aName)
		{
            iStreet = aStreet;
		}

        /// <summary>
        /// Empty unless given to the constructor, so the parameterless constructor leaves Street
        /// blank.
        /// </summary>
        private string iStreet = string.Empty;
        //-----------------------------------------------------------------------------
        public string Street { get { return iStreet; } }
        //-----------------------------------------------------------------------------
        override public string ToString()
        {
            return string.Format("{0} ( {1} )", Name, iStreet);
        }
	}
}
