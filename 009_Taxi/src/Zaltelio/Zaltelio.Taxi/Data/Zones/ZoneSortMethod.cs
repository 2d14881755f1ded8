/*
 * Zone sort orders, numbered from Number 0 to AdvancedBookings 6.
 */
namespace Zaltelio.Taxi.Data.Zones
{
	public enum ZoneSortMethod
	{
		Number = 0,
		Name,
		Cars,
		Jobs,
		Activity,
		Proximity,
		AdvancedBookings,
		
	}
}
