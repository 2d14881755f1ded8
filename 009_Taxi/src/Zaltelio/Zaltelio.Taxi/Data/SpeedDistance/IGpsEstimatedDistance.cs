/*
 * Requires two queries: a bool from IsEnabled and a ushort from NoGpsSpeed.
 */
namespace Zaltelio.Taxi.Data.SpeedDistance
{
	public interface IGpsEstimatedDistance
	{
		bool IsEnabled();
		ushort NoGpsSpeed();
	}
}
