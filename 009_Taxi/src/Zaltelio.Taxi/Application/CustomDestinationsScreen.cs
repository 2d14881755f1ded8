/*
 * Lists the saved custom destinations from the shared TaxiDataSource collection, which the list is
 * bound to and registered with. The add, edit, delete and navigate buttons hand the work to
 * TaxiDataSource without passing an item. In landscape, scroll buttons form a column inside the
 * main area and add, edit and delete go on side bar 2; in portrait those three join side bar 1 and
 * side bar 2 carries the scroll buttons.
 */
using System;
using System.Drawing;

using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Application
{
	internal class CustomDestinationsScreen : BaseTaxiScreen
	{
		private ListView iCustomDestinationsList;
        private MenuButtons iScrollButtons;

		#region Constructors

		public CustomDestinationsScreen() : base("CustomDestinationsScreen", "WindowHierarchy.CustomDestinations")
		{
			BaseInitialise(true);

			iCustomDestinationsList.DataSource = TaxiDataSource.Current.CustomDestinations;
			TaxiDataSource.Current.CustomDestinations.RegisterInterface(iCustomDestinationsList);
		}

		#endregion

		#region PopUpScreen Overrides

		protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
            int spacing = aScreen.ControlSpacing;
            // The scroll column is the side bar width plus one spacing on each side, e.g. 60 + 2 *
            // 4 = 68.
            int buttonWidth = aScreen.SideBarWidth + 2 * spacing;

			iCustomDestinationsList = new ListView();

			if (!aScreen.IsPortrait)
            {
				iScrollButtons = new MenuButtons();
				iScrollButtons.SuspendLayout();
				// The column is placed flush with the right edge of the main area.
				iScrollButtons.Location = new Point(aMainRect.Right - buttonWidth, aMainRect.Y);
				iScrollButtons.Size = new Size(buttonWidth, aMainRect.Height);
				iScrollButtons.VerticalPadding = spacing;
				iScrollButtons.HorizontalPadding = spacing;
				iScrollButtons.ButtonImageTextOrientation = Zaltelio.UI.Controls.GraphicButton.ImageTextOrientation.Top;
				iScrollButtons.ButtonTextBorderMargin = 5;
                iScrollButtons.ButtonCornerArcSize = 8;
				
				// In landscape, top and bottom buttons are added only when the screen uses them,
				// around the up and down buttons.
				if (aScreen.UseScrollTopAndBottom)
                {
					iScrollButtons.Add(String.Empty, "MiniScrollTopButton", new OnButtonClickedDelegate(OnScrollTopButtonClicked));
				}
				iScrollButtons.Add(String.Empty, "MiniScrollUpButton", new OnButtonClickedDelegate(OnScrollUpButtonClicked));
				iScrollButtons.Add(String.Empty, "MiniScrollDownButton", new OnButtonClickedDelegate(OnScrollDownButtonClicked));
				if (aScreen.UseScrollTopAndBottom)
                {
					iScrollButtons.Add(String.Empty, "MiniScrollBottomButton", new OnButtonClickedDelegate(OnScrollBottomButtonClicked));
				}
				iScrollButtons.CalculateButtonSize(1, iScrollButtons.ButtonCount);
				iScrollButtons.ResumeLayout();

                Controls.Add(iScrollButtons);

				// Shrinks by buttonWidth less one spacing because the inset below removes another
				// spacing from the right. Example: width 400, button width 68, spacing 4 gives
				// 336, then 328 after the inset, so the list's right edge lands at X + 332, where
				// the column starts.
				aMainRect.Width -= (buttonWidth - spacing);
			}

			aMainRect.Inflate(-spacing, -spacing);

			iCustomDestinationsList.Theme = "CustomDestinationsList";
            iCustomDestinationsList.Bounds = aMainRect;
			iCustomDestinationsList.Header.Columns.Add("CustomDestinationsList.Header.Name", 100, Alignment.MiddleLeft);

			Controls.Add(iCustomDestinationsList);
		}

		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			SideBar sideBar1 = GetSideBar(1);
			SideBar sideBar2 = GetSideBar(2);

			sideBar1.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
			sideBar1.AddGraphicButton("BackButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			sideBar1.AddGraphicButton("CustomDestinationsScreen.NavigateButton", new OnButtonClickedDelegate(OnNavigateButtonClicked));
			
			if (aScreen.IsPortrait)
            {
				sideBar1.AddGraphicButton("CustomDestinationsScreen.AddButton", new OnButtonClickedDelegate(OnAddButtonClicked));
				sideBar1.AddGraphicButton("CustomDestinationsScreen.EditButton", new OnButtonClickedDelegate(this.OnEditButtonClicked));
				sideBar1.AddGraphicButton("CustomDestinationsScreen.DeleteButton", new OnButtonClickedDelegate(OnDeleteButtonClicked));
			}

			// Portrait always gets all four scroll buttons, whatever UseScrollTopAndBottom says;
			// landscape honours that flag.
			if (aScreen.IsPortrait)
            {
				sideBar2.AddGraphicButton("MiniScrollTopButton", new OnButtonClickedDelegate(OnScrollTopButtonClicked));
                sideBar2.AddGraphicButton("MiniScrollUpButton", new OnButtonClickedDelegate(OnScrollUpButtonClicked));
                sideBar2.AddGraphicButton("MiniScrollDownButton", new OnButtonClickedDelegate(OnScrollDownButtonClicked));
				sideBar2.AddGraphicButton("MiniScrollBottomButton", new OnButtonClickedDelegate(OnScrollBottomButtonClicked));
			}
			else
            {
				sideBar2.AddGraphicButton("CustomDestinationsScreen.AddButton", new OnButtonClickedDelegate(OnAddButtonClicked));
				sideBar2.AddGraphicButton("CustomDestinationsScreen.EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
				sideBar2.AddGraphicButton("CustomDestinationsScreen.DeleteButton", new OnButtonClickedDelegate(OnDeleteButtonClicked));
			}

			sideBar1.LayoutControls();
			sideBar2.LayoutControls();
		}

		#endregion

		#region Private Methods

		private void OnScrollTopButtonClicked()
		{
			iCustomDestinationsList.ScrollStart();
		}

		private void OnScrollUpButtonClicked()
		{
			iCustomDestinationsList.PageUp();
		}

		private void OnScrollDownButtonClicked()
		{
			iCustomDestinationsList.PageDown();
		}

		private void OnScrollBottomButtonClicked()
		{
			iCustomDestinationsList.ScrollEnd();
		}

		private void OnAddButtonClicked()
		{
			TaxiDataSource.Current.CreateCustomDestination();
		}

		private void OnEditButtonClicked()
		{
			TaxiDataSource.Current.ModifyCustomDestination();
		}

		private void OnDeleteButtonClicked()
		{
			TaxiDataSource.Current.DeleteCustomDestination();
		}

		private void OnNavigateButtonClicked()
		{
			TaxiDataSource.Current.NavigateCustomDestination();
		}
		
		#endregion
	}
}
