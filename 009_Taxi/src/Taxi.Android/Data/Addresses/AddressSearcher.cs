/*
 * Abstract address search front end, whose subclass answers each user step (search text, paging,
 * confirm, back, reset) with the next list of candidate rows. The last constructed instance is
 * published through the static Instance, and a subclass reports the chosen coordinates to
 * AddressSelected subscribers through OnAddressSelected.
 */
using System.Collections.Generic;

namespace Zaltelio.Taxi.Data.Addresses
{
    public abstract class AddressSearcher
    {
        #region Public enumerations
        public enum State
        {
            Street,
            LocalArea,
            GreaterArea,
            Postcode,
            PostcodeOnly,
            HouseRange
        }
        public enum SelectionOrder
        {
            StreetAreaHouse,
            LocalAreaStreetHouse,
            CompositeAreaStreetHouse,
            PostcodeOnly,
            /// <summary>
            /// These four names are aliases that share the values of the first four members, so
            /// each pair compares equal.
            /// </summary>
            StreetThenArea = StreetAreaHouse,
            AreaThenStreet = LocalAreaStreetHouse,
            AreaOrPostcodeThenStreet = CompositeAreaStreetHouse,
            PostcodeThenStreet = PostcodeOnly
        }
        public enum AddressSelectionAction
        {
            Navigate,
            SelectDestination
        }
        #endregion

        #region Public events and delegates
        public delegate void AddressSelectedDelegate(double aLatitude, double aLongitude);
        public event AddressSelectedDelegate AddressSelected;
        #endregion

        #region Constructors
        protected AddressSearcher()
        {
            // Each construction overwrites the static reference, so Instance is the most recently
            // created searcher, or null before any exists.
            iInstance = this;
        }
        #endregion

        #region Properties
        public static AddressSearcher Instance
        {
            get
            {
                return iInstance;
            }
        }

        abstract public bool AddressLookupEnabled { get; }
        abstract public bool AddressLookupByAreaEnabled { get; }
        abstract public bool HouseRangeAutoSelection { get; }
        abstract public bool PostcodeLookupEnabled { get; }
        abstract public SelectionOrder Order { get; set; }
        abstract public State CurrentState { get; }
        abstract public int PageSize { get; set; }
        abstract public string PreviouslyEnteredText { get; }
        #endregion

        #region Methods to search for addresses

        /// <summary>
        /// Each returns rows of the type AddressLookupDataSource.UpdateList accepts, and there a
        /// null or empty result leaves the shown list unchanged.
        /// </summary>
        abstract public IEnumerable<AddressLookupDataRow> Back();
        abstract public IEnumerable<AddressLookupDataRow> Confirm(int aId, string aSearch, int aListPosition);
        abstract public IEnumerable<AddressLookupDataRow> PageDown(string aSearch);
        abstract public IEnumerable<AddressLookupDataRow> PageUp(string aSearch);
        abstract public IEnumerable<AddressLookupDataRow> Reset();
        abstract public IEnumerable<AddressLookupDataRow> Search(string aSearch);
        #endregion

        #region Protected methods
        protected void OnAddressSelected(double aLatitude, double aLongitude)
        {
            // The event is raised only when someone has subscribed; with no subscribers the
            // selection is dropped.
            if (AddressSelected != null)
            {
                AddressSelected(aLatitude, aLongitude);
            }
        }
        #endregion

        #region Static data
        private static AddressSearcher iInstance;
        #endregion
    }
}
