/*
 * Base for lookups against an address database: derived classes supply Connect and the ReallyGet*
 * queries, and the public Get* wrappers add paging and shared decoding. For streets, areas and
 * postcodes, a wrapper asks for one page. If a page past the start comes back short, it moves the
 * by-ref offset back by the shortfall and asks again, so a last page is filled from earlier rows.
 * FindHouseNumber searches house-number blobs for a house's position on its road and the road's
 * house count. AddRoadPoints decodes a road-path blob into a RoadPath, and CalculateAddressLatLong
 * turns position, count and path into a coordinate. Virtual members here return null, false or
 * zero coordinates unless overridden.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AddressQuery
{
    public abstract class BaseQuery
    {
        protected enum AreaType
        {
            Local,
            Greater
        }

        /// <summary>
        /// Set only through AnywhereText; nothing in this class reads it, so its use is left to
        /// derived queries.
        /// </summary>
        protected string iAnywhereText = string.Empty;

        /// <summary>
        /// Stored coordinates are integers divided by this value; e.g. 185400000 / 3600000 = 51.5.
        /// </summary>
        private const int iMetricToLatLongDivider = 3600000;
        /// <summary>
        /// Passing Unlimited as the limit turns off the short-page refill in the street and area
        /// wrappers; kNoLimit holds the same value.
        /// </summary>
        public const int Unlimited = -1;
        public const int kNoLimit = Unlimited;
        public const int kNoPostcode = -1;
        public const int kInvalidStreetNameId = -1;

        protected BaseQuery()
        {
        }

        protected abstract void Connect(string databaseLocation);        

        /// <summary>
        /// Write-only; the value is kept in iAnywhereText.
        /// </summary>
        public string AnywhereText
        {
            set
            {
                iAnywhereText = value;
            }
        }

        /// <summary>
        /// Each GetAddresses overload gives null unless a derived class overrides it, so callers
        /// must expect null.
        /// </summary>
        public virtual AddressList GetAddresses(int aStreetId, int aLocalAreaId)
        {
            return null;
        }

        public virtual AddressList GetAddresses(int aStreetId, CompositeArea aCompositeArea)
        {
            return null;
        }

        public virtual AddressList GetAddresses(int aStreetId, int aLocalAreaId, int aPostcodeId)
        {
            return null;
        }

        public virtual AddressList GetAddresses(int aStreetId, CompositeArea aCompositeArea, int aPostcodeId)
        {
            return null;
        }

        /// <summary>
        /// Gives zero coordinates unless overridden; the house-based GetLatitudeLongitude overloads
        /// route here.
        /// </summary>
        protected virtual void ReallyGetLatitudeLongitude(int roadId, int houseCount, int sequenceNumber, out double latitude, out double longitude, string houseNumberText)
        {
            latitude = 0.0;
            longitude = 0.0;
        }

        protected virtual void ReallyGetLatitudeLongitude(int locationId, out double latitude, out double longitude)
        {
            latitude = 0.0;
            longitude = 0.0;
        }

        /// <summary>
        /// Returns false with zero coordinates unless overridden.
        /// </summary>
        public virtual bool GetPostcodeLatitudeLongitude(int postcodeId, out double latitude, out double longitude)
        {
            latitude = 0.0;
            longitude = 0.0;
            return false;
        }

        public virtual bool IsAllowPostcodeSearch()
        {
            return false;
        }

        /// <summary>
        /// Gets list of streets matching the given search text
        /// </summary>
        /// <returns>
        /// The search result is only valid until the next invocation of this method
        /// To cache the result make a duplicate copy
        /// </returns>
        public List<SearchResult> GetStreets(string search, ref int offset, int limit)
        {
            // Refill trace with limit 20 and offset 40: if the first call returns 5 rows, 15 are
            // missing, so offset becomes 25 and the query runs once more from there. An offset of
            // 0 or a limit of Unlimited keeps a short page as it is. The offset is clamped at 0,
            // and the second result is returned without a further check.
            List<SearchResult> streetList;

            streetList = ReallyGetStreets(search, ref offset, limit);

            if (limit != Unlimited)
            {
                if (offset > 0)
                {
                    int requiredStreetCount = limit - streetList.Count;

                    if (requiredStreetCount > 0)
                    {
                        offset = offset - requiredStreetCount;
                        if (offset < 0)
                            offset = 0;

                        streetList = ReallyGetStreets(search, ref offset, limit);
                    }
                }
            }

            return streetList;
        }

        /// <summary>
        /// Same refill as the plain overload, with the search limited to one local area id.
        /// </summary>
        public List<SearchResult> GetStreets(int aLocalAreaId, string aSearch, ref int aOffset, int aLimit)
        {
            List<SearchResult> streetList;

            streetList = ReallyGetStreets(aLocalAreaId, aSearch, ref aOffset, aLimit);

            if (aLimit != Unlimited)
            {
                if (aOffset > 0)
                {
                    int requiredStreetCount = aLimit - streetList.Count;

                    if (requiredStreetCount > 0)
                    {
                        aOffset = aOffset - requiredStreetCount;
                        if (aOffset < 0)
                            aOffset = 0;

                        streetList = ReallyGetStreets(aLocalAreaId, aSearch, ref aOffset, aLimit);
                    }
                }
            }

            return streetList;
        }

        /// <summary>
        /// Same refill as GetStreets, run over ReallyGetAreas; the method is virtual, so a derived
        /// class can replace the paging.
        /// </summary>
        public virtual List<SearchResult> GetLocalAreas(string search, ref int offset, int limit)
        {
            List<SearchResult> areaList;

            areaList = ReallyGetAreas(search, ref offset, limit);

            if (limit != Unlimited)
            {
                if (offset > 0)
                {
                    int requiredAreaCount = limit - areaList.Count;

                    if (requiredAreaCount > 0)
                    {
                        offset = offset - requiredAreaCount;
                        if (offset < 0)
                            offset = 0;

                        areaList = ReallyGetAreas(search, ref offset, limit);
                    }
                }
            }

            return areaList;
        }

        /// <summary>
        /// Same refill, with the area search scoped by a street id.
        /// </summary>
        public virtual List<SearchResult> GetLocalAreas(int aStreetId, string aSearch, ref int aOffset, int aLimit)
        {
            List<SearchResult> areaList;

            areaList = ReallyGetAreas(aStreetId, aSearch, ref aOffset, aLimit);

            if (aLimit != Unlimited)
            {
                if (aOffset > 0)
                {
                    int requiredAreaCount = aLimit - areaList.Count;

                    if (requiredAreaCount > 0)
                    {
                        aOffset = aOffset - requiredAreaCount;
                        if (aOffset < 0)
                            aOffset = 0;

                        areaList = ReallyGetAreas(aStreetId, aSearch, ref aOffset, aLimit);
                    }
                }
            }

            return areaList;
        }            

        /// <summary>
        /// Both greater-area lookups give null unless overridden.
        /// </summary>
        public virtual List<SearchResult> GetGreaterAreas(string aSearch, ref int aOffset, int aLimit)
        {
            return null;
        }

        public virtual List<SearchResult> GetLocalAreasOfGreaterArea(int aGreaterAreaId, string aSearch, ref int aResultsOffset, int aPageSize)
        {
            return null;
        }


        /// <summary>
        /// Passes an empty house-number text through to the coordinate hook.
        /// </summary>
        public void GetLatitudeLongitude(int roadId, int houseCount, int sequenceNumber, out double latitude, out double longitude)
        {
            ReallyGetLatitudeLongitude(roadId, houseCount, sequenceNumber, out latitude, out longitude, string.Empty);
        }

        /// <summary>
        /// Fixes houseCount at 3 and sequence at 2. If the derived hook feeds these to
        /// CalculateAddressLatLong, Fraction is (2 - 1) / (3 - 1) = 0.5, the midpoint by path
        /// length.
        /// </summary>
        public void GetLatitudeLongitude(int roadId, out double latitude, out double longitude, string houseNumberText)
        {
            ReallyGetLatitudeLongitude(roadId, 3, 2, out latitude, out longitude, houseNumberText);
        }

        public void GetLatitudeLongitude(int locationId, out double latitude, out double longitude)
        {
            ReallyGetLatitudeLongitude(locationId, out latitude, out longitude);
        }

        /// <summary>
        /// Same refill without the Unlimited guard. A limit of -1 still never re-queries, since -1
        /// minus any count is negative.
        /// </summary>
        public virtual List<SearchResult> GetPostcodes(string search, ref int offset, int limit)
        {
            List<SearchResult> postcodeList;

            postcodeList = ReallyGetPostcodes(search, ref offset, limit);

            if (offset > 0)
            {
                int requiredCount = limit - postcodeList.Count;

                if (requiredCount > 0)
                {
                    offset = offset - requiredCount;
                    if (offset < 0)
                        offset = 0;

                    postcodeList = ReallyGetPostcodes(search, ref offset, limit);
                }
            }

            return postcodeList;
        }

        public abstract List<SearchResult> GetStreets(CompositeArea aLocalArea, string aSearch, ref int aOffset, int aLimit);
        public abstract List<Postcode> GetPostcodes(int aStreetNameId, int aLocalAreaId, int aGreaterAreaId);

        /// <summary>
        /// Deletes every non-digit and parses the rest, e.g. "12a" becomes "12" and then 12. An
        /// empty or all-letter string gives 0, and digits beyond int range make int.Parse throw
        /// OverflowException.
        /// </summary>
        protected int StringToInteger(string text)
        {
            int len = text.Length;

            for (int i = 0; i < len; i++)
            {
                // We don't Char.IsLetterOrDigit because we don't want alphabet chars
                if (!Char.IsDigit(text[i]))
                {
                    // If we find a non-digit in the house number we remove it
                    text = text.Remove(i, 1);
                    // After Remove, the next character has shifted into index i, so i and len step
                    // back to test it on the next pass.
                    i--;
                    len = len - 1;
                }
            }

            if (text.Length > 0)
                return int.Parse(text);
            else
                return 0;
        }

        /// <summary>
        /// Converts an integer coordinate to a double with the fixed divider; e.g. 7200000 gives
        /// 2.0.
        /// </summary>
        protected double ConvertFromMetricLatLong(int latlong)
        {
            return latlong / ((double)iMetricToLatLongDivider);
        }

        /// <summary>
        /// Places house housePos of houseCount along the path at Fraction = (housePos - 1) /
        /// (houseCount - 1) of its length, so the first house sits at the first point and the last
        /// house at the end. Length is measured as the sum of |Δlat| + |Δlon| over the segments,
        /// not as true distance. Points are read by 1-based index. No points gives (0, 0), and one
        /// point gives that point.
        /// </summary>
        protected void CalculateAddressLatLong(int houseCount, int housePos, RoadPath roadPath, out double latitude, out double longitude)
        {
            double Fraction = (housePos - 1) / (double)(houseCount - 1);

            int roadCount = roadPath.PointCount;

            if (roadCount >= 1)
            {
                RoadPoint start;

                start = roadPath.GetAt(1);

                double startLatitude = start.Latitude;
                double startLongitude = start.Longitude;

                if (roadCount > 1)
                {
                    // First pass: adds up the segment lengths to get the total path length.
                    double roadTotLength = 0;
                    double curLatDiff;
                    double curLonDiff;
                    double curLength = 0;
                    RoadPoint prev = start;
                    RoadPoint current;

                    for (int i = 2; i <= roadCount; i++)
                    {
                        current = roadPath.GetAt(i);
                        if (current != null)
                        {
                            curLatDiff = System.Math.Abs(current.Latitude - prev.Latitude);
                            curLonDiff = System.Math.Abs(current.Longitude - prev.Longitude);
                            roadTotLength = roadTotLength + (curLatDiff + curLonDiff);
                        }
                        prev = current;
                    }

                    // Second pass: walks the segments, adding each length until the running total
                    // reaches newLength.
                    double newLength = roadTotLength * Fraction;

                    prev = null;

                    for (int i = 1; i <= roadCount; i++)
                    {
                        current = roadPath.GetAt(i);
                        if (current != null && prev != null)
                        {

                            curLatDiff = System.Math.Abs(current.Latitude - prev.Latitude);
                            curLonDiff = System.Math.Abs(current.Longitude - prev.Longitude);
                            curLength += (curLatDiff + curLonDiff);

                            // Trace with (lat, lon) points (0,0), (0,2), (0,4), houseCount 5 and
                            // housePos 2: Fraction is 0.25, the total is 4 and newLength is 1. The
                            // first segment brings curLength to 2 ≥ 1, so endLengthDiff is 1,
                            // fraction is 1/2 and lonDiff is 1. Since prev.Longitude 0 is not > 2,
                            // the result is longitude 2 - 1 = 1 and latitude 0.
                            if (curLength >= newLength)
                            {
                                double endLengthDiff = curLength - newLength;
                                
                                double fullLengthDiff = curLatDiff + curLonDiff;
                                // A zero-length segment, i.e. a repeated point, gives fraction 0
                                // rather than 0/0, and the current point is returned.
                                double fraction = (fullLengthDiff == 0 ? 0 : endLengthDiff / fullLengthDiff);
                                double latDiff = curLatDiff * fraction;
                                double lonDiff = curLonDiff * fraction;

                                // The overshoot is taken back from current toward prev, so the
                                // sign depends on which way the segment runs in each axis.
                                if (prev.Latitude > current.Latitude)
                                    latitude = (current.Latitude + latDiff);
                                else
                                    latitude = (current.Latitude - latDiff);

                                if (prev.Longitude > current.Longitude)
                                    longitude = (current.Longitude + lonDiff);
                                else
                                    longitude = (current.Longitude - lonDiff);

                                return;
                            }
                        }
                        prev = current;
                    }

                    // Reached only if the running total never got to newLength, e.g. through
                    // rounding, in which case the last point is used.
                    RoadPoint last = roadPath.GetAt(roadCount);
                    latitude = last.Latitude;
                    longitude = last.Longitude;
                }
                else
                {
                    latitude = startLatitude;
                    longitude = startLongitude;
                }
            }
            else
            {
                latitude = 0.0;
                longitude = 0.0;
            }
        }

        /// <summary>
        /// Reads a house-number blob and dispatches on its address structure. Odd and Even share a
        /// range search, Mixed and IrregularStructure share a list search, and AlphaNumeric uses a
        /// comma-separated search. A Null blob type, or a structure without a case here, gives
        /// false. aHouseCount and aSequenceNumber change only on a match, but aClosestHouseNumber
        /// is updated by every candidate read, so the caller's starting value matters. For example,
        /// seeded with 0 and looking for 10, a house 15 (diff 5) replaces it.
        /// </summary>
        protected bool FindHouseNumber(byte[] aHouseNumbers, long aFindHouseNumber, ref int aHouseCount, ref int aSequenceNumber, ref long aClosestHouseNumber)
        {
            bool HouseNumberFound = false;

            using (MemoryStream Stream = new MemoryStream(aHouseNumbers))
            {
                HouseNumberBlobReader Reader = new HouseNumberBlobReader(Stream);

                if (Reader.BlobType != HouseNumberBlobType.Null)
                {
                    switch (Reader.AddressStructure)
                    {
                        case AddressStructureType.Odd:
                        case AddressStructureType.Even:

                            HouseNumberFound = FindHouseNumber_OddEven(Reader, aFindHouseNumber, ref aHouseCount, ref aSequenceNumber, ref aClosestHouseNumber);

                            break;

                        case AddressStructureType.Mixed:
                        case AddressStructureType.IrregularStructure:

                            HouseNumberFound = FindHouseNumber_Mixed(Reader, aFindHouseNumber, ref aHouseCount, ref aSequenceNumber, ref aClosestHouseNumber);

                            break;

                        case AddressStructureType.AlphaNumeric:

                            HouseNumberFound = FindHouseNumber_AlphaNumeric(Reader, aFindHouseNumber, ref aHouseCount, ref aSequenceNumber, ref aClosestHouseNumber);

                            break;
                    }
                }
            }

            return HouseNumberFound;
        }

        /// <summary>
        /// The blob gives the first and last number of a run stepping by 2, and houseCount = |last
        /// - first| / 2 + 1. So 3 to 11 gives 8 / 2 + 1 = 5 houses (3, 5, 7, 9, 11), and looking
        /// for 7 gives sequence 3 of 5; a descending run 11 to 3 gives the same. A number of the
        /// other parity, say 8, never matches. Only the closest number is updated: to 7 in an
        /// ascending run or 9 in a descending one, since a tie does not replace.
        /// </summary>
        private bool FindHouseNumber_OddEven(HouseNumberBlobReader aReader, long aFindHouseNumber, ref int aHouseCount, ref int aSequenceNumber, ref long aClosestHouseNumber)
        {
            long HouseNumber1 = 0;
            long HouseNumber2 = 0;

            #region Read in House Numbers

            try
            {
                HouseNumber1 = aReader.ReadHouseNumber();
            }
            catch
            {
                // Without a first number there is no run to search.
                return false;
            }

            try
            {
                HouseNumber2 = aReader.ReadHouseNumber();
            }
            catch
            {
                // A missing second number is treated as a one-house run.
                HouseNumber2 = HouseNumber1;
            }

            #endregion

            int count = 1;
            int houseCount = (int)(Diff(HouseNumber1, HouseNumber2) / 2 + 1);

            if (HouseNumber1 < HouseNumber2)
            {
                for (long i = HouseNumber1; i <= HouseNumber2; i += 2)
                {
                    #region Find closest house number

                    long diff = System.Math.Abs(Diff(i, aFindHouseNumber));
                    long prevDiff = System.Math.Abs(Diff(aClosestHouseNumber, aFindHouseNumber));

                    if (diff < prevDiff)
                    {
                        aClosestHouseNumber = i;
                    }

                    #endregion

                    if (i == aFindHouseNumber)
                    {
                        aSequenceNumber = count;
                        aHouseCount = houseCount;
                        return true;
                    }

                    count += 1;
                }
            }
            else if (HouseNumber1 > HouseNumber2)
            {
                for (long i = HouseNumber1; i >= HouseNumber2; i -= 2)
                {
                    #region Find closest house number

                    long diff = System.Math.Abs(Diff(i, aFindHouseNumber));
                    long prevDiff = System.Math.Abs(Diff(aClosestHouseNumber, aFindHouseNumber));

                    if (diff < prevDiff)
                    {
                        aClosestHouseNumber = i;
                    }

                    #endregion

                    if (i == aFindHouseNumber)
                    {
                        aSequenceNumber = count;
                        aHouseCount = houseCount;
                        return true;
                    }

                    count += 1;
                }
            }
            else
            {
                #region Find closest house number

                // Equal ends mean a single house, with houseCount 1.
                long diff = System.Math.Abs(Diff(HouseNumber1, aFindHouseNumber));
                long prevDiff = System.Math.Abs(Diff(aClosestHouseNumber, aFindHouseNumber));

                if (diff < prevDiff)
                {
                    aClosestHouseNumber = HouseNumber1;
                }

                #endregion

                if (HouseNumber1 == aFindHouseNumber)
                {
                    aSequenceNumber = count;
                    aHouseCount = houseCount;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reads numbers until the reader throws, counting every one in houseCount but advancing
        /// count only until the first match. Trace: 1, 2, 4, 7 looking for 4 gives count 3 and
        /// houseCount 4, so sequence 3 of 4.
        /// </summary>
        private bool FindHouseNumber_Mixed(HouseNumberBlobReader aReader, long aFindHouseNumber, ref int aHouseCount, ref int aSequenceNumber, ref long aClosestHouseNumber)
        {
            int count = 1;
            int houseCount = 0;
            bool found = false;

            try
            {
                while (true)
                {
                    long HouseNumber = aReader.ReadHouseNumber();
                    
                    #region Find closest house number

                    long diff = System.Math.Abs(Diff(HouseNumber, aFindHouseNumber));
                    long prevDiff = System.Math.Abs(Diff(aClosestHouseNumber, aFindHouseNumber));

                    if (diff < prevDiff)
                    {
                        aClosestHouseNumber = HouseNumber;
                    }

                    #endregion

                    if (HouseNumber == aFindHouseNumber)
                    {
                        found = true;
                    }

                    // Increment the number of houses
                    houseCount += 1;

                    // Don't increment sequence number if we've found it as it will be the same as this is the total sequence numbers thus far
                    if (!found)
                    {
                        count += 1;
                    }
                }
            }
            catch
            {
                // End of binary stream (Can't read past end)
            }

            if (found)
            {
                // Total number of addresses in this sequence
                aHouseCount = houseCount;
                // Current sequence number
                aSequenceNumber = count;
            }

            return found;

        }

        /// <summary>
        /// The blob holds one string of comma-separated house numbers, and
        /// Address.ConvertHouseNumberToInteger reduces each to its digits. Trace: "10,12A,14"
        /// looking for 12 stops at "12A" (12), giving sequence 2 and houseCount 3. Entries that
        /// share digits, such as "12" and "12A", both match 12, and the first one wins.
        /// </summary>
        private bool FindHouseNumber_AlphaNumeric(HouseNumberBlobReader aReader, long aFindHouseNumber, ref int aHouseCount, ref int aSequenceNumber, ref long aClosestHouseNumber)
        {
            string AlphaNumericHouseNumbers = aReader.ReadString();

            string[] CommaSeparatedHouseNumbers = AlphaNumericHouseNumbers.Split(new char[] { ',' });

            int count = 1;

            bool found = false;

            for (int i = 0; i < CommaSeparatedHouseNumbers.Length; i++)
            {
                long houseNumber = Address.ConvertHouseNumberToInteger(CommaSeparatedHouseNumbers[i]);

                #region Find closest house number

                long diff = System.Math.Abs(Diff(houseNumber, aFindHouseNumber));
                long prevDiff = System.Math.Abs(Diff(aClosestHouseNumber, aFindHouseNumber));

                if (diff < prevDiff)
                {
                    aClosestHouseNumber = houseNumber;
                }

                #endregion

                if (houseNumber == aFindHouseNumber)
                {
                    found = true;
                    break;
                }

                count += 1;
            }

            if (found)
            {
                aSequenceNumber = count;
                aHouseCount = CommaSeparatedHouseNumbers.Length;
            }

            return found;
        }

        /// <summary>
        /// Layout: a type byte choosing the delta width, a point-count byte, the Int32 latitude and
        /// longitude of the first point, then that many delta pairs. A type with no case here adds
        /// no points. Points are numbered from 1, giving count + 1 points in all.
        /// </summary>
        protected void AddRoadPoints(ref RoadPath aRoadPath, byte[] aRoadPathBlob)
        {
            MemoryStream memStream = new MemoryStream(aRoadPathBlob);
            BinaryReader binReader = new BinaryReader(memStream);

            byte blobType = binReader.ReadByte();

            switch ((RoadPathBlobType)blobType)
            {
                case RoadPathBlobType.Byte:

                    AddRoadPoints_Byte(ref aRoadPath, ref binReader);

                    break;

                case RoadPathBlobType.Short:

                    AddRoadPoints_Short(ref aRoadPath, ref binReader);

                    break;

                case RoadPathBlobType.Int:

                    AddRoadPoints_Int(ref aRoadPath, ref binReader);

                    break;
            }
        }

        /// <summary>
        /// Each delta is added to the first point, not to the previous one, since curLatitude and
        /// curLongitude never change. Byte deltas are unsigned, so each point lies 0 to 255 units
        /// from the first in the positive direction on each axis.
        /// </summary>
        private void AddRoadPoints_Byte(ref RoadPath aRoadPath, ref BinaryReader aBinReader)
        {

            byte point_count = aBinReader.ReadByte();

            int curLatitude = aBinReader.ReadInt32();
            int curLongitude = aBinReader.ReadInt32();

            int pos = 1;
            aRoadPath.AddPoint(pos++, ConvertFromMetricLatLong(curLatitude), ConvertFromMetricLatLong(curLongitude));

            for (int i = 0; i < point_count; i++)
            {
                byte diffLatitude = aBinReader.ReadByte();
                byte diffLongitude = aBinReader.ReadByte();

                int latitude = curLatitude + diffLatitude;
                int longitude = curLongitude + diffLongitude;

                aRoadPath.AddPoint(pos++, ConvertFromMetricLatLong(latitude), ConvertFromMetricLatLong(longitude));
            }
        }

        /// <summary>
        /// Same layout with signed 16-bit deltas, -32768 to 32767 units from the first point.
        /// </summary>
        private void AddRoadPoints_Short(ref RoadPath aRoadPath, ref BinaryReader aBinReader)
        {

            byte point_count = aBinReader.ReadByte();

            int curLatitude = aBinReader.ReadInt32();
            int curLongitude = aBinReader.ReadInt32();

            int pos = 1;
            aRoadPath.AddPoint(pos++, ConvertFromMetricLatLong(curLatitude), ConvertFromMetricLatLong(curLongitude));

            for (int i = 0; i < point_count; i++)
            {
                short diffLatitude = aBinReader.ReadInt16();
                short diffLongitude = aBinReader.ReadInt16();

                int latitude = curLatitude + diffLatitude;
                int longitude = curLongitude + diffLongitude;

                aRoadPath.AddPoint(pos++, ConvertFromMetricLatLong(latitude), ConvertFromMetricLatLong(longitude));
            }
        }

        /// <summary>
        /// Same layout with full 32-bit deltas from the first point.
        /// </summary>
        private void AddRoadPoints_Int(ref RoadPath aRoadPath, ref BinaryReader aBinReader)
        {

            byte point_count = aBinReader.ReadByte();

            int curLatitude = aBinReader.ReadInt32();
            int curLongitude = aBinReader.ReadInt32();

            int pos = 1;
            aRoadPath.AddPoint(pos++, ConvertFromMetricLatLong(curLatitude), ConvertFromMetricLatLong(curLongitude));

            for (int i = 0; i < point_count; i++)
            {
                int diffLatitude = aBinReader.ReadInt32();
                int diffLongitude = aBinReader.ReadInt32();

                int latitude = curLatitude + diffLatitude;
                int longitude = curLongitude + diffLongitude;

                aRoadPath.AddPoint(pos++, ConvertFromMetricLatLong(latitude), ConvertFromMetricLatLong(longitude));
            }
        }

        /// <summary>
        /// Gives the non-negative gap between x and y, e.g. Diff(3, 11) = 8 either way round.
        /// </summary>
        protected long Diff(long x, long y)
        {
            return System.Math.Max(x, y) - System.Math.Min(x, y);
        }

        #region Protected methods

        /// <summary>
        /// Paging hooks: the offset is passed by ref, so an implementation may change it, and the
        /// wrappers test the value it leaves before deciding on a refill.
        /// </summary>
        protected abstract List<SearchResult> ReallyGetStreets(string aSearch, ref int aOffset, int aLimit);
        protected abstract List<SearchResult> ReallyGetStreets(int aLocalAreaId, string aSearch, ref int aOffset, int aLimit);
        protected virtual List<SearchResult> ReallyGetPostcodes(string search, ref int offset, int limit)
        {
            return null;
        }
        protected abstract List<SearchResult> ReallyGetAreas(string aSearch, ref int aOffset, int aLimit);
        protected abstract List<SearchResult> ReallyGetAreas(int aStreetId, string aSearch, ref int aOffset, int aLimit);

        #endregion
    }
}
