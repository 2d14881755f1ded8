using System;
using System.Collections.Generic;
using Zaltelio.Core.Gps;

namespace Zaltelio.Comms.Ping
{
    /// <summary>
    /// Ring buffer of recent positions with the newest at iHead. iHead equal to iTail means empty.
    /// The slot at iTail is never read, so at most 59 of the 60 slots hold data.
    /// </summary>
    public class LocationCache
    {
        private const int KMinDeltaLatitude = 3234;                 // mas
        private const int KMaxLocations = 12;

        private LocationData[] iCache = new LocationData[60];
        private int iHead;
        private int iTail;
        private object iLock = new object();

        public void Add(AutoPlotPosition aPosition)
        {
            LocationData currentData = new LocationData(aPosition);

            lock (iLock)
            {
                // Check that this isn't a repeat of the position we added last time.
                if (iTail == iHead || iCache[iHead].Time != currentData.Time)
                {
                    // Look for the next free slot to add the position in
                    iHead = NextIndex(iHead);
                    iCache[iHead] = currentData;

                    // If head and tail have intersected, move tail forward one. We've overwritten the last unposted position.
                    if (iTail == iHead)
                    {
                        iTail = NextIndex(iTail);
                    }
                }
            }
        }

        internal List<LocationData> GetTrackingData(DateTime aTrackingSuccessTime, int aTrackingInterval)
        {
            List<LocationData> locationsToSend = new List<LocationData>();

            lock (iLock)
            {
                // The result is empty when the cache is empty or the newest position is no newer
                // than the last acked ping.
                if (iHead != iTail && iCache[iHead].Time > aTrackingSuccessTime)
                {
                    // Always add the most recent location to the list
                    LocationData latestLocationInCache = iCache[iHead];
                    locationsToSend.Add(latestLocationInCache);

                    // Check if tracking interval is enabled
                    if (aTrackingInterval > 0)
                    {
                        // Walks from newest to oldest and stops at the tail, at positions already
                        // acked, or at 12 results. Each pass adds at most one position.
                        for (int loop = PrevIndex(iHead),
                                 minLongitude = GetMinLongitude(GlobalPositioning.MilliArcSecondsToDegrees(latestLocationInCache.Latitude));
                                 
                                 loop != iTail &&
                                 iCache[loop].Time > aTrackingSuccessTime &&
                                 locationsToSend.Count < KMaxLocations;

                                 loop = PrevIndex(loop))
                        {
                            // Add location if tracking interval has elapsed and the distance moved is enough
                            bool lastLocationAdded = false;
                            // A position is kept only if it is at least the tracking interval
                            // older than the last kept one and has moved at least the minimum
                            // distance in latitude or longitude.
                            if ((latestLocationInCache.Time - iCache[loop].Time).TotalSeconds >= aTrackingInterval)
                            {
                                if ((Math.Abs(latestLocationInCache.Latitude - iCache[loop].Latitude) >= KMinDeltaLatitude) ||
                                    (Math.Abs(latestLocationInCache.Longitude - iCache[loop].Longitude) >= minLongitude))
                                {
                                    latestLocationInCache = iCache[loop];
                                    locationsToSend.Add(latestLocationInCache);

                                    lastLocationAdded = true;
                                }
                            }

                            // If the delta time, latitude and longitude all fit into their 'packetised' data sizes then continue. Otherwise we've found
                            // a gap in our tracking data and we should abort.
                            int prevLoop = PrevIndex(loop);
                            // If the next older position would be too far in time or distance from
                            // the last kept one to encode as a delta, stop when this pass kept a
                            // position. Otherwise keep this one so the chain can continue from it.
                            if (prevLoop != iTail &&
                                ((latestLocationInCache.Time - iCache[prevLoop].Time).TotalSeconds > 255 ||
                                 Math.Abs(latestLocationInCache.Latitude - iCache[prevLoop].Latitude) > Int16.MaxValue ||
                                 Math.Abs(latestLocationInCache.Longitude - iCache[prevLoop].Longitude) > Int16.MaxValue))
                            {
                                if (lastLocationAdded)
                                {
                                    break;
                                }
                                else
                                {
                                    latestLocationInCache = iCache[loop];
                                    locationsToSend.Add(latestLocationInCache);
                                }
                            }
                        }
                    }
                }
            }

            return locationsToSend;
        }

        private int NextIndex(int aIndex)
        {
            aIndex++;

            return aIndex < iCache.Length ? aIndex : 0;
        }

        private int PrevIndex(int aIndex)
        {
            return aIndex > 0 ? aIndex - 1 : iCache.Length - 1;
        }

        private int GetMinLongitude(double aLatitude)
        {
            // A degree of longitude shrinks by cos(latitude), so the threshold grows to cover the
            // same east-west distance; at 60 degrees cos is 0.5 and the threshold is 6468 mas.
            // Near the poles it becomes int.MaxValue and only latitude can trigger.
            const double KMinimumScaleFactor = 1.5059486038544907e-06;
            double scaleFactor = Math.Cos(GlobalPositioning.DegreesToRadians(aLatitude));
            return scaleFactor > KMinimumScaleFactor ? (int)(KMinDeltaLatitude / scaleFactor) : int.MaxValue;
        }
    }
}
