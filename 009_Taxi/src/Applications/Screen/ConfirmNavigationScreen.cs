/*
 * Map-based screen that asks the driver to accept or decline a navigation destination. The shared
 * map is shown while this screen is in front and hidden when it goes back, and the zoom buttons
 * drive it directly. Every map call is skipped when MapControl.Instance is null. Yes and No report
 * the answer to TaxiDataSource and then leave the screen through the back handler.
 */
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
	class ConfirmNavigationScreen : BaseTaxiScreen
	{
		public ConfirmNavigationScreen() :
			base("ConfirmNavigationScreen", "MapScreen.ConfirmDestination")
		{
			BaseInitialise(true);
		}

		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();

			if (MapControl.Instance != null)
			{
				MapControl.Instance.ShowMap();
			}
		}

		public override void OnSentToBack()
		{
			base.OnSentToBack();

			if (MapControl.Instance != null)
			{
				MapControl.Instance.HideMap();
			}
		}

		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			SideBar sideBar1 = GetSideBar(1);

			sideBar1.AddGraphicButton("CustomDestinationLocationScreen.ZoomInButton", new OnButtonClickedDelegate(OnZoomInButtonClicked));
			sideBar1.AddGraphicButton("CustomDestinationLocationScreen.ZoomOutButton", new OnButtonClickedDelegate(OnZoomOutButtonClicked));

			// Portrait puts all four buttons on the first sidebar. Landscape moves OK and Cancel
			// to the second sidebar, which is laid out here because only this branch uses it.
			if (aScreen.IsPortrait)
			{
				sideBar1.AddGraphicButton("OkButton", new OnButtonClickedDelegate(OnYesButtonClicked));
				sideBar1.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnNoButtonClicked));
			}
			else
			{
				SideBar sideBar2 = GetSideBar(2);
				sideBar2.AddGraphicButton("OkButton", new OnButtonClickedDelegate(OnYesButtonClicked));
				sideBar2.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnNoButtonClicked));
				sideBar2.LayoutControls();
			}

			// The first sidebar is laid out last, after both branches have added to it.
			sideBar1.LayoutControls();
		}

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
			// The answer is recorded before the screen is left.
			TaxiDataSource.Current.AcceptNavigationDestination();
			OnBackButtonClicked();
		}

		private void OnNoButtonClicked()
		{
			TaxiDataSource.Current.DeclineNavigationDestination();
			OnBackButtonClicked();
		}
	}
}
