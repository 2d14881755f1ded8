/*
 * Base for speed sources. Subclasses put their sampling in CalculateSpeedAndDistance, which OnTick
 * calls, then set iSpeed and report distance through the two events, whose handlers are kept as
 * plain multicast delegates.
 */
using System;

namespace Zaltelio.Metrology.SpeedDistance
{
    public abstract class Speedometer
    {
        /// <summary>
        /// Handlers are held in private delegates so only this class and its subclasses can raise
        /// the events, through TravelledDistance and TravelledDistanceEstimate.
        /// </summary>
        private Action<ulong> iDistanceTravelledHandlers;
        private Action<ulong> iEstimatedDistanceTravelledHandlers;

        public event Action<ulong> DistanceTravelled
        {
            add { iDistanceTravelledHandlers += value; }
            remove { iDistanceTravelledHandlers -= value; }
        }

        public event Action<ulong> EstimatedDistanceTravelled
        {
            add { iEstimatedDistanceTravelledHandlers += value; }
            remove { iEstimatedDistanceTravelledHandlers -= value; }
        }

        protected double iSpeed;
        /// <summary>
        /// Set by subclasses once they have a usable scale factor; nothing here changes it after
        /// construction.
        /// </summary>
        protected bool iLoadedPulseCalibration;

        public double Speed
        {
            get { return iSpeed; }
        }

        public bool LoadedPulseCalibration
        {
            get { return iLoadedPulseCalibration; }
        }

        public Speedometer()
        {
            iSpeed = 0;
            iLoadedPulseCalibration = false;
        }

        public void OnTick()
        {
            CalculateSpeedAndDistance();
        }

        protected abstract void CalculateSpeedAndDistance();

        /// <summary>
        /// Handlers run synchronously on the caller's thread, so a meter handler finishes its fare
        /// update before this returns.
        /// </summary>
        protected void TravelledDistance(ulong aDistance)
        {
            if (iDistanceTravelledHandlers != null) iDistanceTravelledHandlers.Invoke(aDistance);
        }

        protected void TravelledDistanceEstimate(ulong aDistance)
        {
            if (iEstimatedDistanceTravelledHandlers != null) iEstimatedDistanceTravelledHandlers.Invoke(aDistance);
        }
    }
}
