using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.Data.AirportInformation;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Shows the flights list behind a please-wait panel until the flights source reports an
	/// update. The View button swaps the list for a details view that occupies the same rectangle.
	/// </summary>
	class FlightsScreen : Zaltelio.Taxi.UI.CommonScreens.BaseTaxiScreen
	{
		#region Private Fields

		PleaseWaitPanel iPleaseWaitPanel;
		Zaltelio.UI.Controls.ListView iFlightsList;
		FlightDetailsView iFlightDetailsView;
		GraphicButton iViewButton;

		#endregion

		#region Public Interface

		public FlightsScreen()
			: base("FlightsScreen", "WindowHierarchy.Flights")
		{
			// iFlightsList is only assigned in InitialiseScreen. It must exist by this point, or
			// the binding below dereferences null.
			BaseInitialise(true);

			// Bind up the data source for the main list
			iFlightsList.DataSource = TaxiDataSource.Current.FlightsInformation;
			TaxiDataSource.Current.FlightsInformation.RegisterInterface(iFlightsList);
			// The please-wait panel is only taken down when this event fires, so the list stays
			// hidden until the flights source raises it.
			TaxiDataSource.Current.FlightsInformation.FlightsUpdated += OnFlightsUpdated;
		}

		/// <summary>
		/// Every entry starts in the please-wait state with both the list and the details hidden.
		/// The list reappears only on FlightsUpdated or when the details view closes.
		/// </summary>
		public override void OnEnterScreen()
		{
			iFlightsList.Visible = false;
			iFlightDetailsView.Visible = false;
			iPleaseWaitPanel.Visible = true;

			// The details view was just hidden, so this resets the button to its "view" theme.
			// iViewButton must already be set by InitialiseSidebars.
			UpdateViewButton();

			base.OnEnterScreen();
		}

		#endregion

		#region BaseTaxiScreen Implementation

		protected override void InitialiseScreen(Zaltelio.Devices.ScreenLogistics aScreen, ref System.Drawing.Rectangle aMainRect)
		{
			iPleaseWaitPanel = new PleaseWaitPanel(aScreen);
			iFlightsList = new Zaltelio.UI.Controls.ListView();
			iFlightDetailsView = new FlightDetailsView(aScreen);

			int controlSpace = aScreen.ControlSpacing;
			// Negative values shrink the rectangle on every side. For example, (0,0,240,200) with
			// spacing 4 becomes (4,4,232,192). Because it is passed by ref, the caller sees the
			// shrunk rectangle too.
			aMainRect.Inflate(-controlSpace, -controlSpace);

			// Configure the therms and set what text to be displayed
			iPleaseWaitPanel.Bounds = aMainRect;
			iPleaseWaitPanel.Title = "FlightsScreen.PleaseWaitTitle";

			// Configure the main list
			iFlightsList.Bounds = aMainRect;
			iFlightsList.Visible = false;

			// Define the columns for the front page of the list
			iFlightsList.Header.Columns.Add("FlightsList.Header.ScheduledTime", 
				20, Painting.Alignment.Left);
			iFlightsList.Header.Columns.Add("FlightsList.Header.FlightNumber", 
				30, Painting.Alignment.Left);
			iFlightsList.Header.Columns.Add("FlightsList.Header.ArrivingFrom", 
				50, Painting.Alignment.Left);

			// Configure the flight detail view
			iFlightDetailsView.Bounds = aMainRect;
			iFlightDetailsView.Closed += OnFlightDetailsViewClosed;
			iFlightDetailsView.Visible = false;

			// Add the three widgets to the main window
			Controls.Add(iPleaseWaitPanel);
			Controls.Add(iFlightsList);
			Controls.Add(iFlightDetailsView);
		}

		protected override void InitialiseSidebars(Zaltelio.Devices.ScreenLogistics aScreen)
		{
			SideBar leftSidebar = GetSideBar(1);
			SideBar rightSideBar = GetSideBar(2);

			// Add the buttons that are on the left sidebar
			leftSidebar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			leftSidebar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);

			// Both branches assign iViewButton, so UpdateViewButton never finds it null whichever
			// layout the device uses.
			if (!aScreen.UseScrollTopAndBottom)
			{
				// These are the buttons that are on the right sidebar
				// They only apply when we don't have the scroll top and bottom buttons
				rightSideBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
				iViewButton = rightSideBar.AddGraphicButton("ViewButton", OnViewButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
			}
			else
			{
				iViewButton = leftSidebar.AddGraphicButton("ViewButton", OnViewButtonClicked);

				// These are the buttons on the sidebar when we have the scroll top and bottom buttons
				rightSideBar.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
			}

			leftSidebar.LayoutControls();
			rightSideBar.LayoutControls();
		}

		#endregion

		#region Private Implementation

		void UpdateViewButton()
		{
			// While the details are showing, the button takes the list theme, since pressing it
			// goes back to the list.
			iViewButton.Theme = iFlightDetailsView.Visible ? "DriverMessagesScreen.ListButton" : "ViewButton";
			iViewButton.Invalidate();
		}

		#endregion

		#region Event Handlers

		void OnFlightsUpdated()
		{
			iPleaseWaitPanel.Visible = false;
			iFlightsList.Visible = true;
			this.Refresh();
		}

		/// <summary>
		/// In the details view, scrolling moves the selection in the flights source, and the
		/// details are rebound to whatever row the move returns.
		/// </summary>
		void OnScrollTopButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iFlightsList.Visible)
			{
				iFlightsList.ScrollStart();
			}
			else if (iFlightDetailsView.Visible)
			{
				iFlightDetailsView.DataSource = TaxiDataSource.Current.FlightsInformation.MoveSelectedTop();
			}
		}

		void OnScrollUpButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iFlightsList.Visible)
			{
				iFlightsList.PageUp();
			}
			else if (iFlightDetailsView.Visible)
			{
				iFlightDetailsView.DataSource = TaxiDataSource.Current.FlightsInformation.MoveSelectedUp();
			}
		}

		void OnScrollDownButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iFlightsList.Visible)
			{
				iFlightsList.PageDown();
			}
			else if (iFlightDetailsView.Visible)
			{
				iFlightDetailsView.DataSource = TaxiDataSource.Current.FlightsInformation.MoveSelectedDown();
			}
		}

		void OnScrollBottomButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iFlightsList.Visible)
			{
				iFlightsList.ScrollEnd();
			}
			else if (iFlightDetailsView.Visible)
			{
				iFlightDetailsView.DataSource = TaxiDataSource.Current.FlightsInformation.MoveSelectedBottom();
			}
		}

		void OnViewButtonClicked()
		{
			if (iFlightDetailsView.Visible)
			{
				// Restoring the list and the button theme is left to OnFlightDetailsViewClosed,
				// which is subscribed to Closed.
				iFlightDetailsView.Close();
			}
			else
			{
				FlightDataRow flight = TaxiDataSource.Current.FlightsInformation.SelectedItem 
					as FlightDataRow;

				// With no selection, or a selected row that is not a FlightDataRow, nothing
				// changes and the list stays up.
				if (flight != null)
				{
					iFlightsList.Visible = false;
					iFlightDetailsView.Visible = true;
					iFlightDetailsView.DataSource = flight;

					// This must come after Visible is set, because the theme is chosen from the
					// details view's visibility.
					UpdateViewButton();
				}
			}
		}

		void OnFlightDetailsViewClosed()
		{
			iFlightsList.Visible = true;
			iFlightsList.Invalidate();

			UpdateViewButton();
		}

		#endregion
	}
}
