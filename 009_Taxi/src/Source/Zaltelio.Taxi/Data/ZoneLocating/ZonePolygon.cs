/*
 * Represents one zone as an ordered list of corner points and answers whether a latitude and
 * longitude lie inside it. Blobs made by ToBlob and read by FromBlob hold the zone number (Int16),
 * the point count (Int32) and each point's 11 bytes, so a 4-point zone takes 2 + 4 + 44 = 50
 * bytes. UpdatePoint appends new ids at the end, and SortById puts corners back in id order, which
 * ContainsPoint relies on to form edges.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Zaltelio.Taxi.Data.ZoneLocating
{
    public class ZonePolygon : IEnumerable<ZonePoint>
    {
        #region Private Fields

        private short iZoneNumber;
        private List<ZonePoint> iPoints;

        #endregion

        #region Properties

        public short ZoneNumber
        {
            get { return iZoneNumber; }
            set { iZoneNumber = value; }
        }

        public List<ZonePoint> Points
        {
            get { return iPoints; }
            set { iPoints = value; }
        }

        #endregion

        #region Constructors

        public ZonePolygon()
        {
            iZoneNumber = 0;
            iPoints = new List<ZonePoint>();
        }

        public ZonePolygon(short aZoneNumber)
        {
            iZoneNumber = aZoneNumber;
            iPoints = new List<ZonePoint>();
        }

        public static ZonePolygon FromBlob(byte[] aBlob)
        {
            ZonePolygon aNew = new ZonePolygon();
            using (MemoryStream aMemStream = new MemoryStream(aBlob))
            {
                using (BinaryReader aReader = new BinaryReader(aMemStream))
                {
                    aNew.ZoneNumber = aReader.ReadInt16();
                    int aPointCount = aReader.ReadInt32();
                    for (int i = 0; i < aPointCount; i++)
                    {
                        aNew.Points.Add(new ZonePoint(aReader));
                    }
                }
            }

            return aNew;
        }

        #endregion

        #region Public Methods

        public byte[] ToBlob()
        {
            using (MemoryStream aMemoryStream = new MemoryStream())
            {
                using (BinaryWriter aWriter = new BinaryWriter(aMemoryStream))
                {
                    aWriter.Write(iZoneNumber);
                    aWriter.Write(iPoints.Count);
                    foreach (ZonePoint aPoint in iPoints) { aPoint.Write(aWriter); }

                    // The array is taken before the writer and stream are disposed at the end of
                    // the using blocks.
                    return aMemoryStream.ToArray();
                }
            }
        }

        public void SortById()
        {
            iPoints.Sort(new Comparison<ZonePoint>(ZonePointIdCompare));
        }

        /// <summary>
        /// Matches by id. An existing point keeps its Active flag and only its coordinates and
        /// attribute change; a new one is appended after all others.
        /// </summary>
        public void UpdatePoint(byte aPoint, int aY, int aX, byte aAttribute)
        {
            ZonePoint aZonePoint = GetPoint(aPoint);
            if (aZonePoint == null) { iPoints.Add(new ZonePoint(aPoint, aY, aX, aAttribute)); }
            else
            {
                aZonePoint.X = aX;
                aZonePoint.Y = aY;
                aZonePoint.Attribute = aAttribute;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Even-odd ray test over active points only, taken in list order with the last joined back
        /// to the first. For each edge crossing the point's latitude, the longitude of the crossing
        /// is interpolated, and the edge is counted when the point has a smaller longitude; an odd
        /// count means inside. Corners (Y,X) (0,0),(10,0),(10,10),(0,10) and point (5,5): only edge
        /// (10,10)-&gt;(0,10) crosses at X 10 &gt; 5, count 1, so true.
        /// </summary>
        public bool ContainsPoint(int aLatitudeMilliArcSecs, int aLongitudeMilliArcSecs)
        {
            // Get number of points in Points 
            List<ZonePoint> aCorners = iPoints.FindAll(delegate(ZonePoint aPoint) { return aPoint.Active; });
            // With no active points the loop never runs and the result is false; with one, the
            // modulo pairs the point with itself and no edge crosses.
            int aCornerCount = aCorners.Count;
            int aIntersectingEdgeCount = 0;
            // An edge counts when one end is at or below the latitude and the other strictly
            // above, so a corner on the latitude line is counted for only one of its two edges,
            // and horizontal edges never pass, which keeps the ratio's divisor non-zero.
            for (int i = 0; i < aCornerCount; i++)
            {
                // If we're straddling the latitude line
                if ((aCorners[i].Y <= aLatitudeMilliArcSecs && aCorners[(i + 1) % aCornerCount].Y > aLatitudeMilliArcSecs) ||
                    (aCorners[i].Y > aLatitudeMilliArcSecs && aCorners[(i + 1) % aCornerCount].Y <= aLatitudeMilliArcSecs))
                {
                    // Work out % along line of latitude
                    double aStraddleRatio = (double)(aLatitudeMilliArcSecs - aCorners[i].Y) / (double)(aCorners[(i + 1) % aCornerCount].Y - aCorners[i].Y);

                    // Work out if point is to the left of intersect point
                    if (aLongitudeMilliArcSecs < aCorners[i].X + aStraddleRatio * (aCorners[(i + 1) % aCornerCount].X - aCorners[i].X))
                    {
                        // Accumulate this no. of edges to the left of us
                        aIntersectingEdgeCount++;
                    }
                }
            }

            if ((aIntersectingEdgeCount & 1) != 0)
            { 
                return true; 
            }
            else
            { 
                return false; 
            }
        }

        /// <summary>
        /// Linear scan returning the first point with the id, or null.
        /// </summary>
        public ZonePoint GetPoint(byte aId)
        {
            foreach (ZonePoint aPoint in iPoints)
            {
                if (aPoint.Id == aId) { return aPoint; }
            }

            return null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Orders null before any point, and otherwise by ascending Id.
        /// </summary>
        private int ZonePointIdCompare(ZonePoint aPoint1, ZonePoint aPoint2)
        {
            int aResult = 0;

            if (aPoint1 == null && aPoint2 == null) { aResult = 0; } // Unable to determine which of two null object is greater
            else if (aPoint1 == null) { aResult = -1; } // aPoint2 is greater
            else if (aPoint2 == null) { aResult = 1; } // aPoint1 is greater
            else
            {
                if (aPoint1.Id > aPoint2.Id) { aResult = 1; }
                else if (aPoint2.Id > aPoint1.Id) { aResult = -1; }
                else { aResult = 0; }
            }
            return aResult;
        }

        #endregion

        #region IEnumerable<ZonePoint> Members

        public IEnumerator<ZonePoint> GetEnumerator()
        {
            return iPoints.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return iPoints.GetEnumerator();
        }

        #endregion
    }
}
