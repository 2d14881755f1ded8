/*
 * Fires when GPS has been invalid for longer than a configured number of seconds, and again every
 * such period while it stays invalid; any valid fix or a Reset restarts the timing.
 */
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.AutoPlotting
{
    public class AutoPlotInvalidGpsTrigger : AutoPlotTrigger
    {
        #region Constructors
        public AutoPlotInvalidGpsTrigger(int aInvalidTimeSecs)
        {
            iWarnDelay = aInvalidTimeSecs * 1000;
            iLastValidTime = System.Environment.TickCount;
        }
        #endregion

        #region Methods
        public override bool Check(AutoPlotPosition aPosition, bool aValidGps)
        {
            if (aValidGps)
            {
                iLastValidTime = System.Environment.TickCount;
            }
            else
            {
                // TickCount is in milliseconds; with 120 seconds the delay is 120000, so the first
                // invalid check more than 120000 ms after the last valid one fires.
                if ((System.Environment.TickCount - iLastValidTime) > iWarnDelay)
                {
                    iLastValidTime = System.Environment.TickCount;
                    return true;
                }
            }
            return false;
        }
        public override void Reset(AutoPlotPosition aPosition)
        {
            iLastValidTime = System.Environment.TickCount;
        }
        #endregion

        #region Private Fields
        private int iWarnDelay;
        private int iLastValidTime;
        #endregion
    }
}
