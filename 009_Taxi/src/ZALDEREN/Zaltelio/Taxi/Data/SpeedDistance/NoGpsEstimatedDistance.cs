/*
 * A fixed estimator that always reports disabled, with a no-GPS speed of zero.
 */
namespace Zaltelio.Taxi.Data.SpeedDistance
{
    public class NoGpsEstimatedDistance : IGpsEstimatedDistance
    {
        bool IGpsEstimatedDistance.IsEnabled()
        {
            return false;
        }

        ushort IGpsEstimatedDistance.NoGpsSpeed()
        {
            return 0;
        }
    }
}
