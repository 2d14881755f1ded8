/*
 * Holds one satellite's PRN, elevation, azimuth and signal-to-noise ratio, all fixed at
 * construction. Only the PRN and the signal-to-noise ratio can be read back. NmeaDecoder matches
 * the PRN against a GSA's active list. Clone gives a separate object with the same four values.
 */
namespace Zaltelio.Core.Gps
{
    /// <summary>
    /// A satellite in view, as a $GPGSV sentence reports it.
    /// </summary>
    public class SatelliteInfo
    {
        private short iPrnNumber;
        private short iElevationDegrees;
        private short iAzimuthDegrees;
        private short iSignalToNoiseRatio;

        public short PrnNumber
        {
            get { return iPrnNumber; }
        }

        public short SignalToNoiseRatio
        {
            get { return iSignalToNoiseRatio; }
        }

        public SatelliteInfo(short aPrnNumber, short aElevationDegrees, short aAzimuthDegrees, short aSignalToNoiseRatio)
        {
            iPrnNumber = aPrnNumber;
            iElevationDegrees = aElevationDegrees;
            iAzimuthDegrees = aAzimuthDegrees;
            iSignalToNoiseRatio = aSignalToNoiseRatio;
        }

        public SatelliteInfo Clone()
        {
            return new SatelliteInfo(iPrnNumber, iElevationDegrees, iAzimuthDegrees, iSignalToNoiseRatio);
        }
    }
}
