/*
 * Holds the zone polygons as a list, with at most one polygon per zone number; iPolygonZoneIds is
 * used only as a set of the numbers already present. Read and Write share a stream layout: an
 * Int16 polygon count, then for each polygon its zone number (Int16), blob length (Int16) and the
 * ZonePolygon blob. Update builds or edits polygons point by point, and Sort restores id order
 * after such edits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Taxi.Data.ZoneLocating
{
    public class ZonePolygons : IEnumerable<ZonePolygon>
    {
        #region Private Constants

        /// <summary>
        /// Point updates carrying this attribute value are dropped by Update.
        /// </summary>
        private const byte AttributeIgnore = 255;

        #endregion

        #region Private Fields

        private List<ZonePolygon> iPolygons;
        private Dictionary<short, String> iPolygonZoneIds;

        #endregion

        #region Constructors

        public ZonePolygons()
        {
            iPolygons = new List<ZonePolygon>();
            iPolygonZoneIds = new Dictionary<short, string>();
        }

        #endregion

        #region Public Methods

        public void Read(BinaryReader aReader)
        {
            // Keyed by the outer zone number read from the stream, so a repeated zone keeps only
            // its first blob; each blob is still read so the stream stays in step.
            Dictionary<short, ZonePolygon> aConstructing = new Dictionary<short, ZonePolygon>();
            int aNumberOfPolygons = aReader.ReadInt16();

            for(int i = 0; i < aNumberOfPolygons; i++)
            {
                short aZoneNumber = aReader.ReadInt16();
                short aPolyDataSizeBytes = aReader.ReadInt16();
                byte[] aPolyData = aReader.ReadBytes(aPolyDataSizeBytes);

                if(!aConstructing.ContainsKey(aZoneNumber))
                {
                    aConstructing.Add(aZoneNumber, ZonePolygon.FromBlob(aPolyData));
                }
            }

            // Convert the dictionary into polygons
            Dictionary<short, ZonePolygon>.ValueCollection aValues = aConstructing.Values;
            foreach (ZonePolygon aPolygon in aValues)
            {
                aPolygon.SortById();
                // Add checks the number stored inside the blob rather than the outer one, and
                // skips zones already in this collection, since Read does not clear it first.
                Add(aPolygon);
            }
        }

        public void Add(ZonePolygon aPolygon)
        {
            if (!iPolygonZoneIds.ContainsKey(aPolygon.ZoneNumber))
            {
                // Add zone if it doesn't exist
                iPolygons.Add(aPolygon);
                iPolygonZoneIds.Add(aPolygon.ZoneNumber, string.Empty);
            }
        }

        public void Update(short aZoneNumber, byte aPoint, int aY, int aX, byte aAttribute)
        {
            if (aAttribute != AttributeIgnore)
            {
                ZonePolygon aPolygon = null;

                // Add zone if it doesn't exist
                if (!iPolygonZoneIds.ContainsKey(aZoneNumber))
                {
                    aPolygon = new ZonePolygon(aZoneNumber);
                    iPolygons.Add(aPolygon);
                    iPolygonZoneIds.Add(aZoneNumber, string.Empty);
                }                    
                else
                {
                    aPolygon = GetPolygon(aZoneNumber);
                }

                // New points land at the end of the polygon's list until Sort is called.
                aPolygon.UpdatePoint(aPoint, aY, aX, aAttribute);
            }
        }

        public void Clear()
        {
            iPolygons.Clear();
            iPolygonZoneIds.Clear();
        }

        public void Sort()
        {
            foreach (ZonePolygon aPolygon in iPolygons)
            {
                aPolygon.SortById();
            }
        }

        public ZonePoint GetZonePoint(short aZoneNumber, byte aPoint)
        {
            ZonePolygon aPolygon = GetPolygon(aZoneNumber);
            if (aPolygon != null)
            {
                return aPolygon.GetPoint(aPoint);
            }

            return null;
        }

        public void Write(BinaryWriter aWriter)
        {
            // Counts and blob lengths are written as Int16 to match what Read expects.
            aWriter.Write((short)iPolygons.Count);
            foreach(ZonePolygon aPolygon in iPolygons)
            {
                aWriter.Write(aPolygon.ZoneNumber);
                byte[] aBlob = aPolygon.ToBlob();
                aWriter.Write((short)aBlob.Length);
                aWriter.Write(aBlob);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// First polygon with the number, or null, which GetZonePoint passes on as a null point.
        /// </summary>
        private ZonePolygon GetPolygon(short aZoneNumber)
        {
            foreach (ZonePolygon aPoly in iPolygons)
            {
                if (aPoly.ZoneNumber == aZoneNumber) { return aPoly; }
            }

            return null;
        }

        #endregion

        #region IEnumerable<ZonePolygon> Members

        public IEnumerator<ZonePolygon> GetEnumerator()
        {
            return iPolygons.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return iPolygons.GetEnumerator();
        }

        #endregion
    }
}
