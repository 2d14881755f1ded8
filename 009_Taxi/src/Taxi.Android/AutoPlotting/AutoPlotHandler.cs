/*
 * Polls on a timer: each tick reads the current GPS position, asks every configured trigger
 * whether a plot is due, and sends an auto plot, or an invalid-GPS plot when the fix is not valid,
 * through TaxiDataSource. After a send the timer stays off until AckOrNakReceived turns it back
 * on. In proximity mode a valid plot is followed by a countdown of ticks waiting for the status
 * that StatusReceived records, and its zone is kept static as StatusZone for the proximity trigger
 * to compare against.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;

namespace Zaltelio.Taxi.AutoPlotting
{
    public class AutoPlotHandler : IDisposable
    {
        #region Constructors
        public AutoPlotHandler()
        {
            // Triggers are built once, here, so mode changes made later in the configuration do
            // not add or remove triggers.
            iCheckTimer = OpSystem.Current.CreateUiTimer(CheckTimer_Tick, Configuration.Current.AutoPlot.CheckTime * 1000);
            CreateTriggers();
        }
        #endregion

        #region Properties
        public bool Started
        {
            get
            {
                return iStarted;
            }
        }
        public static short StatusZone
        {
            get
            {
                return iStatusZone;
            }
        }
        #endregion

        #region Methods
        public void Start()
        {
            if (!iStarted)
            {
                // Restarting before enabling the timer makes the time trigger count from this
                // Start rather than from construction or an earlier run.
                RestartTriggers();
                iStarted = true;
                iCheckTimer.Enabled = true;
            }
        }
        public void AckOrNakReceived()
        {
            if (iStarted)
            {
                iCheckTimer.Enabled = true;
            }
        }
        public void Stop()
        {
            iStarted = false;
            iCheckTimer.Enabled = false;
        }
        public void StatusReceived(byte aMode, short aZone) // from the mdt
        {
            // Record the last reported status, MDT may be clear, USS, AutoPlot, etc
            iStatusMode = aMode;
            iStatusZone = aZone;
            iStatusReceived = true;
        }

        void IDisposable.Dispose()
        {
            DisposeUtils.DisposeIfNotNull(ref iCheckTimer);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// After a valid plot every trigger takes the sent position as its new reference, so
        /// distance and time count from the last plot whichever trigger caused it.
        /// </summary>
        private void ResetTriggerData(AutoPlotPosition aPosition)
        {
            foreach (AutoPlotTrigger trigger in iTriggers)
            {
                trigger.Reset(aPosition);
            }
        }

        private void RestartTriggers()
        {
            foreach (AutoPlotTrigger trigger in iTriggers)
            {
                trigger.Restart();
            }
        }
        private void CreateTriggers()
        {
            AutoPlotParameters.AutoPlotModeType lAutoPlotMode = Configuration.Current.AutoPlot.AutoPlotMode;

            iTriggers = new List<AutoPlotTrigger>();

            if ((lAutoPlotMode & AutoPlotParameters.AutoPlotModeType.Distance) != 0)
            {
                iTriggers.Add(new AutoPlotDistanceTrigger());
            }
            if ((lAutoPlotMode & AutoPlotParameters.AutoPlotModeType.Time) != 0)
            {
                int lRefreshTime = Configuration.Current.AutoPlot.RefreshTime;
                iTriggers.Add(new AutoPlotTimeTrigger(lRefreshTime));
            }
            if ((lAutoPlotMode & AutoPlotParameters.AutoPlotModeType.Proximity) != 0)
            {
                iTriggers.Add(new AutoPlotProximityTrigger());
            }
            if (Configuration.Current.AutoPlot.InvalidGpsWarnMode != 0)
            {
                // The warn time is multiplied by 60 into the seconds the trigger's constructor
                // takes, so 2 becomes 120.
                int lWarnTime = Configuration.Current.AutoPlot.InvalidGpsWarnTime * 60;
                iTriggers.Add(new AutoPlotInvalidGpsTrigger(lWarnTime));
            }
        }
        private void CheckTimer_Tick(object sender, EventArgs e)
        {
            // While waiting for a status after a proximity plot, a tick only counts down and
            // returns without checking triggers. With WaitCount 3, the first two ticks leave 2 and
            // 1; a status with non-zero mode ends the wait at once, otherwise the third tick
            // reaches 0 and clears the zone, so the proximity trigger then treats any non-zero
            // suggested zone as a change.
            if (iWaitForStatusCount > 0)
            {
                iWaitForStatusCount--;
                if (iStatusReceived && iStatusMode != 0)
                {
                    iWaitForStatusCount = 0;
                }
                else if (iWaitForStatusCount == 0)
                {
                    // Mdt did not return status or mdt is 'clear'
                    // there is no warranty that the zone is still valid
                    // we must wait for the next auto plot and update info
                    iStatusZone = 0;
                }
                return;
            }

            iCheckTimer.Enabled = false;

            AutoPlotPosition lPosition = TaxiDataSource.Current.CurrentGpsPosition;
            bool lValidGps = lPosition.IsDataValid(Configuration.Current.Gps.MaximumDop);

            // Check if we need to trigger the Autoplot
            bool lTrigger = false;
            // Every trigger is checked with no early exit, because Check also updates each
            // trigger's own state, such as restarting its timing or counting zone changes.
            foreach (AutoPlotTrigger trigger in iTriggers)
            {
                if (trigger.Check(lPosition, lValidGps))
                {
                    lTrigger = true;
                }
            }

            if (lTrigger)
            {
                // The time trigger fires whatever the GPS validity and the invalid-GPS trigger
                // fires only without it, so in those cases an invalid plot is sent and trigger
                // reference data is left as it is.
                if (lValidGps)
                {
                    // Send Autoplot
                    TaxiDataSource.Current.SendAutoPlot(lPosition);

                    // Reset trigger data
                    ResetTriggerData(lPosition);

                    if ((Configuration.Current.AutoPlot.AutoPlotMode & AutoPlotParameters.AutoPlotModeType.Proximity) != 0)
                    {
                        // The MDT will get the status back from the HQ, need to wait for this
                        iStatusReceived = false;
                        // The wait is counted in timer ticks, and the ticks only start again once
                        // an acknowledgement re-enables the timer.
                        iWaitForStatusCount = Configuration.Current.AutoPlot.WaitCount;
                    }
                }
                else
                {
                    // Send Autoplot Invalid
                    TaxiDataSource.Current.SendAutoPlotInvalid(lPosition);
                }
            }
            else
            {
                iCheckTimer.Enabled = true;
            }
        }
        #endregion

        #region Members
        private OperatingSystems.ZaltelioTimer iCheckTimer;
        private List<AutoPlotTrigger> iTriggers;
        private bool iStarted;
        private bool iStatusReceived;
        private byte iStatusMode;
        private static short iStatusZone;
        private byte iWaitForStatusCount;
        #endregion
    }

}
