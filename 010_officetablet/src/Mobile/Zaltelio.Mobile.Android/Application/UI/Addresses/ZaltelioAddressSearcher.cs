using System;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Data;
using System.Collections.Generic;
using Zaltelio.Locales;
using AddressLookup;
using AddressQuery;
using Zaltelio.VirtualFileSystem;
using Zaltelio.UI.Controls;
using Zaltelio.Parameters;
using Zaltelio.OperatingSystems;


namespace Zaltelio.UI.Addresses
{
	class ZaltelioAddressSearcher : AddressSearcher
	{
		Interface iAddressLookup;

		public ZaltelioAddressSearcher(MapControl aMap)
		{
			try
			{
				string database = aMap.GetMapDirectory(FileSystem.Current.MapsDirectory, Parameters.Configuration.Current.Map.MapWorkingDirectory);

				iAddressLookup = new Interface();
                AddressLookup.OpSystem OpSys = null;
				iAddressLookup.Create(database, OpSys);
				iAddressLookup.DestinationSelected += OnAddressSelected;

				iAddressLookup.AnywhereText = Locale.Current.Translations["AddressScreen.Anywhere"];
			}
			catch (Exception ex)
			{
				String msg = ex.Message;
				ex.DisposeIfNeeded();
			}
		}

		public override bool AddressLookupEnabled
		{
			get { return iAddressLookup.AddressLookupEnabled; }
		}

		public override bool AddressLookupByAreaEnabled
		{
			get { return iAddressLookup.CompositeAreasEnabled; }
		}

		public override bool HouseRangeAutoSelection
		{
			get { return iAddressLookup.HouseRangeAutoSelection; }
		}

		public override bool PostcodeLookupEnabled
		{
			get { return iAddressLookup.PostcodeLookupEnabled; }
		}

		public override SelectionOrder Order
		{
			get
			{
				switch (iAddressLookup.SelectionOrder)
				{
					case SelectionOrderType.StreetAreaHouse: return SelectionOrder.StreetAreaHouse;
					case SelectionOrderType.LocalAreaStreetHouse: return SelectionOrder.LocalAreaStreetHouse;
					case SelectionOrderType.CompositeAreaStreetHouse: return SelectionOrder.CompositeAreaStreetHouse;
					default: return SelectionOrder.PostcodeOnly;
				}
			}
			set
			{
				SelectionOrderType searchOrder = this.ConvertOrder(value); ;
				if (iAddressLookup.SelectionOrder != searchOrder)
				{
					iAddressLookup.SelectionOrder = searchOrder;
				}
			}
		}

		public override State CurrentState
		{
			get
			{
				switch (iAddressLookup.CurrentState)
				{
					case AddressLookup.AddressNameType.Street: return State.Street;
					case AddressLookup.AddressNameType.LocalArea: return State.LocalArea;
					case AddressLookup.AddressNameType.GreaterArea: return State.GreaterArea;
					case AddressLookup.AddressNameType.Postcode: return State.Postcode;
					default: return State.PostcodeOnly;
				}
			}

		}

		public override int PageSize
		{
			get { return iAddressLookup.PageSize; }
			set { iAddressLookup.PageSize = value; }
		}

		public override System.String PreviouslyEnteredText
		{
			get { return iAddressLookup.PreviouslyEnteredText; }
		}

		public override IEnumerable<AddressLookupDataRow> Back()
		{
			return this.ConvertResults(iAddressLookup.Back());
		}

		public override IEnumerable<AddressLookupDataRow> Confirm(int aId, string aSearch, int aListPosition)
		{
			return this.ConvertResults(iAddressLookup.Confirm(aId, aSearch, aListPosition));
		}

		public override IEnumerable<AddressLookupDataRow> PageDown(string aSearch)
		{
			return this.ConvertResults(iAddressLookup.PageDown(aSearch));
		}

		public override IEnumerable<AddressLookupDataRow> PageUp(string aSearch)
		{
			return this.ConvertResults(iAddressLookup.PageUp(aSearch));
		}

		public override IEnumerable<AddressLookupDataRow> Reset()
		{
			return this.ConvertResults(iAddressLookup.Reset());
		}

		public override IEnumerable<AddressLookupDataRow> Search(string aSearch)
		{
			return this.ConvertResults(iAddressLookup.Search(aSearch));
		}

		private SelectionOrderType ConvertOrder(SelectionOrder aOrder)
		{
			switch (aOrder)
			{
				case SelectionOrder.StreetAreaHouse: return SelectionOrderType.StreetAreaHouse;
				case SelectionOrder.LocalAreaStreetHouse: return SelectionOrderType.LocalAreaStreetHouse;
				case SelectionOrder.CompositeAreaStreetHouse: return SelectionOrderType.CompositeAreaStreetHouse;
				default:return SelectionOrderType.PostcodeOnly;
			}
		}

		private IEnumerable<AddressLookupDataRow> ConvertResults(IEnumerable<SearchResult> aSearchResults)
		{
			if (aSearchResults != null)
			{
				foreach (SearchResult result in aSearchResults)
				{
					AddressLookupDataRow row = new AddressLookupDataRow(result.ID, result.Name, result.ToString());
					row.Selected = result.Selected;
					yield return row;

				}
			}
		}
	}
}
