/*
 * A street search result carrying an area id, which FileQuery sets to the qualifying area or -1.
 */
namespace AddressQuery
{
    public class Street : SearchResult
    {
		private int iAreaId;
        public int Area { get { return iAreaId; } }

		public Street(int aStreetId, string aName, int aAreaId)
			: base(aStreetId, aName)
		{
            iAreaId = aAreaId;
		}
	}
}
