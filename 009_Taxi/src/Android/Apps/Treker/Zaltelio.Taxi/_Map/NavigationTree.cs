/*
 * Builds a fixed tree of navigation entries. At the top level are area search, street search,
 * postcode, job, emergency and custom. Under job are pickup, destination and passenger. Update
 * then shows or hides each entry based on the lookup settings in TaxiDataSource and on whether the
 * matching location is valid. It also refills the custom entry's children from the current custom
 * destinations.
 */
namespace Zaltelio.Taxi.Map
{
    using Zaltelio.Core.Gps;
    using Zaltelio.Data;
    using Zaltelio.Taxi.Data;
    using Zaltelio.Taxi.Data.CustomDestinations;

    public class NavigationTree : TreeDataCollection
    {
        #region Constants

        /// <summary>
        /// These names are the keys used both as parent names in Add and as targets for ShowItem
        /// and RemoveAllItems.
        /// </summary>
        public const string SearchCompositeAreaItemName = "SearchCompositeArea";
        public const string SearchStreetItemName = "SearchStreet";
        public const string PostcodeItemName = "Postcode";
        public const string JobItemName = "Job";
        public const string PickupItemName = "Pickup";
        public const string DestinationItemName = "Destination";
        public const string PassengerItemName = "Passenger";
        public const string EmergencyItemName = "Emergency";
        public const string CustomItemName = "Custom";

        #endregion

        #region Constructor

        public NavigationTree()
        {           
            TreeDataItem item = null;
			item = new TreeDataItem(SearchCompositeAreaItemName, "NavigateTree.Icon.Search", "NavigateTree.SearchCompositeArea");
            // An empty parent name is used for the top-level entries, while the pickup,
            // destination and passenger entries pass JobItemName as their parent.
            this.Add(item, string.Empty, this);

            item = new TreeDataItem(SearchStreetItemName, "NavigateTree.Icon.Search", "NavigateTree.SearchStreet");
            this.Add(item, string.Empty, this);
            
            item = new TreeDataItem(PostcodeItemName, "NavigateTree.Icon.Postcode", "NavigateTree.Postcode");
            this.Add(item, string.Empty, this);

			item = new TreeDataItem(JobItemName, "NavigateTree.Icon.Job", "NavigateTree.Job");
			this.Add(item, string.Empty, this);

            item = new TreeDataItem(PickupItemName, "NavigateTree.Icon.Pickup", "NavigateTree.Pickup");
            this.Add(item, JobItemName, this);

            item = new TreeDataItem(DestinationItemName, "NavigateTree.Icon.Destination", "NavigateTree.Destination");
            this.Add(item, JobItemName, this);

            item = new TreeDataItem(PassengerItemName, "NavigateTree.Icon.Passenger", "NavigateTree.Passenger");
            this.Add(item, JobItemName, this);

			item = new TreeDataItem(EmergencyItemName, "NavigateTree.Icon.Emergency", "NavigateTree.Emergency");
			this.Add(item, string.Empty, this);

            item = new TreeDataItem(CustomItemName, "NavigateTree.Icon.Custom", "NavigateTree.Custom");
            this.Add(item, string.Empty, this);
        }
        #endregion Constructor

        #region Methods

        /// <summary>
        /// Each entry's visibility is recalculated on every call, so the tree follows the current
        /// settings and job data.
        /// </summary>
        public void Update()
        {
            bool show = TaxiDataSource.Current.AddressLookupByAreaEnabled;
            ShowItem(SearchCompositeAreaItemName, show);
            
            show = TaxiDataSource.Current.AddressLookupEnabled;
            ShowItem(SearchStreetItemName, show);

            show = TaxiDataSource.Current.PostcodeLookupEnabled;
            ShowItem(PostcodeItemName, show);

			MapPoint pickupLocation = TaxiDataSource.Current.GetCurrentJobPickupLocation();
			MapPoint destinationLocation = TaxiDataSource.Current.GetCurrentJobDestinationLocation();
			MapPoint passengerLocation = TaxiDataSource.Current.PassengerLocation;

			show = pickupLocation.Valid;
			ShowItem(PickupItemName, show);

			show = destinationLocation.Valid;
			ShowItem(DestinationItemName, show);

			show = passengerLocation.Valid;
			ShowItem(PassengerItemName, show);

			// The job parent shows if any child is shown. For example, if only the destination is
			// valid, Job and Destination are visible while Pickup and Passenger are hidden.
			show = pickupLocation.Valid || destinationLocation.Valid || passengerLocation.Valid;
			ShowItem(JobItemName, show);

			show = TaxiDataSource.Current.GetEmergencyLocation().Valid;
			ShowItem(EmergencyItemName, show);
            
            // With no custom destinations, the earlier children are not removed; only the parent
            // entry is hidden.
            show = false;
            if (TaxiDataSource.Current.CustomDestinations.Count > 0) {
                AddCustomDestinations();
                show = true;
            }
            ShowItem(CustomItemName, show);
        }

        private void AddCustomDestinations()
        {
            // The old children are removed first, so calling Update again does not add the same
            // destinations twice.
            RemoveAllItems(CustomItemName);
            for (int i = 0; i < TaxiDataSource.Current.CustomDestinations.Count; i++) {
                CustomDestinationDataRow row = TaxiDataSource.Current.CustomDestinations[i];
                // Each child is keyed by the row's Id as a string and labelled with the row's
                // Name.
                TreeDataItem item = new TreeDataItem(row.Id.ToString(), "NavigateTree.Icon.CustomItem", row.Name, false);
                this.Add(item, CustomItemName, this);
            }            
        }
        #endregion Methods
    }
}
