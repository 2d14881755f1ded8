/*
 * Answers address, street, area and postcode searches by reading one data file through
 * DataFileInterface, which the constructor opens and every query then shares. The public paging
 * methods call a Really worker and, when a later page comes back short, slide the offset back and
 * query again so the last page is full; the adjusted offset goes back to the caller through the
 * ref parameter. Location lookups walk a street's road path records and match a house number in
 * each record's house-number blob. They turn the matched road points into a latitude and
 * longitude, falling back first to the closest stored number and then to the street itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MobileAddressFileInterface;

namespace AddressQuery
{
    public class FileQuery : BaseQuery
    {
        /// <summary>
        /// Assigned only in Connect. Every lookup in this class reads through it.
        /// </summary>
        protected DataFileInterface iDataFile;

        //-----------------------------------------------------------------------------
        public FileQuery(string aFilePath)
        {
            // Connect is an override called from the constructor, so the data file is open before
            // any query method can run.
            Connect(aFilePath);
        }
        //-----------------------------------------------------------------------------
        override protected void Connect(string aDataFilePath)
        {
            iDataFile = new DataFileInterface(aDataFilePath);
        }

        //-----------------------------------------------------------------------------
        public override AddressList GetAddresses(int aStreetId, int aLocalAreaId)
        {
            // A CompositeArea built from one id has no greater area and sets both Local and
            // Qualified to that id. ReallyGetAddresses will therefore read that local area's
            // street list.
            CompositeArea compArea = new CompositeArea(aLocalAreaId);
            return ReallyGetAddresses(aStreetId, compArea, BaseQuery.kNoPostcode);
        }
        //-----------------------------------------------------------------------------
        public override AddressList GetAddresses(int aStreetId, CompositeArea aCompositeArea)
        {
            return ReallyGetAddresses(aStreetId, aCompositeArea, BaseQuery.kNoPostcode);
        }
        //-----------------------------------------------------------------------------
        public override AddressList GetAddresses(int aStreetId, int aLocalAreaId, int aPostcodeId)
        {
            CompositeArea compArea = new CompositeArea(aLocalAreaId);
            return ReallyGetAddresses(aStreetId, compArea, aPostcodeId);
        }
        //-----------------------------------------------------------------------------
        public override AddressList GetAddresses(int aStreetId, CompositeArea aCompositeArea, int aPostcodeId)
        {
            return ReallyGetAddresses(aStreetId, aCompositeArea, aPostcodeId);
        }
        //-----------------------------------------------------------------------------
        public override List<SearchResult> GetStreets(CompositeArea aLocalArea, string aSearch, ref int aOffset, int aLimit)
        {
            List<SearchResult> results = ReallyGetStreets(aLocalArea, aSearch, ref aOffset, aLimit);

            // Re-paging applies only when a limit is set and the caller asked for a later page. A
            // short first page is returned as it is.
            if (aLimit != BaseQuery.kNoLimit)
            {
                if (aOffset > 0)
                {
					// Example: limit 10, offset 25 and only 4 matches left. The shortfall of 6
					// moves the offset to 19, the second query returns the final 10 items, and 19
					// is handed back to the caller.
					int shortfall = aLimit - results.Count;
					if (shortfall > 0)
					{
						aOffset -= shortfall;
						if (aOffset < 0)
						{
							// Clamped so that a shortfall larger than the offset restarts at the
							// first item rather than at a negative position.
							aOffset = 0;
						}
						results = ReallyGetStreets(aLocalArea, aSearch, ref aOffset, aLimit);
					}
                }
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        public override List<SearchResult> GetLocalAreas(string aSearch, ref int aOffset, int aLimit)
        {
            // Passes -1 as the greater area id, so the search runs on whatever local-area list the
            // data file gives for that id, with the same re-paging.
            return GetLocalAreasOfGreaterArea(-1, aSearch, ref aOffset, aLimit);
        }
        //-----------------------------------------------------------------------------
        public override List<SearchResult> GetLocalAreas(int aStreetId, string aSearch, ref int aOffset, int aLimit)
        {
            // Same shortfall re-paging as GetStreets, applied to the areas in which one street
            // name occurs.
            List<SearchResult> results = ReallyGetAreas(aStreetId, aSearch, ref aOffset, aLimit);

            if (aLimit != BaseQuery.kNoLimit)
            {
                if (aOffset > 0)
                {
					int shortfall = aLimit - results.Count;
					if (shortfall > 0)
					{
						aOffset -= shortfall;
						if (aOffset < 0)
						{
							aOffset = 0;
						}
						results = ReallyGetAreas(aStreetId, aSearch, ref aOffset, aLimit);
					}
                }
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        public override List<SearchResult> GetLocalAreasOfGreaterArea(int aGreaterAreaId, string aSearch, 
                                                                      ref int aOffset, int aPageSize)
        {
            // With an empty search the worker counts an extra row meaning "anywhere" at the head
            // of the list. The offset and shortfall here include that row.
            List<SearchResult> results = ReallyGetLocalAreasOfGreaterArea(aGreaterAreaId, aSearch, aOffset, aPageSize);

            if (aPageSize != BaseQuery.kNoLimit)
            {
                if (aOffset > 0)
                {
					int shortfall = aPageSize - results.Count;
					if (shortfall > 0)
					{
						aOffset -= shortfall;
						if (aOffset < 0)
						{
							aOffset = 0;
						}
						results = ReallyGetLocalAreasOfGreaterArea(aGreaterAreaId, aSearch, aOffset, aPageSize);
					}
                }
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        public override List<SearchResult> GetGreaterAreas(string aSearch, ref int aOffset, int aLimit)
        {
            // The worker skips greater areas that have no streets, so a page can come back short
            // even mid-list and trigger a re-query from an earlier offset.
            List<SearchResult> results = ReallyGetGreaterAreas(aSearch, aOffset, aLimit);

            if (aLimit != BaseQuery.kNoLimit)
            {
                if (aOffset > 0)
                {
					int shortfall = aLimit - results.Count;
					if (shortfall > 0)
					{
						aOffset -= shortfall;
						if (aOffset < 0)
						{
							aOffset = 0;
						}
						results = ReallyGetGreaterAreas(aSearch, aOffset, aLimit);
					}
                }
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        // virtual
        override protected void ReallyGetLatitudeLongitude(int aStreetId, int aNotUsed, int aNotUsed2, 
                                                           out double aLatitude, out double aLongitude, 
														   string aHouseNumberText)
        {
            // Zero is the result whenever neither the exact search nor any fallback yields road
            // points.
            aLatitude = 0;
            aLongitude = 0;

            // An empty house number skips the per-number search and goes straight to the
            // street-level position.
            if (aHouseNumberText.Length > 0)
            {
		        RoadPath roadPath = new RoadPath();
                
                // The numeric form picks where the road path walk starts and is compared against
                // the numbers stored in each blob.
                long newHouseNumber = Address.ConvertHouseNumberToInteger(aHouseNumberText);

		        int blobOffset = 0;
                int roadPathSequence = 0;
                // closestStartingAt stays -1 unless some record held a stored number that differs
                // from the requested one. -1 is what selects the final street-level fallback.
                long closestStartingAt = -1;
                long closestHouseNumber = -1;

			    // Starts at int.MaxValue so that any smaller difference seen replaces it.
			    long closestDifference = int.MaxValue;

                Addresses addresses = iDataFile.GetAddresses(aStreetId);
                // The house number is passed to GetFirstRoadPath to choose where the walk starts.
                // GetNextRoadPath then continues from the Addresses object's own position.
                RoadPathRecord roadPathRecord = addresses.GetFirstRoadPath((int)newHouseNumber);

		        while (roadPathRecord != null)
		        {
			        long roadPathOffset = roadPathRecord.RoadPathOffset;

			        byte [] blob = roadPathRecord.HouseNumbersBlob;
			        if (blob != null)
			        {
				        long foundHouseNumber = long.MinValue;
				        // FindHouseNumber returns true for an exact match. On a miss it may still
				        // set foundHouseNumber to a stored number, and long.MinValue lets the code
				        // tell that case apart from none.
				        if (FindHouseNumber(blob, newHouseNumber, ref blobOffset, 
					        ref roadPathSequence, ref foundHouseNumber))
				        {
					        byte [] roadBlob = roadPathRecord.RoadPathBlob;
					        // A matched record without road geometry cannot place the house, so
					        // the walk moves on. The next record is fetched here because continue
					        // skips the fetch at the end of the loop.
					        if (roadBlob == null)
					        {
						        roadPathRecord = addresses.GetNextRoadPath();
						        continue;
					        }

					        AddRoadPoints(ref roadPath, roadBlob);
					        // The first exact match that has geometry ends the search. blobOffset
					        // and roadPathSequence now hold what FindHouseNumber set for it.
					        break;
				        }
				        else if (foundHouseNumber != long.MinValue)
				        {
					        // Only a strictly smaller difference replaces the closest, so on a tie
					        // the earlier record is kept.
					        long difference = Diff(newHouseNumber, foundHouseNumber);
					        if (difference < closestDifference)
					        {
						        closestDifference = difference;

						        closestStartingAt = roadPathOffset;
						        closestHouseNumber = foundHouseNumber;
					        }
				        }
			        }

			        roadPathRecord = addresses.GetNextRoadPath();
		        }
		
		        if (roadPath.PointCount > 0)
		        {
			        // Exact match: the blob offset and sequence from FindHouseNumber are passed
			        // with the collected road points to CalculateAddressLatLong.
			        CalculateAddressLatLong(blobOffset, roadPathSequence, roadPath, out aLatitude, out aLongitude);
		        }
		        else if (closestStartingAt >= 0)
		        {
			        // No exact match: retry on only the record that held the nearest stored
			        // number, searching for that number instead of the requested one.
			        ReallyGetLatitudeLongitude(closestStartingAt, closestHouseNumber, out aLatitude, out aLongitude);
		        }
		        else
		        {
			        // No number matched or came close, so the street-level position is used.
			        ReallyGetLatitudeLongitude(aStreetId, out aLatitude, out aLongitude);
		        }
			}
            else
            {
                ReallyGetLatitudeLongitude(aStreetId, out aLatitude, out aLongitude);
            }
        }
        //-----------------------------------------------------------------------------
        private void ReallyGetLatitudeLongitude(long aRoadPathOffset, long aHouseNumber, 
                                                out double aLatitude, out double aLongitude)
        {
            aLatitude = 0;
            aLongitude = 0;

            RoadPath roadPath = new RoadPath();

            int blobOffset = 0;
		    int roadPathSequence = 0;

            // The record is read directly by its offset rather than through a street's Addresses
            // walk.
            RoadPathRecord roadPathRecord = iDataFile.GetRoadPath(aRoadPathOffset);

            if (roadPathRecord != null)
            {
                byte [] blob = roadPathRecord.HouseNumbersBlob;
                if (blob != null)
                {
					long storedAddress = int.MinValue;

                    // Only an exact hit with road geometry yields points. Otherwise the outputs
                    // stay 0,0, with no further fallback.
                    if (FindHouseNumber(blob, aHouseNumber, ref blobOffset, ref roadPathSequence, ref storedAddress))
                    {
                        byte [] roadBlob = roadPathRecord.RoadPathBlob;
                        if (roadBlob != null)
                        {
                            AddRoadPoints(ref roadPath, roadBlob);
                        }
                    }
                }
            }

            if (roadPath.PointCount > 0)
            {
                CalculateAddressLatLong(blobOffset, roadPathSequence, roadPath, out aLatitude, out aLongitude);
            }
		}
        //-----------------------------------------------------------------------------
        // virtual
        override protected void ReallyGetLatitudeLongitude(int aStreetId, out double aLatitude, out double aLongitude)
        {
            aLatitude = 0;
            aLongitude = 0;

            RoadPath roadPath = new RoadPath();

            Addresses addresses = iDataFile.GetAddresses(aStreetId);
            // Walks from the first record and takes the geometry of the first one that has a road
            // path blob. House-number blobs are not consulted.
            RoadPathRecord roadPathRecord = addresses.GetFirstRoadPath();

            while (roadPathRecord != null)
            {
		        byte [] blob = roadPathRecord.RoadPathBlob;
		        if (blob != null)
		        {
			        AddRoadPoints(ref roadPath, blob);
			        break;
		        }

                roadPathRecord = addresses.GetNextRoadPath();
            }

            if (roadPath.PointCount > 0)
            {
                // The fixed arguments 3 and 2 stand where a house-number search would pass its
                // blob offset and sequence. If no record had a road blob, the outputs stay 0,0.
                CalculateAddressLatLong(3, 2, roadPath, out aLatitude, out aLongitude);
            }
        }
        //-----------------------------------------------------------------------------
		// virtual
		override public List<Postcode> GetPostcodes(int aStreetNameId, int aLocalAreaId, int aGreaterAreaId)
		{
			List<int> postcodeIds;

			// Whether the local area has streets decides the source. A local area with none falls
			// back to the greater area's postcodes for the same street name.
			if (iDataFile.GetNumberOfLocalAreaStreets(aLocalAreaId) > 0)
			{
				postcodeIds = iDataFile.GetPostcodeIdsForLocalAreaAndStreetName(aLocalAreaId, aStreetNameId);
			}
			else
			{
				postcodeIds = iDataFile.GetPostcodeIdsForGreaterAreaAndStreetName(aGreaterAreaId, aStreetNameId);
			}

			List<Postcode> results = new List<Postcode>();

			foreach (int postcodeId in postcodeIds)
			{
				string postcodeName = iDataFile.GetPostcodeNameToDisplay(postcodeId);
				// Street text is left empty here, unlike the rows built by ReallyGetPostcodes.
				results.Add(new Postcode(postcodeId, postcodeName, string.Empty));
			}

			return results;
		}
        //-----------------------------------------------------------------------------
        public override bool GetPostcodeLatitudeLongitude(int postcodeId, out double latitude, out double longitude)
        {
            latitude = 0;
            longitude = 0;

            PostcodeSearchRecord fullPostcode = iDataFile.GetFullPostcode(postcodeId);
            // A missing postcode record gives false, with both outputs left at 0.
            if (fullPostcode == null)
            {
                return false;
            }

            // Stored values go through ConvertFromMetricLatLong before being returned.
            latitude = ConvertFromMetricLatLong(fullPostcode.Latitude);
            longitude = ConvertFromMetricLatLong(fullPostcode.Longitude);

            return true;
        }
        //-----------------------------------------------------------------------------
        public override bool IsAllowPostcodeSearch()
        {
            // Postcode search is offered only when the file holds at least one full postcode
            // record.
            return (iDataFile.NumberOfFullPostcodes > 0);
        }
        //-----------------------------------------------------------------------------
        override protected List<SearchResult> ReallyGetStreets(string aSearch, ref int aOffset, int aLimit)
        {
            List<SearchResult> results = new List<SearchResult>();

            int streetNameId = iDataFile.GetFirstMatchingStreetName(aSearch);

            // A negative id means no street name matches the search.
            if (streetNameId < 0)
            {
                return results;
            }

            // The offset is added to the id, so paging counts street names from the first match.
            streetNameId += aOffset;

            // The walk stops at the first name that no longer matches, so it returns a run of
            // consecutive ids starting at the first match plus the offset. Each result has area
            // -1.
            while ((results.Count < aLimit) &&
                     (streetNameId <= iDataFile.NumberOfStreetNames))
            {
                TextRecord streetText = iDataFile.GetStreetText(streetNameId);
                if (streetText == null)
                {
                    break;
                }

                if (!streetText.Matches(aSearch))
                {
                    break;
                }

                results.Add(new Street(streetNameId, streetText.DisplayName, -1));
                streetNameId++;
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        // virtual
        override protected List<SearchResult> ReallyGetStreets(int aLocalAreaId, string aSearch, 
                                                               ref int aOffset, int aLimit)
        {
            CompositeArea compArea = new CompositeArea(aLocalAreaId);

            return ReallyGetStreets(compArea, aSearch, ref aOffset, aLimit);
        }
        //-----------------------------------------------------------------------------
        protected List<SearchResult> ReallyGetStreets(CompositeArea aLocalArea, string aSearch, 
                                                      ref int aOffset, int aLimit)
        {
            // Local takes precedence. Without one, the greater id is used even if it is also
            // negative, leaving the outcome to GetGreaterAreaStreetList.
            if (aLocalArea.LocalDefined)
            {
                return ReallyGetStreetsForLocalArea(aLocalArea.Local, aSearch, aOffset, aLimit);            
            }
            else
            {
                return ReallyGetStreetsForGreaterArea(aLocalArea.Greater, aSearch, aOffset, aLimit);            
            }
        }
        //-----------------------------------------------------------------------------
        override protected List<SearchResult> ReallyGetAreas(string aSearch, ref int aOffset, int aLimit)
        {
            // Files with no local areas are searched by greater area instead.
            if (iDataFile.NumberOfLocalAreas > 0)
            {
                return ReallyGetLocalAreas(aSearch, aOffset, aLimit);
            }
            else
            {
                return ReallyGetGreaterAreas(aSearch, aOffset, aLimit);
            }
        }
        //-----------------------------------------------------------------------------
        override protected List<SearchResult> ReallyGetAreas(int aStreetNameId, string aSearch, ref int aOffset,
                                                             int aLimit)
        {
            List<SearchResult> results = new List<SearchResult>();

            StreetLocalAreaList streetAreaList = iDataFile.GetStreetLocalAreaList(aStreetNameId);

			// This is a position in this street's own area list, not an area id; GetLocalAreaId
			// maps it back to an id.
			int localAreaNumber = streetAreaList.GetAreaNumberMatchingText(aSearch);
            if (localAreaNumber < 0)
            {
                return results;
            }

			localAreaNumber += aOffset;

            while ((results.Count < aLimit) &&
                     (localAreaNumber < streetAreaList.NumberOfAreas))
			{
				int localAreaID = streetAreaList.GetLocalAreaId(localAreaNumber);

                TextRecord localAreaText = streetAreaList.GetAreaText(localAreaNumber);

                // A missing text record discards any rows already collected and returns an empty
                // list.
                if (localAreaText == null)
                {
                    return new List<SearchResult>();
                }

                if (!localAreaText.Matches(aSearch))
                {
                    break;
                }

                results.Add(new Area(localAreaID, localAreaText.DisplayName));
				++localAreaNumber;
			}

            return results;
        }
        //-----------------------------------------------------------------------------
        override protected List<SearchResult> ReallyGetPostcodes(string aSearch, ref int aOffset, int aLimit)
        {
            List<SearchResult> results = new List<SearchResult>();

            int postcodeId = iDataFile.GetFirstMatchingFullPostcodeId(aSearch);
            if (postcodeId < 0)
            {
                return results;
            }

            postcodeId += aOffset;

            while ((results.Count < aLimit) &&
                     (postcodeId < iDataFile.NumberOfFullPostcodes))
            {
                // As in the area search, a missing record returns an empty list and drops earlier
                // rows.
                PostcodeSearchRecord postcode = iDataFile.GetFullPostcode(postcodeId);
                if (postcode == null)
                {
                    return new List<SearchResult>();
                }

                if (!postcode.Matches(aSearch))
                {
                    break;
                }

                int streetNameId = postcode.StreetNameId;
                // Each postcode row carries the display name of its street, looked up through the
                // record's StreetNameId.
                TextRecord streetText = iDataFile.GetStreetText(streetNameId);

				results.Add(new Postcode(postcodeId, postcode.DisplayName, streetText.DisplayName));
                ++postcodeId;
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        private List<SearchResult> ReallyGetStreetsForLocalArea(int aLocalAreaId, string aSearch, 
                                                                int aOffset, int aLimit)
        {
            AreaStreetList streetsInArea = iDataFile.GetLocalAreaStreetList(aLocalAreaId);

            // An area with no street list yields an empty result.
            if (streetsInArea == null)
            {
				return new List<SearchResult>();
            }

			return ReallyGetStreetsInAreaStreetList(aSearch, aOffset, aLimit, streetsInArea);
        }
        //-----------------------------------------------------------------------------
        private List<SearchResult> ReallyGetStreetsForGreaterArea(int aGreaterAreaId, string aSearch,
                                                                  int aOffset, int aLimit)
        {
            AreaStreetList streetsInArea = iDataFile.GetGreaterAreaStreetList(aGreaterAreaId);

            if (streetsInArea == null)
            {
				return new List<SearchResult>();
            }

			return ReallyGetStreetsInAreaStreetList(aSearch, aOffset, aLimit, streetsInArea);
        }
        //-----------------------------------------------------------------------------
		private List<SearchResult> ReallyGetStreetsInAreaStreetList(string aSearch, int aOffset, 
																	int aLimit, AreaStreetList streetsInArea)
		{
			List<SearchResult> results = new List<SearchResult>();

			// Position of the first entry in this area's street list that matches the search, or
			// negative for none.
			int stNumber = streetsInArea.GetStreetNumberMatchingPattern(aSearch);
			if (stNumber < 0)
			{
				return results;
			}

			// A street name can appear in an area list more than once. Rows are keyed on the pair
			// of street name id and qualifying area, so each pair is listed once.
			Dictionary<int, List<int>> addedStreets = new Dictionary<int, List<int>>();
			// Counts unique pairs, so the offset skips unique rows rather than raw entries.
			// Example: entries A/-1, A/-1, A/5, B/-1 with offset 1 give A/5 and then B/-1.
			int alreadyDone = 0;

			while ((results.Count < aLimit) &&
				   (stNumber < streetsInArea.NumberOfStreetsInArea))
			{
				StreetRecord street = streetsInArea.GetStreet(stNumber);

				if (street == null)
				{
					break;
				}

				int streetId = street.StreetNameId;
				int qualifyingArea = street.QualifyingArea;

				bool doAdd = false;

				if (addedStreets.ContainsKey(streetId))
				{
					if (!addedStreets[streetId].Contains(qualifyingArea))
					{
						addedStreets[streetId].Add(qualifyingArea);
						doAdd = true;
					}
				}
				else
				{
					addedStreets.Add(streetId, new List<int>());
					addedStreets[streetId].Add(qualifyingArea);
					doAdd = true;
				}

				if (doAdd)
				{
					++alreadyDone;

					if (alreadyDone > aOffset)
					{
						TextRecord streetText = iDataFile.GetStreetText(streetId);

						// Only rows past the offset are checked against the search, and the first
						// non-match ends the page.
						if (!streetText.Matches(aSearch))
						{
							break;
						}

						string suffix = streetText.DisplayName;
						// A qualifying area of 0 or more adds that local area's name in brackets,
						// which tells apart same-named streets listed under different areas.
						if (qualifyingArea >= 0)
						{
							TextRecord localAreaText = iDataFile.GetLocalAreaText(qualifyingArea);
							string areaName = localAreaText.DisplayName;

							int firstBracket = areaName.IndexOf('[');
							// Drops an existing bracketed part together with the character before
							// it: "Newtown [North]" has '[' at index 8 and becomes "Newtown". A
							// '[' at index 0 is left alone.
							if (firstBracket > 0)
							{
								areaName = areaName.Substring(0, firstBracket - 1);
							}

							suffix += " [" + areaName + "]";
						}

						// The result's Area is the qualifying area, or -1 for an unqualified
						// street.
						results.Add(new Street(streetId, suffix, qualifyingArea));
					}
				}

				++stNumber;
			}

			return results;
		}
        //-----------------------------------------------------------------------------
        private List<SearchResult> ReallyGetLocalAreas(string aSearch, int aOffset, int aLimit)
        {
            List<SearchResult> results = new List<SearchResult>();

            LocalAreas localAreas = iDataFile.GetLocalAreas();

            int localAreaNumber = localAreas.GetAreaMatchingText(aSearch);
            if (localAreaNumber < 0)
            {
                return results;
            }

            localAreaNumber += aOffset;

            while ((results.Count < aLimit) &&
                     (localAreaNumber < iDataFile.NumberOfLocalAreas))
            {
				TextRecord localArea = localAreas.GetAreaText(localAreaNumber);

                if (!localArea.Matches(aSearch))
                {
                    break;
                }

                // The position in the local-area table is used as the result's id.
                results.Add(new Area(localAreaNumber, localArea.DisplayName));

                ++localAreaNumber;
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        private List<SearchResult> ReallyGetGreaterAreas(string aSearch, int aOffset, int aLimit)
        {
            List<SearchResult> results = new List<SearchResult>();

            GreaterAreas greaterAreas = iDataFile.GetGreaterAreas();

            int greaterAreaNumber = greaterAreas.GetAreaMatchingText(aSearch);
            if (greaterAreaNumber < 0)
            {
                return results;
            }

            greaterAreaNumber += aOffset;

            while ((results.Count < aLimit) &&
                     (greaterAreaNumber < iDataFile.NumberOfGreaterAreas))
            {
                TextRecord greaterArea = greaterAreas.GetAreaText(greaterAreaNumber);

                if (!greaterArea.Matches(aSearch))
                {
                    break;
                }

                // Areas with no streets are skipped but still advance the position, so a page may
                // hold fewer than aLimit rows before the list ends.
                AreaStreetList streetsInArea = iDataFile.GetGreaterAreaStreetList(greaterAreaNumber);
                if (streetsInArea.NumberOfStreetsInArea > 0)
                {
                    results.Add(new Area(greaterAreaNumber, greaterArea.DisplayName));
                }

                ++greaterAreaNumber;
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        private List<SearchResult> ReallyGetLocalAreasOfGreaterArea(int aGreaterAreaId, string aSearch, 
                                                                    int aOffset, int aLimit)
        {
            List<SearchResult> results = new List<SearchResult>();

            LocalAreaList localAreaList = iDataFile.GetLocalAreaList(aGreaterAreaId);

			// With an empty search, a row with id -1 and the "anywhere" text heads the list.
			// Offset 0 includes it; later offsets are reduced by one because that row took a slot
			// on the first page.
			if (aSearch.Length == 0)
			{
				if (aOffset == 0)
				{
					results.Add(new Area(-1, iAnywhereText));
					// With one area or none, only the "anywhere" row is returned.
					if (localAreaList.NumberOfAreas <= 1)
					{
						return results;
					}
				}
				else
				{
					--aOffset;
				}
			}

            int localAreaNumber = localAreaList.GetAreaNumberMatchingText(aSearch);
            if (localAreaNumber < 0)
            {
                return results;
            }

            localAreaNumber += aOffset;

            while ((results.Count < aLimit) &&
                     (localAreaNumber < localAreaList.NumberOfAreas))
            {
                TextRecord localAreaText = localAreaList.GetAreaText(localAreaNumber);

                if (!localAreaText.Matches(aSearch))
                {
                    break;
                }

                int localAreaId = localAreaList.GetAreaId(localAreaNumber);

                // A negative area id ends the list.
                if (localAreaId < 0)
                {
                    break;
                }

                results.Add(new Area(localAreaId, localAreaText.DisplayName));

                ++localAreaNumber;
            }

            return results;
        }
        //-----------------------------------------------------------------------------
        private AddressList ReallyGetAddresses(int aStreetNameId, CompositeArea aArea, int aPostcodeId)
        {
            AddressList addresses = new AddressList();
			AddressList nohouseNumberAddresses = new AddressList();

			int sequenceNumber = 0;
			int nohouseNumberSequenceNumber = 0;

            AreaStreetList streetsInArea;

            // Qualified is tried before Local. Because setting Local also sets Qualified, it holds
            // the local id unless Qualified was set separately afterwards.
            if (aArea.QualifiedDefined)
            {
                streetsInArea = iDataFile.GetLocalAreaStreetList(aArea.Qualified);
            }
            else if (aArea.LocalDefined)
            {
                streetsInArea = iDataFile.GetLocalAreaStreetList(aArea.Local);
            }
            else
            {
                streetsInArea = iDataFile.GetGreaterAreaStreetList(aArea.Greater);
            }

            if (streetsInArea == null)
            {
                return addresses;
            }

            // Finds the first entry for this street name. The loop below takes the entries after
            // it for as long as they carry the same name.
            int stNumber = streetsInArea.GetStreetNumberMatchingNameId(aStreetNameId);
            if (stNumber < 0)
            {
                return addresses;
            }

            int streetOffset = streetsInArea.GetStreetId(stNumber);
            StreetRecord street = iDataFile.GetStreet(streetOffset);

            // Stops at a different name, a null record, or the end of the list.
            while ((street != null) &&
                     (street.StreetNameId == aStreetNameId))
            {
                // Unqualified entries are always accepted. Qualified entries are accepted only
                // when their area equals aArea.Qualified.
                if ((street.QualifyingArea < 0) ||
                    (street.QualifyingArea == aArea.Qualified))
                {
                    // Unqualified street or matching qualified street 
                    if ((aPostcodeId < 0) ||
                        (aPostcodeId == street.PostcodeOffset))
                    {
                        // No postcode filtering or matching postcode
                        // Fetch this address
                        string postcode = iDataFile.GetPostcodeNameToDisplay(street.PostcodeOffset);

                        // A postcode id below zero turns off postcode filtering.
                        AddressRecord addressRecord = iDataFile.GetAddress(street.AddressOffset);

                        // Each entry with house numbers becomes one row with its range. Numberless
                        // entries keep only the first per postcode, in a separate list.
                        if (addressRecord.HasHouseNumbers)
                        {
							addresses.AddAddress(sequenceNumber++, string.Empty, string.Empty, postcode,
                            					 addressRecord.HouseRange, streetOffset, -1, false);
                        }
                        else if (!nohouseNumberAddresses.ContainsPostcode(postcode))
						{
							nohouseNumberAddresses.AddAddress(nohouseNumberSequenceNumber++, string.Empty, string.Empty,
															  postcode, string.Empty, streetOffset, -1, true);
						}
                    }
                }
                
                ++stNumber;
                if (stNumber >= streetsInArea.NumberOfStreetsInArea)
                {
                    break;
                }

                streetOffset = streetsInArea.GetStreetId(stNumber);
                street = iDataFile.GetStreet(streetOffset);
            }

			// Numberless rows are appended after all numbered ones and renumbered to continue the
			// main sequence.
			for (int index = 0; index < nohouseNumberAddresses.Count; ++index)
			{
				Address address = nohouseNumberAddresses.GetAddress(index);
				addresses.AddAddress(sequenceNumber++, address.Street, address.Area, 
									 address.Postcode, address.HouseNumber, address.RoadID, 
									 address.SequenceNumber, true);
			}

            return addresses;
        }

    } // Class FileQuery
} // Namespace AddressQuery
