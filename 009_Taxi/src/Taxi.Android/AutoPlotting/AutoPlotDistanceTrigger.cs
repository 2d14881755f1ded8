/*
 * Decides whether the vehicle has moved far enough from the last plotted position to send a new
 * auto plot. Check measures each valid fix against a stored reference point and moves that point
 * only when it fires, and Reset moves it to the position the handler actually sent.
 */
using Zaltelio.Core.Gps;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.AutoPlotting
{
    public class AutoPlotDistanceTrigger : AutoPlotTrigger
    {
        #region Methods
        public override bool Check(AutoPlotPosition aPosition, bool aValidGps)
        {
            if (aValidGps)
            {
                // The first valid fix always fires; Reset never sets this flag, so it only goes
                // from false to true here.
                if (!iLastCoordsValid)
                {
                    iLastCoordsValid = true;
                    iLastLatitude = aPosition.LatitudeDegrees;
                    iLastLongitude = aPosition.LongitudeDegrees;
                    return true;
                }

                // Distance is taken in a straight line from the reference point, not along the
                // path driven, so small moves add up until the total displacement passes the
                // threshold.
                ulong lDistance = GlobalPositioning.GreatCircleDistance(iLastLatitude, iLastLongitude, aPosition.LatitudeDegrees, aPosition.LongitudeDegrees);
                // RefreshDistance is scaled by 100 before the compare; with 5 the threshold is
                // 500, so 499 does not fire and 500 does.
                if (lDistance >= (ulong)(Configuration.Current.AutoPlot.RefreshDistance * 100L))
                {
                    iLastLatitude = aPosition.LatitudeDegrees;
                    iLastLongitude = aPosition.LongitudeDegrees;
                    return true;
                }
            }
            return false;
        }

        public override void Reset(AutoPlotPosition aPosition)
        {
            iLastLatitude = aPosition.LatitudeDegrees;
            iLastLongitude = aPosition.LongitudeDegrees;
        }
        #endregion

        #region Private Fields
        private double iLastLatitude;
        private double iLastLongitude;
        private bool iLastCoordsValid;
        #endregion
    }
}
