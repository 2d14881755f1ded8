/*
 * Immutable holder for one GPS reading: whether the fix was valid, its time, speed and position,
 * all set once by the constructor and exposed only through getters.
 */
using System;

namespace Zaltelio.Metrology
{
    public class GpsSample
    {
        public GpsSample(bool aValidFix, DateTime aTime, double aSpeed, double aLatitude, double aLongitude)
        {
            // No value is checked here, so a sample with ValidFix false still carries whatever
            // speed and coordinates were passed.
            iValidFix = aValidFix;
            iTime = aTime;
            iSpeed = aSpeed;
            iLatitude = aLatitude;
            iLongitude = aLongitude;
        }

        public bool ValidFix
        {
          get { return iValidFix; }  
        }

        public DateTime Time
        {
            get { return  iTime; }
        }

        public double Speed
        {
            get { return iSpeed; }
        }

        public double Latitude
        {
            get { return iLatitude; }
        }

        public double Longitude
        {
            get { return iLongitude; }
        }

        #region Member variables
        private bool iValidFix;
        private DateTime iTime;
        private double iSpeed;
        private double iLatitude;
        private double iLongitude;
        #endregion
    }
}
