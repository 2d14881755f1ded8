namespace Zaltelio.Core.Gps
{
    using System;

    /// <summary>
    /// Classes that implement this can receive fused locations.
    /// </summary>
    public interface IFusedLocationReceiver
    {
        /// <summary>
        /// Units follow the parameter names: accuracy in metres, speed in metres per second, and
        /// time in UTC.
        /// </summary>
        void OnFusedLocationReceived(DateTime aUtcTime, double aAccuracyMetres, double aLatitude, double aLongitude, double aSpeedInMetresPerSecond, double aHeading);
    }
}
