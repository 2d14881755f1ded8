/*
 * Collects RoadPoint values in the order they are added and finds them by their sequence number.
 */
using System.Collections.Generic;

namespace AddressQuery
{
    public class RoadPath
    {
        private List<RoadPoint> iRoadPoints;

        public int PointCount { get { return iRoadPoints.Count; } }

        //-----------------------------------------------------------------------------
        public RoadPath()
        {
            iRoadPoints = new List<RoadPoint>();
        }        
        //-----------------------------------------------------------------------------
        public void AddPoint(int sequenceNumber, double latitude, double longitude)
        {
            iRoadPoints.Add(new RoadPoint(sequenceNumber, latitude, longitude));
        }
        //-----------------------------------------------------------------------------
        public RoadPoint GetAt(int sequenceNumber)
        {
            // GetAt searches linearly by sequence number, not by list position. With duplicate
            // numbers the first one added wins, and null comes back if none matches.
            int i = iRoadPoints.Count;
            for (int j = 0; j < i; ++j)
            {
                RoadPoint roadPoint = iRoadPoints[j];
                if (roadPoint != null)
                {
                    if (roadPoint.SequenceNumber == sequenceNumber)
                    {
                        return roadPoint;
                    }
                }
            }

            return null;
        }

    } // Class RoadPath
} // Namespace AddressQuery
