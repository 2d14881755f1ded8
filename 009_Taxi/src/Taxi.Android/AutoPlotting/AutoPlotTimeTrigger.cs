/*
 * Fires once more than a configured number of seconds have passed since the last restart, whatever
 * the GPS validity; firing, Reset and Restart all restart the timing, so the interval runs from
 * the last plot or from Start.
 */
using System;
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.AutoPlotting
{
    public class AutoPlotTimeTrigger : AutoPlotTrigger
    {
        #region Constructors
        public AutoPlotTimeTrigger(int aRefreshTimeSecs)
        {
            iRefreshDelay = aRefreshTimeSecs * 1000;
            iLastRefreshTime = System.Environment.TickCount;
        }
        #endregion

        #region Methods
        public override bool Check(AutoPlotPosition aPosition, bool aValidGps)
        {
            // With 30 seconds the delay is 30000 ms, and the first check after more than 30000 ms
            // fires.
            if ((System.Environment.TickCount - iLastRefreshTime) > iRefreshDelay)
            {
                Restart();
                return true;
            }
            return false;
        }

        public override void Reset(AutoPlotPosition aPosition)
        {
            Restart();
        }

        public override void Restart()
        {
            iLastRefreshTime = System.Environment.TickCount;
        }
        #endregion

        #region Private Fields
        private int iRefreshDelay;
        private int iLastRefreshTime;
        #endregion
    }
}
