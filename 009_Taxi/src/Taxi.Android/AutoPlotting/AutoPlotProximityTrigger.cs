/*
 * Counts checks where the valid position's suggested zone is non-zero and differs from the zone
 * last reported in status, and fires once that count reaches AutoPlotChangeCount.
 */
using Zaltelio.Core.Gps;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.AutoPlotting
{
    public class AutoPlotProximityTrigger : AutoPlotTrigger
    {
        #region Methods
        public override bool Check(AutoPlotPosition aPosition, bool aValidGps)
        {
            if (aValidGps)
            {
                short lZone = aPosition.SuggestedZone;
                if (lZone != 0 && lZone != AutoPlotHandler.StatusZone)
                {
                    // The count is cleared only when it fires, not when the zones match, so the
                    // differing checks need not be consecutive.
                    iPlotChangeCount++;
                    if (iPlotChangeCount >= Configuration.Current.AutoPlot.AutoPlotChangeCount)
                    {
                        iPlotChangeCount = 0;
                        return true;
                    }
                }
            }
            return false;
        }

        public override void Reset(AutoPlotPosition aPosition)
        {
        }
        #endregion

        #region Private Fields
        private int iPlotChangeCount;
        #endregion
    }
}
