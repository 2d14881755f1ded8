/*
 * Tracks which zone a position lies in. The constructor starts a background thread that wakes
 * about once a second, copies the latest position stored by UpdatePosition, asks
 * GetZoneContainingPoint for the first polygon containing it, and raises ZoneChanged when the
 * result differs from CurrentZoneNumber. Position, pause flag, polygon set and current zone each
 * have their own lock object, so other threads can update any of them while the loop runs. Zone 0
 * means no position or no containing polygon.
 */
using System;
using System.Threading;
using Zaltelio.Core.Threading;

namespace Zaltelio.Taxi.Data.ZoneLocating
{
    public class ZoneLocator
    {
        #region Delegates

        public delegate void OnZoneChangedDelegate(short aNewZoneNumber);

        #endregion

        #region Events

        public event OnZoneChangedDelegate ZoneChanged;

        #endregion

        #region Private Fields

        /// <summary>
        /// The check loop takes the pause lock, then the position lock, then the polygon lock
        /// through GetZoneContainingPoint; code that nests these locks elsewhere should keep that
        /// order.
        /// </summary>
        private object iZonePolygonsLockObject = new object();
        private object iCurrentZoneNumberLockObject = new object();
        private object iPauseLockObject = new object();
        private object iPositionLockObject = new object();

        private ZonePolygons iZonePolygons;

        private ZaltelioThread iZoneCheckThread;
        private short iCurrentZoneNumber;

        /// <summary>
        /// Read by the check loop once per pass. Setting it true ends the loop after its current
        /// sleep, and only the constructor starts the thread.
        /// </summary>
        private bool iStop;
        private bool iPaused;
        private int iLatitudeMilliarcSeconds;
        private int iLongitudeMilliarcSeconds;

        #endregion

        #region Properties

        public short CurrentZoneNumber
        {
            get
            {
                short aResult;
                lock (iCurrentZoneNumberLockObject) { aResult = iCurrentZoneNumber; }
                return aResult;
            }

            set
            {
                lock(iCurrentZoneNumberLockObject) { iCurrentZoneNumber = value; }
            }
        }

        public bool Stop
        {
            get { return iStop; }
            set { iStop = value; }
        }

        public bool Paused
        {
            // Setting this waits for any check in progress, since the loop holds the pause lock
            // while it looks up a zone. While paused the loop keeps its last zone number, so no
            // ZoneChanged fires.
            set { lock (iPauseLockObject) { iPaused = value; } }
        }

        public ZonePolygons ZonePolygons
        {
            get { ZonePolygons aZonePolygons; lock (iZonePolygonsLockObject) { aZonePolygons = iZonePolygons; } return aZonePolygons; }
            set
            {
                lock (iZonePolygonsLockObject)
                {
                    iZonePolygons = value;
                    // Points in each polygon are sorted by Id because ContainsPoint joins
                    // consecutive points into edges in list order.
                    iZonePolygons.Sort();
                }
            }
        }

        #endregion

        #region Constructors

        public ZoneLocator(ZonePolygons aZonePolygons)
        {
            iZonePolygons = aZonePolygons;
            iZoneCheckThread = new ZaltelioThread("ZoneCheck", new ThreadStart(ZoneCheckThreadProc));
            iZoneCheckThread.Start();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only stores the coordinates as int; the zone is recomputed on the loop's next pass, up
        /// to about a second later.
        /// </summary>
        public void UpdatePosition(long aLatitudeMilliarcSeconds, long aLongitudeMilliarcSeconds)
        {
            lock (iPositionLockObject)
            {
                iLatitudeMilliarcSeconds = (int)aLatitudeMilliarcSeconds;
                iLongitudeMilliarcSeconds = (int)aLongitudeMilliarcSeconds;
            }
        }

        /// <summary>
        /// Returns the zone number of the first polygon, in collection order, whose ContainsPoint
        /// is true, so overlapping zones resolve to the earlier one. A position of exactly (0, 0)
        /// is taken as no fix and gives 0, as does a point outside every polygon.
        /// </summary>
        public short GetZoneContainingPoint(int aLatitudeMilliArcSecs, int aLongitudeMilliArcSecs)
        {
            // No GPS?
            if (aLatitudeMilliArcSecs != 0 || aLongitudeMilliArcSecs != 0)
            {
                lock (iZonePolygonsLockObject)
                {
                    foreach (ZonePolygon aPolygon in iZonePolygons)
                    {
                        if (aPolygon.ContainsPoint(aLatitudeMilliArcSecs, aLongitudeMilliArcSecs))
                        {
                            return aPolygon.ZoneNumber;
                        }
                    }
                }
            }

            return 0;
        }

        #endregion

        #region Private Methods

        private void ZoneCheckThreadProc()
        {
            int aYCheck, aXCheck;
            short aZoneNumber = CurrentZoneNumber;

            while (!Stop)
            {
                lock (iPauseLockObject)
                {
                    if (!iPaused)
                    {
                        lock (iPositionLockObject)
                        {
                            aYCheck = iLatitudeMilliarcSeconds;
                            aXCheck = iLongitudeMilliarcSeconds;
                        }

                        aZoneNumber = GetZoneContainingPoint(aYCheck, aXCheck);
                    }
                }

                // ZoneChanged is raised on the check thread after every lock is released, so
                // handlers run on that thread.
                if (aZoneNumber != CurrentZoneNumber)
                {
                    CurrentZoneNumber = aZoneNumber;

                    if (ZoneChanged != null)
                    {
                        ZoneChanged(aZoneNumber);
                    }
                }

                // Wait a bit
                Thread.Sleep(1000);
            }
        }

        #endregion
    }
}
