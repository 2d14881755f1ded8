/*
 * Drives a step-by-step address picker over an address data file. The caller narrows the choice
 * through a chain of steps (street, local area, greater area, house list, or postcode alone),
 * using Search, PageDown/PageUp, Confirm and Back. Create must run first: it finds the newest data
 * file in a directory and opens a FileQuery on it, and until then Search returns empty lists.
 * Initialise then sets the selection order, the starting step and the page size. Each step keeps
 * its own paging offset, and the confirmed street id and CompositeArea filter the later queries.
 * Confirming a house or a postcode resolves coordinates and raises DestinationSelected.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AddressQuery;


namespace AddressLookup
{
    public class Interface
    {
        /// <summary>
        /// The upper-cased text that was confirmed at each step, so PreviouslyEnteredText and Back
        /// can repeat the search that led to the current step.
        /// </summary>
        private string iEnteredStreet = string.Empty;
        private string iEnteredGreaterArea = string.Empty;
        private string iEnteredLocalArea = string.Empty;
        /// <summary>
        /// Area chosen so far. ConfirmSelection fills its Local, Greater or Qualified value, and
        /// street and address queries filter by it. It is replaced with a fresh instance when a new
        /// area chain starts or a step is undone.
        /// </summary>
        private CompositeArea iSelectedArea = new CompositeArea();

        /// <summary>
        /// Null until Create finds a valid file, and Search returns an empty list while it is null.
        /// </summary>
        private BaseQuery iDatabaseQuery;
        private SelectionOrderType iSelectionOrder;
        private AddressNameType iAddressNameType;
        /// <summary>
        /// Confirmed street id. Reset and Back use 0 for "none selected".
        /// </summary>
        private int iSelectedStreetId;
        
        /// <summary>
        /// One offset per step, holding the index of the first row on the current page.
        /// GetResultsOffset and SetResultsOffset pick the offset for iAddressNameType. The offsets
        /// are passed by ref, so any value the callee writes back becomes the start of the next
        /// page.
        /// </summary>
        private int iStreetResultsOffset;
        private int iLocalAreaResultsOffset;
        private int iGreaterAreaResultsOffset;
        private int iHouseResultsOffset;
        private int iPostcodeResultsOffset;
        private int iPageSize;
        /// <summary>
        /// House list for the confirmed street. BuildAddresses replaces it and Reset clears it.
        /// </summary>
        AddressList iAddresses = new AddressList();
        /// <summary>
        /// Last street page that had rows. ConfirmStreet indexes it by list position to read the
        /// street's linked area, so it must match the list the user picked from.
        /// </summary>
        List<SearchResult> iStreets = new List<SearchResult>();

        /// <summary>
        /// Raised with coordinates when a house (Postcode step) or a postcode (PostcodeOnly step)
        /// is confirmed.
        /// </summary>
        public delegate void DestinationSelectedDelegate(double aLatitude, double aLongitude);
		public event DestinationSelectedDelegate DestinationSelected;

        public AddressNameType CurrentState
        {
            get { return iAddressNameType; }
        }

        public SelectionOrderType SelectionOrder
        {
            set { iSelectionOrder = value; }
            get { return iSelectionOrder; }
        }

        public AddressList Addresses
        {
            get { return iAddresses; }
        }

        /// <summary>
        /// Empty for the Postcode and PostcodeOnly steps, which store no entered text.
        /// </summary>
        public string PreviouslyEnteredText
        {
            get
            {
                switch(iAddressNameType)
                {
                    case AddressNameType.Street:
                        return iEnteredStreet;
                    case AddressNameType.LocalArea:
                        return iEnteredLocalArea;
                    case AddressNameType.GreaterArea:
                        return iEnteredGreaterArea;
                }

                return string.Empty;
            }
        }

        public int PageSize
        {
            get { return iPageSize; }
            set { iPageSize = value; }
        }

        /// <summary>
        /// When true, the house list is filtered by the typed text. Create sets it to false and
        /// turns on range auto-selection, so after a compatible Create the typed number moves the
        /// page instead of filtering it.
        /// </summary>
        private bool iEnableFilterHouseNumbers = false;
        private bool iHouseRangeAutoSelection = false;
        private bool iAddressLookupEnabled = false;
        private bool iPostcodeLookupEnabled = false;
        private bool iCompositeAreasEnabled = false;

        public bool HouseRangeAutoSelection
        {
            get { return iHouseRangeAutoSelection; }
        }

        public bool AddressLookupEnabled
        {
            get { return iAddressLookupEnabled; }
        }

        public bool PostcodeLookupEnabled
        {
            get { return iPostcodeLookupEnabled; }
        }

        public bool CompositeAreasEnabled
        {
            get { return iCompositeAreasEnabled; }
        }

        /// <summary>
        /// Has no effect before Create has opened a query.
        /// </summary>
        public string AnywhereText { set { if (iDatabaseQuery != null) iDatabaseQuery.AnywhereText = value; } }
        
        /// <summary>
        /// Clears all flags first, so a call that finds no file leaves lookup disabled. Created is
        /// true only when a file is found and is compatible. AllowPostcodeSearch is read from the
        /// opened query whenever a file is found, even an incompatible one. For example, an old
        /// .bin file still opens a FileQuery but gives Created false.
        /// </summary>
        public CreationResults Create(string aAddressDatabase, OpSystem aOperatingSystem)
        {
            iAddressLookupEnabled = false;
            iPostcodeLookupEnabled = false;
            iCompositeAreasEnabled = false;
            OpSystem.Current = aOperatingSystem;

            FileVersion fv = new FileVersion();
            string filepath = "";

            // When no file is found, fv stays a default, invalid version and filepath stays empty,
            // and both are still reported in the results.
            if (GetFileVersion(aAddressDatabase, out fv, out filepath))
            {
                int dbVersion = fv.DatabaseVersion;

                iDatabaseQuery = new FileQuery(filepath);

                iAddressLookupEnabled = fv.IsCompatible();
                if (iAddressLookupEnabled)
                {
                    iEnableFilterHouseNumbers = false;
                    iHouseRangeAutoSelection = true;
                    iCompositeAreasEnabled = true;
                }

                iPostcodeLookupEnabled = iDatabaseQuery.IsAllowPostcodeSearch();
            }

            CreationResults results = new CreationResults();
            results.Version = fv;
            results.Filepath = filepath;
            results.Created = iAddressLookupEnabled;
            results.AllowPostcodeSearch = iPostcodeLookupEnabled;
            results.AllowCompositeAreaSearch = iCompositeAreasEnabled;

            return results;
        }

        /// <summary>
        /// Collects both .bin and .sqlite3 candidates and keeps the greatest by FileVersion's &gt;
        /// operator. That operator ranks any .bin file above any database, so given
        /// AddressData_v2.40.bin and AddressData_v3.1.sqlite3 the .bin file wins. Names that don't
        /// parse stay at the default and never beat it, so the method returns true only when some
        /// name yields a major version above 0.
        /// </summary>
        private bool GetFileVersion(string aAddressDataDirectory, out FileVersion aVersion, out string aFilePath)
        {
            aVersion = new FileVersion();
            aFilePath = "";

            string filespec = string.Format("AddressData*{0}", FileVersion.AddressDataFileExtension);
            string dbfilespec = string.Format("AddressData*{0}", FileVersion.AddressDatabaseExtension);

            DirectoryInfo dir = new DirectoryInfo(aAddressDataDirectory);

            List<FileInfo> datFiles = new List<FileInfo>(dir.GetFiles(filespec));
            List<FileInfo> dbFiles = new List<FileInfo>(dir.GetFiles(dbfilespec));

            datFiles.AddRange(dbFiles);
            
            foreach(FileInfo f in datFiles)
            {
                FileVersion fv = new FileVersion(f.Name);
                if (fv > aVersion)
                {
                    aVersion = fv;
                    aFilePath = f.FullName;
                }
            }

            return aVersion.IsValid && aFilePath.Length > 0;
        }
        
        /// <summary>
        /// Call after Create and before searching. It doesn't clear earlier selections or offsets;
        /// Reset does that.
        /// </summary>
        public void Initialise(SelectionOrderType aSelectionOrder, int aPageSize)
        {
            iSelectionOrder = aSelectionOrder;
            InitAddressNameType();

            iPageSize = aPageSize;
        }

        public List<SearchResult> Search(string aSearch)
        {
            return Search(aSearch, true);
        }

        /// <summary>
        /// aId is the chosen row's id and aListPosition is its index in the shown page. Returns the
        /// next step's first page, or null when the chain ends (a destination is raised) or the
        /// state has no forward step.
        /// </summary>
        public List<SearchResult> Confirm(int aId, string aSearch, int aListPosition)
        {
            aSearch = aSearch.ToUpper();

            switch (iAddressNameType)
            {
                case AddressNameType.Street:
                    return ConfirmStreet(aId, aSearch, aListPosition);
                case AddressNameType.LocalArea:
                    // Area text is recorded here, while street text is recorded inside
                    // ConfirmStreet.
                    iEnteredLocalArea = aSearch;
                    return ConfirmArea(aId, aSearch);
                case AddressNameType.GreaterArea:
                    iEnteredGreaterArea = aSearch;
                    return ConfirmArea(aId, aSearch);
                case AddressNameType.Postcode:
                    return ConfirmPostcode(aId, aSearch);
                case AddressNameType.PostcodeOnly:
                    return ConfirmPostcodeOnly(aId);
            }

            return null;
        }

        /// <summary>
        /// Moves the current step's offset forward by one page without any upper limit here. For
        /// the house list, BuildAddressesSearchResults pulls it back to the last full page. For
        /// example, offset 20 with page size 10 asks for offset 30.
        /// </summary>
        public List<SearchResult> PageDown(string aSearch)
        {
            aSearch = aSearch.ToUpper();

            int currentOffset = GetResultsOffset();
            SetResultsOffset(currentOffset + iPageSize);
            return Search(aSearch, false);
        }

        /// <summary>
        /// Returns null when already on the first page. Otherwise it steps back one page, stopping
        /// at 0: offset 5 with page size 10 becomes 0.
        /// </summary>
        public List<SearchResult> PageUp(string aSearch)
        {
            aSearch = aSearch.ToUpper();

            int currentOffset = GetResultsOffset();
            if (currentOffset > 0)
            {
                currentOffset -= iPageSize;
                if(currentOffset < 0)
                {
                    currentOffset = 0;
                }

                SetResultsOffset(currentOffset);

                return Search(aSearch, false);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Steps back one state, clears what was chosen in the step being left, and re-runs the
        /// earlier step's stored search with its offset kept. It returns null where no earlier step
        /// exists, such as GreaterArea, PostcodeOnly, or Street in street-first order.
        /// </summary>
        public List<SearchResult> Back()
        {
            switch (iAddressNameType)
            {
                case AddressNameType.Street:
                    if (iSelectionOrder == SelectionOrderType.LocalAreaStreetHouse || iSelectionOrder == SelectionOrderType.CompositeAreaStreetHouse)
                    {
                        iSelectedStreetId = 0;
                        iEnteredStreet = string.Empty;
                        iAddressNameType = AddressNameType.LocalArea;
                        // This runs before iSelectedArea is reset, so in composite order the
                        // local-area list is still limited to the chosen greater area.
                        List<SearchResult> l = Search(iEnteredLocalArea, false);

                        // A single row with a negative id is the same case that made
                        // ConfirmSelection skip the local step on the way forward, so Back skips
                        // it too and returns to the greater-area list.
                        if (l.Count == 1 && l[0].ID < 0)
                        {
                            // Only composite area is to be selected.
                            iSelectedArea = new CompositeArea();
                            iAddressNameType = AddressNameType.GreaterArea;
                            return Search(iEnteredGreaterArea, false);
                        }

                        return l;
                    }
                    break;
                case AddressNameType.LocalArea:
                    switch (iSelectionOrder)
                    {
                        case SelectionOrderType.StreetAreaHouse:
                            iSelectedArea = new CompositeArea();
                            iEnteredLocalArea = string.Empty;
                            iAddressNameType = AddressNameType.Street;
                            return Search(iEnteredStreet, false);
                        case SelectionOrderType.CompositeAreaStreetHouse:
                            iSelectedArea = new CompositeArea();
                            iEnteredLocalArea = string.Empty;
                            iAddressNameType = AddressNameType.GreaterArea;
                            return Search(iEnteredGreaterArea, false);
                    }
                    break;
                // From the house list, Back returns to the step that came before it: local area in
                // street-first order, street in the area-first orders.
                case AddressNameType.Postcode:
                    switch (iSelectionOrder)
                    {
                        case SelectionOrderType.StreetAreaHouse:
                            iAddressNameType = AddressNameType.LocalArea;
                            return Search(iEnteredLocalArea, false);
                        case SelectionOrderType.LocalAreaStreetHouse:
                        case SelectionOrderType.CompositeAreaStreetHouse:
                            iAddressNameType = AddressNameType.Street;
                            return Search(iEnteredStreet, false);
                    }
                    break;
            }

            return null;
        }

        /// <summary>
        /// Clears selections, most offsets and the entered text, and returns to the first step of
        /// the order. The closing Search with reset on also zeroes the starting step's offset,
        /// including the greater-area offset in composite order.
        /// </summary>
        public List<SearchResult> Reset()
        {
            iAddresses.Clear();
            iSelectedStreetId = 0;
            iSelectedArea = new CompositeArea();
            iStreetResultsOffset = 0;
            iLocalAreaResultsOffset = 0;
            iHouseResultsOffset = 0;
            iPostcodeResultsOffset = 0;
            iEnteredStreet = string.Empty;
            iEnteredLocalArea = string.Empty;
            InitAddressNameType();

            return Search(string.Empty);
        }

        /// <summary>
        /// For the Postcode step the offset is the house-list offset.
        /// </summary>
        public void ResetOffset()
        {
            switch (iAddressNameType)
            {
                case AddressNameType.Street:
                    iStreetResultsOffset = 0;
                    break;

                case AddressNameType.LocalArea:
                    iLocalAreaResultsOffset = 0;
                    break;

                case AddressNameType.GreaterArea:
                    iGreaterAreaResultsOffset = 0;
                    break;

                case AddressNameType.Postcode:
                    iHouseResultsOffset = 0;
                    break;

                case AddressNameType.PostcodeOnly:
                    iPostcodeResultsOffset = 0;
                    break;
            }
        }

        /// <summary>
        /// Leaves the state unchanged for any order not listed.
        /// </summary>
        private void InitAddressNameType()
        {
            switch (iSelectionOrder)
            {
                case SelectionOrderType.StreetAreaHouse:
                    iAddressNameType = AddressNameType.Street;
                    break;
                case SelectionOrderType.LocalAreaStreetHouse:
                    iAddressNameType = AddressNameType.LocalArea;
                    break;
                case SelectionOrderType.CompositeAreaStreetHouse:
                    iAddressNameType = AddressNameType.GreaterArea;
                    break;
                case SelectionOrderType.PostcodeOnly:
                    iAddressNameType = AddressNameType.PostcodeOnly;
                    break;
            }
        }

        /// <summary>
        /// aResetResultOffset is true for new text (public Search, ConfirmSelection) and false for
        /// paging and Back, which reuse the stored offset. Returns null for a state it doesn't
        /// handle.
        /// </summary>
        private List<SearchResult> Search(string aSearch, bool aResetResultOffset)
        {
            if(iDatabaseQuery == null)
            {
                return new List<SearchResult>();
            }

            aSearch = aSearch.ToUpper();

            switch (iAddressNameType)
            {
                case AddressNameType.Street:
                    if(aResetResultOffset)
                    {
                        iStreetResultsOffset = 0;
                    }

                    // Only a non-empty page replaces iStreets, so a search with no matches keeps
                    // the list that ConfirmStreet may still index.
                    List<SearchResult> rval = SearchStreets(aSearch, ref iStreetResultsOffset);
                    if (rval.Count > 0)
                    {
                        iStreets = rval;
                    }

                    return rval;
                case AddressNameType.LocalArea:
                    if (aResetResultOffset)
                    {
                        iLocalAreaResultsOffset = 0;
                    }

                    return SearchAreas(aSearch, ref iLocalAreaResultsOffset);
                case AddressNameType.GreaterArea:
                    if (aResetResultOffset)
                    {
                        // A new greater-area search also zeroes the local offset, because the
                        // local list depends on which greater area is chosen.
                        iGreaterAreaResultsOffset = 0;
                        iLocalAreaResultsOffset = 0;
                    }

                    return SearchAreas(aSearch, ref iGreaterAreaResultsOffset);
                case AddressNameType.Postcode:
                    if (aResetResultOffset)
                    {
                        iHouseResultsOffset = 0;
                    }

                    return BuildAddressesSearchResults(aSearch, ref iHouseResultsOffset);
                case AddressNameType.PostcodeOnly:
                    if (aResetResultOffset)
                    {
                        iPostcodeResultsOffset = 0;
                    }

                    return SearchPostcodes(aSearch, ref iPostcodeResultsOffset);
            }

            return null;
        }

        /// <summary>
        /// The order decides the filter: no filter in street-first order, the local area in
        /// local-first order, and the whole composite area in composite order.
        /// </summary>
        private List<SearchResult> SearchStreets(string aSearch, ref int aResultsOffset)
        {
            aSearch = aSearch.ToUpper();

            switch (iSelectionOrder)
            {
                case SelectionOrderType.StreetAreaHouse:
                    return iDatabaseQuery.GetStreets(aSearch, ref aResultsOffset, iPageSize);
                case SelectionOrderType.LocalAreaStreetHouse:
                    return iDatabaseQuery.GetStreets(iSelectedArea.Local, aSearch, ref aResultsOffset, iPageSize);
                case SelectionOrderType.CompositeAreaStreetHouse:
                    return iDatabaseQuery.GetStreets(iSelectedArea, aSearch, ref aResultsOffset, iPageSize);
            }

            return null;
        }

        /// <summary>
        /// In street-first order, areas are limited to the confirmed street. In composite order,
        /// the current state chooses between the greater-area list and the locals inside the chosen
        /// greater area.
        /// </summary>
        private List<SearchResult> SearchAreas(string aSearch, ref int aResultsOffset)
        {
            aSearch = aSearch.ToUpper();

            switch (iSelectionOrder)
            {
                case SelectionOrderType.StreetAreaHouse:
                    return iDatabaseQuery.GetLocalAreas(iSelectedStreetId, aSearch, ref aResultsOffset, iPageSize);
                case SelectionOrderType.LocalAreaStreetHouse:
                    return iDatabaseQuery.GetLocalAreas(aSearch, ref aResultsOffset, iPageSize);
                case SelectionOrderType.CompositeAreaStreetHouse:
                    if (iAddressNameType == AddressNameType.GreaterArea)
                    {
                        return iDatabaseQuery.GetGreaterAreas(aSearch, ref aResultsOffset, iPageSize);
                    }
                    else
                    {
                        return iDatabaseQuery.GetLocalAreasOfGreaterArea(iSelectedArea.Greater, aSearch, ref aResultsOffset, iPageSize);
                    }
            }

            return null;
        }

        private List<SearchResult> SearchPostcodes(string aSearch, ref int aResultsOffset)
        {
            aSearch = aSearch.ToUpper();

            return iDatabaseQuery.GetPostcodes(aSearch, ref aResultsOffset, iPageSize);
        }

        /// <summary>
        /// Pages the in-memory house list rather than querying. With auto-selection on, the typed
        /// number first moves the offset to the nearest range. The offset is then clamped so a full
        /// page shows when possible. Example with 25 houses and page size 10: lower is 15, offset
        /// 20 becomes 15, and rows 15 to 24 are returned. With 3 houses, the offset becomes 0 and
        /// rows 0 to 2 are returned.
        /// </summary>
        private List<SearchResult> BuildAddressesSearchResults(string aSearch, ref int aResultsOffset)
        {
            AddressList addresses = iAddresses;
            if (iEnableFilterHouseNumbers)
            {
                addresses = iAddresses.Filter(aSearch);
            }
            else if (iHouseRangeAutoSelection)
            {
                AutoSelectHouseNumberRange(aSearch, ref aResultsOffset);
            }

            // Build addresses to display
            List<SearchResult> rval = new List<SearchResult>();

            int addressesCount = addresses.Count;

            int lower = addressesCount - iPageSize;
            if (lower < 0)
            {
                lower = 0;
            }

            if (aResultsOffset > lower)
            {
                aResultsOffset = lower;
            }

            int upper = aResultsOffset + iPageSize;
            if (upper > addressesCount)
            {
                upper = addressesCount;
            }

            for (int index = aResultsOffset; index < upper; index++)
            {
                rval.Add(addresses[index]);
            }

            return rval;
        }

        /// <summary>
        /// In street-first order, the next step is the area list for this street. The area-first
        /// orders go straight to the house list and pass the street's linked area. An aListPosition
        /// outside iStreets leaves areaId at -1, so no qualifier is stored.
        /// </summary>
        private List<SearchResult> ConfirmStreet(int aId, string aSearch, int aListPosition)
        {
            iEnteredStreet = aSearch;

            switch (iSelectionOrder)
            {
                case SelectionOrderType.StreetAreaHouse:
                    return ConfirmSelection(AddressNameType.Street, AddressNameType.LocalArea, aId, false);
                case SelectionOrderType.LocalAreaStreetHouse:
                case SelectionOrderType.CompositeAreaStreetHouse:
                    int areaId = -1;

                    // See if this street has a linked area
                    if (aListPosition >= 0 && aListPosition < iStreets.Count)
                    {
                        Street s = iStreets[aListPosition] as Street;
                        areaId = s.Area;
                    }

                    return ConfirmSelection(AddressNameType.Street, AddressNameType.Postcode, aId, areaId, true);
            }

            return null;
        }

        /// <summary>
        /// In composite order the first confirm stores a greater area and moves to its local areas.
        /// Once a greater area is held (GreaterDefined), the id is taken as the local area and the
        /// next step is street.
        /// </summary>
        private List<SearchResult> ConfirmArea(int aId, string aSearch)
        {
            switch (iSelectionOrder)
            {
                case SelectionOrderType.StreetAreaHouse:
                    return ConfirmSelection(AddressNameType.LocalArea, AddressNameType.Postcode, aId, true); 
                case SelectionOrderType.LocalAreaStreetHouse:
                    return ConfirmSelection(AddressNameType.LocalArea, AddressNameType.Street, aId, false);
                case SelectionOrderType.CompositeAreaStreetHouse:
                    if (iSelectedArea.GreaterDefined)
                    {
                        return ConfirmSelection(AddressNameType.LocalArea, AddressNameType.Street, aId, false);
                    }
                    else
                    {
                        return ConfirmSelection(AddressNameType.GreaterArea, AddressNameType.LocalArea, aId, false); 
                    }
            }

            return null;
        }

        /// <summary>
        /// Looks the id up in the current house list, and an unknown id does nothing.
        /// AnywhereOnRoad entries are located by road only. Other entries also pass the upper-cased
        /// search text to the query. The step stays at Postcode because null is returned.
        /// </summary>
        private List<SearchResult> ConfirmPostcode(int aId, string aSearch)
        {
            Address addr = iAddresses.GetAddress(aId);
            if (addr != null)
            {
                double latitude = 0.0;
                double longitude = 0.0;

                if (addr.AnywhereOnRoad)
                    iDatabaseQuery.GetLatitudeLongitude(addr.RoadID, out latitude, out longitude);
                else
                    iDatabaseQuery.GetLatitudeLongitude(addr.RoadID, out latitude, out longitude, aSearch);

                if (DestinationSelected != null)
                {
                    DestinationSelected(latitude, longitude);
                }
            }

            return null;
        }

        /// <summary>
        /// The event is raised only when the query reports that the postcode's coordinates were
        /// found.
        /// </summary>
        private List<SearchResult> ConfirmPostcodeOnly(int aId)
        {
            double latitude = 0.0;
            double longitude = 0.0;

            if (iDatabaseQuery.GetPostcodeLatitudeLongitude(aId, out latitude, out longitude))
            {
                if (DestinationSelected != null)
                {
                    DestinationSelected(latitude, longitude);
                }
            }

            return null;
        }

        private List<SearchResult> ConfirmSelection(AddressNameType aCurrent, AddressNameType aNext, int aSelectedId, bool aBuildAddresses)
        {
            return ConfirmSelection(aCurrent, aNext, aSelectedId, -1, aBuildAddresses);
        }

        /// <summary>
        /// Stores the chosen id according to aCurrent, moves to aNext, then either loads the houses
        /// or runs an empty search on the next step. If that search has no rows, the state reverts
        /// to aCurrent but the stored selection stays, and the empty list is returned.
        /// </summary>
        private List<SearchResult> ConfirmSelection(AddressNameType aCurrent, AddressNameType aNext, int aSelectedId, int aQualifyingId, bool aBuildAddresses)
        {
            switch (aCurrent)
            {
                case AddressNameType.Street:
                    iSelectedStreetId = aSelectedId;
                    // -1 means no linked area, which is the value the four-argument overload
                    // passes.
                    if (aQualifyingId >= 0)
                    {
                        iSelectedArea.Qualified = aQualifyingId;
                    }
                    break;
                case AddressNameType.LocalArea:
                    // In composite order the existing instance is kept, so the greater id chosen
                    // earlier survives alongside the new local id.
                    if (iSelectionOrder != SelectionOrderType.CompositeAreaStreetHouse)
                    {
                        iSelectedArea = new CompositeArea();
                    }
                    iSelectedArea.Local = aSelectedId;
                    break;
                case AddressNameType.GreaterArea:
                    // A new greater area discards any local or qualified values from a previous
                    // chain.
                    iSelectedArea = new CompositeArea();
                    iSelectedArea.Greater = aSelectedId;
                    break;
            }

            iAddressNameType = aNext;

            if (aBuildAddresses)
            {
                // Zeroed so a newly confirmed street starts at the top of its house list.
                iHouseResultsOffset = 0;
                return BuildAddresses();
            }
            else
            {
                List<SearchResult> l = Search(string.Empty);

                // If no rows returned then stay on the current selection.
                if (l == null || l.Count == 0)
                {
                    iAddressNameType = aCurrent;
                }
                else if (iAddressNameType == AddressNameType.LocalArea && l.Count == 1 && l[0].ID < 0)
                {
                    // Only composite area is to be selected.
                    iAddressNameType = AddressNameType.Street;
                    return Search(string.Empty);
                }

                return l;
            }
        }

        /// <summary>
        /// Composite order queries by the whole CompositeArea, and other orders by the local id
        /// only. The first page is built with empty text, so auto-selection deselects every house
        /// but doesn't move the offset.
        /// </summary>
        private List<SearchResult> BuildAddresses()
        {
            if (iSelectionOrder == SelectionOrderType.CompositeAreaStreetHouse)
            {
                iAddresses = iDatabaseQuery.GetAddresses(iSelectedStreetId, iSelectedArea);
            }
            else
            {
                iAddresses = iDatabaseQuery.GetAddresses(iSelectedStreetId, iSelectedArea.Local);
            }

            return BuildAddressesSearchResults(string.Empty, ref iHouseResultsOffset);
        }

        /// <summary>
        /// Returns 0 for a state it doesn't handle.
        /// </summary>
        private int GetResultsOffset()
        {
            switch (iAddressNameType)
            {
                case AddressNameType.Street:
                    return iStreetResultsOffset;
                case AddressNameType.LocalArea:
                    return iLocalAreaResultsOffset;
                case AddressNameType.GreaterArea:
                    return iGreaterAreaResultsOffset;
                case AddressNameType.Postcode:
                    return iHouseResultsOffset;
                case AddressNameType.PostcodeOnly:
                    return iPostcodeResultsOffset;
            }

            return 0;
        }

        private void SetResultsOffset(int aValue)
        {
            switch (iAddressNameType)
            {
                case AddressNameType.Street:
                    iStreetResultsOffset = aValue;
                    break;
                case AddressNameType.LocalArea:
                    iLocalAreaResultsOffset = aValue;
                    break;
                case AddressNameType.GreaterArea:
                    iGreaterAreaResultsOffset = aValue;
                    break;
                case AddressNameType.Postcode:
                    iHouseResultsOffset = aValue;
                    break;
                case AddressNameType.PostcodeOnly:
                    iPostcodeResultsOffset = aValue;
                    break;
            }
        }

        /// <summary>
        /// Looks for the house whose "min-max" number range holds the typed number. Failing that,
        /// it takes the nearest range by distance to either end, with ties keeping the earlier
        /// entry. Entries that don't split into exactly two parts are skipped, and parse errors are
        /// swallowed. Example: typing 14 against "1-9", "11-13", "20-30" gives distances 5, then 1,
        /// then 6, so index 1 is chosen.
        /// </summary>
        private void AutoSelectHouseNumberRange(string aSearch, ref int aResultsOffset)
        {
            int number = Address.ConvertHouseNumberToInteger(aSearch);
            int difference = Int32.MaxValue;
            int index = -1;

            const string hyphen = "-";

            for (int i = 0; i < iAddresses.Count; i++)
            {
                try
                {
                    Address addr = iAddresses[i];
                    string[] range = addr.HouseNumber.Split(hyphen.ToCharArray());

                    if (range.Length == 2)
                    {
                        int min = Int32.Parse(range[0].Trim());
                        int max = Int32.Parse(range[1].Trim());

                        if (number >= min && number <= max)
                        {
                            index = i;
                            break;
                        }
                        else
                        {
                            int dMin = Math.Max(min, number) - Math.Min(min, number);
                            if (dMin < difference)
                            {
                                difference = dMin;
                                index = i;
                            }

                            int dMax = Math.Max(max, number) - Math.Min(max, number);
                            if (dMax < difference)
                            {
                                difference = dMax;
                                index = i;
                            }
                        }
                    }
                }
                catch
                {
                }
            }

            iAddresses.DeselectAll();

            // Empty text deselects everything but leaves the offset alone. A match becomes the
            // page's first row unless the caller's clamp near the end of the list moves the page
            // back.
            if (aSearch.Length > 0 && index >= 0)
            {
                aResultsOffset = index;
                Address addr = iAddresses[index];
                addr.Selected = true;
            }
        }
    }
}
