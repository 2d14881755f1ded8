/*
 * A point on a road path holding a sequence number, which RoadPath.GetAt matches on, plus a
 * latitude and longitude. All three are set by the constructor and exposed read-only.
 */
namespace AddressQuery
{
    public class RoadPoint
    {
        private int iSequenceNumber;
        public int SequenceNumber { get { return iSequenceNumber; } }

        private double iLatitude;
        public double Latitude { get { return iLatitude; } }

        private double iLongitude;
        public double Longitude { get { return iLongitude; } }

        //-----------------------------------------------------------------------------
        public RoadPoint(int sequenceNumber, double latitude, double longitude)
        {
            iSequenceNumber = sequenceNumber;
            iLatitude = latitude;
            iLongitude = longitude;
        }

    } // Class RoadPoint
} // Namespace AddressQuery
