/*
 * Shows the message history as a list and as a single-message details view that share one area,
 * with only one of the two visible at a time. The view button and the scroll buttons switch
 * between the two views and act on whichever one is showing. While the details view is open,
 * scrolling moves the history's selected item and shows the new row. A null row from those moves
 * closes the details view. If a shortcut bar exists, changes to the shortcuts resize both views so
 * that they end above it.
 */
using Zaltelio.Taxi;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Devices;
using Zaltelio.UI;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

using Rectangle = System.Drawing.Rectangle;
using Zaltelio.Taxi.Data.Commands;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Messages Screen.
	/// </summary>
	internal class MessagesScreen : BaseTaxiScreen
	{
        /// <summary>
        /// List of the whole message history; the constructor binds it to
        /// TaxiDataSource.Current.MessageHistory.
        /// </summary>
        private MessagesList iMessagesList;
        private MessageDetailsView iMessageDetailsView;
        private ShortcutBar iToolbar;
		/// <summary>
		/// Set in InitialiseSidebars on the right bar or the control bar, depending on the screen's
		/// scroll layout.
		/// </summary>
		private Zaltelio.UI.Controls.GraphicButton iViewButton;

		public MessagesScreen()
            : base("MessagesScreen", "WindowHierarchy.Messages")
		{
			// The lines below use iMessagesList and iToolbar, which InitialiseScreen creates, so
			// both must exist by this point.
			BaseInitialise(true);

            // Setup the message history.
			iMessagesList.DataSource = TaxiDataSource.Current.MessageHistory;
			TaxiDataSource.Current.MessageHistory.RegisterInterface(iMessagesList);
            // CreateShortcutBar can evidently yield null; OnShortcutsChanged uses iToolbar
            // unchecked, so it is subscribed only when a toolbar exists.
            if (iToolbar != null)
            {
                TaxiDataSource.Current.Shortcuts.ShortcutsChanged += OnShortcutsChanged;
            }
		}


        #region BaseTaxiScreen Implementation

        public override void OnBroughtToFront()
        {
            // The user is now looking at messages, so the new-message indicator in the title bar
            // is cleared.
            base.OnBroughtToFront();

            // Remove the message indicator from the title bar.
            MainForm.Instance.TitleBar.ShowMessageIndicator = false;
        }

        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            int buttonInset = 5;

            // Slightly different layout for info mode screens
            ScreenSize screenSize = aScreen.GetScreenSize();
            if (screenSize == ScreenSize.Size_1024x600)
            {
                // Used as the details view's HeaderMargin below.
                buttonInset = 7;
            }

            // Create our child controls
            iMessagesList = new MessagesList();
            iMessageDetailsView = new MessageDetailsView();
            // Takes aMainRect by ref before the border shrink, so the toolbar can claim its share
            // of the main area first.
            iToolbar = ShortcutBar.CreateShortcutBar(ref aMainRect, Name);

            // Approximate spacing on edge of screen
            int borderSpacing = aScreen.ControlSpacing;
            // Negative inflation shrinks every side by the spacing; with spacing 4, an 800x400
            // area becomes 792x392 offset by 4 on each axis.
            aMainRect.Inflate(-borderSpacing, -borderSpacing);

            // Initialise list view
            iMessagesList.SuspendLayout();
            // The list and the details view get identical bounds and overlap; Visible decides
            // which one is seen.
            iMessagesList.Bounds = aMainRect;
            iMessagesList.FrameThickness = 1;
            iMessagesList.ResumeLayout();

            // Initialise message details view
            iMessageDetailsView.Bounds = aMainRect;
            iMessageDetailsView.HeaderMargin = buttonInset;
            iMessageDetailsView.FrameThickness = 1;
            iMessageDetailsView.FillCentre = true;
            iMessageDetailsView.TitleAlignment = Alignment.NearCentre;
            iMessageDetailsView.WrappingMode = Wrapping.ByWord;
            iMessageDetailsView.Closed += OnMessageDetailsViewClosed;
            // Starts hidden, so the screen first shows the list.
            iMessageDetailsView.Visible = false;

            // Add child controls
            Controls.Add(iMessagesList);
            Controls.Add(iMessageDetailsView);
            Controls.Add(iToolbar);
        }

        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar rightBar = GetSideBar(SideBar.REGION_RIGHT);
            SideBar controlBar = GetSideBar(SideBar.REGION_CONTROL);

            // right bar buttons
            rightBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            rightBar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            rightBar.AddGraphicButton("NextTabButton", OnNextTabButtonClicked);

            // view and scroll buttons
            if (aScreen.UseScrollTopAndBottom)
            {
                // With top and bottom scrolling, the view button sits on the right bar and the
                // control bar gets all four scroll buttons.
                iViewButton = rightBar.AddGraphicButton("ViewButton", OnViewButtonClicked);
                controlBar.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
                controlBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                controlBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
                controlBar.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
            }
            else
            {
                // Otherwise the control bar holds only up, view and down, so the top and bottom
                // handlers have no button here.
                controlBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                iViewButton = controlBar.AddGraphicButton("ViewButton", OnViewButtonClicked);
                controlBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
            }

            // Layout the sidebars
            rightBar.LayoutControls();
            controlBar.LayoutControls();
        }

        #endregion
		
        #region Misc Methods

		private void UpdateViewButton()
		{
            // While the details view is visible, the button shows the list theme, because pressing
            // it returns to the list.
            iViewButton.Theme = (iMessageDetailsView.Visible ? "DriverMessagesScreen.ListButton" : "ViewButton");

            // Invalidate forces a repaint so the new theme shows.
            iViewButton.Invalidate();
		}

		private void SetMessageDetailsDataSource(MessageDataRow aRow)
		{
			// A null row means the selection could not move to a row, so the details view is
			// closed rather than left blank.
			if (aRow == null)
			{
				iMessageDetailsView.Close();
				return;
			}

			iMessageDetailsView.DataSource = aRow;
		}

        #endregion
        
        #region Event Handlers

        /// <summary>
        /// Handles the details view's Closed event by showing the list again and restoring the view
        /// button's theme.
        /// </summary>
        private void OnMessageDetailsViewClosed()
        {
            iMessagesList.Visible = true;
            iMessagesList.Invalidate();
            UpdateViewButton();
        }

        private void OnNextTabButtonClicked()
        {
            // Tabs are changed only while the list is showing, so the button does nothing in the
            // details view.
            if (iMessagesList.Visible)
            {
                iMessagesList.SelectNextTab();
            }
        }

		private void OnViewButtonClicked()
		{
			if (iMessageDetailsView.Visible)
			{
				iMessageDetailsView.Close();
			}
			else
			{
				MessageDataRow row = TaxiDataSource.Current.MessageHistory.SelectedItem;
				// With no selected message the press is ignored and the list stays visible.
				if (row != null)
				{
                    iMessagesList.Visible = false;
                    iMessageDetailsView.Visible = true;
                    iMessageDetailsView.DataSource = row;
					UpdateViewButton();
				}
			}
		}

		private void OnScrollTopButtonClicked()
		{
            if (iMessagesList.Visible)
			{
                iMessagesList.ScrollStart();
			}
			else if (iMessageDetailsView.Visible)
			{
				// In the details view, top, up, down and bottom move the history's selection; the
				// returned row is shown, or the view closes when it is null.
				SetMessageDetailsDataSource(TaxiDataSource.Current.MessageHistory.MoveSelectedTop());
			}
		}

		private void OnScrollUpButtonClicked()
		{
            if (iMessagesList.Visible)
			{
				iMessagesList.PageUp();
			}
			else if (iMessageDetailsView.Visible)
			{
				SetMessageDetailsDataSource(TaxiDataSource.Current.MessageHistory.MoveSelectedUp());
			}
		}

		private void OnScrollDownButtonClicked()
		{
            if (iMessagesList.Visible)
			{
				iMessagesList.PageDown();
			}
			else if (iMessageDetailsView.Visible)
			{
				SetMessageDetailsDataSource(TaxiDataSource.Current.MessageHistory.MoveSelectedDown());
			}
		}

		private void OnScrollBottomButtonClicked()
		{
            if (iMessagesList.Visible)
			{
                iMessagesList.ScrollEnd();
			}
			else if (iMessageDetailsView.Visible)
			{
				SetMessageDetailsDataSource(TaxiDataSource.Current.MessageHistory.MoveSelectedBottom());
			}
		}

        private void OnShortcutsChanged()
        {
            // The value is the y-coordinate of the toolbar's top less its padding, not a width; if
            // Update returns 560 and VerticalPadding is 5, a view whose Top is 10 gets height 545.
            int width = (iToolbar.Update() - iToolbar.VerticalPadding);
            iMessagesList.Height = width - iMessagesList.Top;
            iMessageDetailsView.Height = width - iMessageDetailsView.Top;
        }

        #endregion
	}
}
