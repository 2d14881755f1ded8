/*
 * Shows the navigation tree held by TaxiDataSource and lets the driver scroll it, open custom
 * destinations or start navigation. The tree data is shared and is asked to update every time the
 * screen comes to front. The tree control is built by InitialiseScreen and the buttons by
 * InitialiseSidebars, with the button layout depending on whether the screen uses top and bottom
 * scroll buttons.
 */
using System.Drawing;

using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
	class NavigateScreen : BaseTaxiScreen
	{
		private TreeView iNavigateTree;

		public NavigateScreen()
			: base("NavigateScreen", "WindowHierarchy.Navigate")
		{
			BaseInitialise(true);
			// iNavigateTree is assigned only in InitialiseScreen, so this line relies on that
			// override having run during BaseInitialise.
			iNavigateTree.TreeItems = TaxiDataSource.Current.NavigationTree;
		}

		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();

			TaxiDataSource.Current.NavigationTree.Update();
		}

		/// <summary>
		/// aMainRect is passed by reference and shrunk by the control spacing on every side; with
		/// spacing 4, a 300x200 rectangle becomes 292x192, offset by 4 in each direction. Portrait
		/// screens use square corners.
		/// </summary>
		protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
			int arcRadius = aScreen.IsPortrait ? 0 : 4;

			iNavigateTree = new TreeView(aScreen);
			int cSpacing = aScreen.ControlSpacing;
			aMainRect.Inflate(-cSpacing, -cSpacing);
			iNavigateTree.Bounds = aMainRect;
			iNavigateTree.CornerArcSize = arcRadius;
			iNavigateTree.FrameThickness = 1;
			iNavigateTree.ShowIcons = true;
			Controls.Add(iNavigateTree);
		}

		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			SideBar l = GetSideBar(1);
			SideBar r = GetSideBar(2);

			// left
			l.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
			l.AddGraphicButton("BackButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			l.AddGraphicButton("NavigateScreen.CustomButton", new OnButtonClickedDelegate(OnCustomButtonClicked));

			// right
			if (!aScreen.UseScrollTopAndBottom)
			{
				r.AddGraphicButton("MiniScrollUpButton", new OnButtonClickedDelegate(OnScrollUpButtonClicked));
				r.AddGraphicButton("NavigateScreen.NavigateButton", new OnButtonClickedDelegate(OnNavigateButtonClicked));
				r.AddGraphicButton("MiniScrollDownButton", new OnButtonClickedDelegate(OnScrollDownButtonClicked));
			}
			else
			{
				l.AddGraphicButton("NavigateScreen.NavigateButton", new OnButtonClickedDelegate(OnNavigateButtonClicked));
				r.AddGraphicButton("MiniScrollTopButton", new OnButtonClickedDelegate(OnScrollTopButtonClicked));
				r.AddGraphicButton("MiniScrollUpButton", new OnButtonClickedDelegate(OnScrollUpButtonClicked));
				r.AddGraphicButton("MiniScrollDownButton", new OnButtonClickedDelegate(OnScrollDownButtonClicked));
				r.AddGraphicButton("MiniScrollBottomButton", new OnButtonClickedDelegate(OnScrollBottomButtonClicked));
			}

			l.LayoutControls();
			r.LayoutControls();
		}

		#region Event Handlers

		private void OnScrollTopButtonClicked()
		{
			iNavigateTree.ScrollStart();
		}

		private void OnScrollUpButtonClicked()
		{
			iNavigateTree.PageUp();
		}

		private void OnScrollDownButtonClicked()
		{
			iNavigateTree.PageDown();
		}

		private void OnScrollBottomButtonClicked()
		{
			iNavigateTree.ScrollEnd();
		}

		private void OnCustomButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("CustomDestinationsScreen");
		}

		private void OnNavigateButtonClicked()
		{
			TaxiDataSource.Current.ExecuteNavigation();
		}

		#endregion Event Handlers
	}
}
