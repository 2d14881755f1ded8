/*
 * Lets the user pick the location of the custom destination being edited on the shared map
 * control. Bringing the screen forward shows the map and starts select-location mode, starting at
 * the destination's stored location when that location is valid; sending it back, OK and Cancel
 * all hide the map and end that mode. OK continues only when TaxiDataSource accepts the picked
 * location, then goes back and saves the destination. Each map call first checks that
 * MapControl.Instance exists.
 */
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.Data;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Application
{
	public class CustomDestinationLocationScreen : BaseTaxiScreen
	{
		/// <summary>
		/// Zero in portrait; in landscape it is set to the width of side bar 1, and mouse X
		/// positions are shifted by it before they reach the map.
		/// </summary>
		private int iMapHorizontalOffset;
        private int iMapVerticalOffset;

		#region Constructors

		public CustomDestinationLocationScreen() : base("CustomDestinationLocationScreen", "CustomDestinationTitle.Location")
		{
			BaseInitialise(true);
		}
		
		#endregion

		#region PopUpScreen Overrides

		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();

			if (MapControl.Instance != null)
			{
				MapControl.Instance.ShowMap();

				MapPoint location = TaxiDataSource.Current.EditCustomDestination.Location;
				if (location.Valid)
                {
					MapControl.Instance.StartSelectLocationMode(location.LongitudeMilliArcSeconds, location.LatitudeMilliArcSeconds);
				}
                else
                {
					MapControl.Instance.StartSelectLocationMode();
				}
			}
		}

		public override void OnSentToBack()
        {
            base.OnSentToBack();

			if (MapControl.Instance != null)
            {
				MapControl.Instance.HideMap();
				MapControl.Instance.EndSelectLocationMode();
			}
		}

		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			SideBar sideBar = GetSideBar(1);

			sideBar.AddGraphicButton("CustomDestinationLocationScreen.ZoomInButton", new OnButtonClickedDelegate(OnZoomInButtonClicked));
			sideBar.AddGraphicButton("CustomDestinationLocationScreen.ZoomOutButton", new OnButtonClickedDelegate(OnZoomOutButtonClicked));

			// In portrait, OK and Cancel join the zoom buttons on side bar 1; in landscape they go
			// on side bar 2.
			if (aScreen.IsPortrait)
            {
				sideBar.AddGraphicButton("OkButton", new OnButtonClickedDelegate(OnYesButtonClicked));
                sideBar.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnNoButtonClicked));
			}
			else
            {
				SideBar sideBar2 = GetSideBar(2);

				sideBar2.AddGraphicButton("OkButton", new OnButtonClickedDelegate(OnYesButtonClicked));
                sideBar2.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnNoButtonClicked));

				sideBar2.LayoutControls();

				// Example: with side bar 1 60 wide, a press at screen X 200 reaches the map as X
				// 140.
				iMapHorizontalOffset = sideBar.Width;
			}

			sideBar.LayoutControls();
		}

		protected override void OnLeftMouseDown(int aScreenX, int aScreenY)
        {
			if (MapControl.Instance != null)
			{
				MapControl.Instance.OnMapMouseDown(aScreenX - iMapHorizontalOffset, aScreenY);
			}
		}

		protected override void OnLeftMouseUp(int aScreenX, int aScreenY)
		{
			if (MapControl.Instance != null)
			{
				MapControl.Instance.OnMapMouseUp(aScreenX - iMapHorizontalOffset, aScreenY);
			}
		}

		protected override void OnMouseMove(int aScreenX, int aScreenY)
		{
			if (MapControl.Instance != null)
			{
				MapControl.Instance.OnMapMouseMove(aScreenX - iMapHorizontalOffset, aScreenY);
			}
		}
		
		#endregion

		#region Private Methods

		private void OnZoomInButtonClicked()
		{
			if (MapControl.Instance != null)
			{
				MapControl.Instance.ZoomIn();
			}
		}

		private void OnZoomOutButtonClicked()
		{
			if (MapControl.Instance != null)
			{
				MapControl.Instance.ZoomOut();
			}
		}

		private void OnYesButtonClicked()
		{
			// The location is stored first; if TaxiDataSource rejects it, the screen stays in
			// select-location mode.
			if (MapControl.Instance != null && TaxiDataSource.Current.SetEditCustomDestinationLocation())
            {
				MapControl.Instance.HideMap();
				MapControl.Instance.EndSelectLocationMode();

				// Leaves the screen before saving the destination.
				OnBackButtonClicked();

				TaxiDataSource.Current.SaveCustomDestination();
			}
		}

		private void OnNoButtonClicked()
		{
			if (MapControl.Instance != null)
            {
				MapControl.Instance.HideMap();
				MapControl.Instance.EndSelectLocationMode();
			}

			OnBackButtonClicked();
		}
		
		#endregion
	}
}
