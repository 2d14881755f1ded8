/*
 * Builds the list of map views that can be chosen, using the current taxi job state.
 * UpdateMapViews clears the rows and refills them. The unlocked and lock-to-vehicle rows are
 * always added first. Pickup, destination, passenger and emergency rows follow in that order, each
 * only when TaxiDataSource.Current reports a valid point for it. The remaining members return the
 * base class's indexing and selection results cast to MapViewDataRow.
 */
namespace Zaltelio.Taxi.Data.MapViews
{
	public class MapViewDataSource : Zaltelio.Data.TableDataSource
	{
		public MapViewDataSource ()
		{
		}
		public void UpdateMapViews ()
		{
			// Clearing first lets repeated calls reflect a changed job without duplicating rows.
			Clear ();
			CreateMapViews ();
		}
		private void CreateMapViews ()
		{
			Add (new MapViewDataRow (MapViewDataRow.MapView.Unlocked, "MapViewScreen.UnlockMap"));
			Add (new MapViewDataRow (MapViewDataRow.MapView.LockToVehicle, "MapViewScreen.LockToVehicle"));
			Zaltelio.Core.Gps.MapPoint _pickupLocation = Taxi.Data.TaxiDataSource.Current.GetCurrentJobPickupLocation ();
			// An invalid point leaves this row out, so the rows after it move up one position.
			if (_pickupLocation.Valid) {
				Add (new MapViewDataRow (MapViewDataRow.MapView.Pickup, "MapViewScreen.ViewPickup"));
			}
			Zaltelio.Core.Gps.MapPoint _destinationLocation = Taxi.Data.TaxiDataSource.Current.GetCurrentJobDestinationLocation ();
			if (_destinationLocation.Valid) {
				Add (new MapViewDataRow (MapViewDataRow.MapView.Destination, "MapViewScreen.ViewDestination"));
			}
			Zaltelio.Core.Gps.MapPoint _passengerLocation = Taxi.Data.TaxiDataSource.Current.PassengerLocation;
			if (_passengerLocation.Valid) {
				Add (new MapViewDataRow (MapViewDataRow.MapView.Passenger, "MapViewScreen.ViewPassenger"));
			}
			Zaltelio.Core.Gps.MapPoint _emergencylocation = Taxi.Data.TaxiDataSource.Current.GetEmergencyLocation ();
			if (_emergencylocation.Valid) {
				Add (new MapViewDataRow (MapViewDataRow.MapView.Emergency, "MapViewScreen.ViewEmergency"));
			}
		}
		//// <summary>
		/// Indexer Property (because base class is using GetAt (abstract) this is the a hack)
		/// </summary>
		/// <param name="pos">Position</param>
		public new MapViewDataRow this [int pos] {
			get {
				// The cast assumes every row is a MapViewDataRow, which is what CreateMapViews
				// adds.
				return (MapViewDataRow)base [pos];
			}
		}
		public new MapViewDataRow SelectedItem {
			get {
				return (MapViewDataRow)base.SelectedItem;
			}
		}
		public new MapViewDataRow MoveSelectedTop ()
		{
			return (MapViewDataRow)base.MoveSelectedTop ();
		}
		public new MapViewDataRow MoveSelectedUp ()
		{
			return (MapViewDataRow)base.MoveSelectedUp ();
		}
		public new MapViewDataRow MoveSelectedDown ()
		{
			return (MapViewDataRow)base.MoveSelectedDown ();
		}
		public new MapViewDataRow MoveSelectedBottom ()
		{
			return (MapViewDataRow)base.MoveSelectedBottom ();
		}
	}
}
