/*
 * An area search result; it passes its id and name unchanged to SearchResult.
 */
namespace AddressQuery
{
    public class Area : SearchResult
    {
		public Area(int aAreaId, string aName)
			: base(aAreaId, aName)
		{
		}
	}
}
