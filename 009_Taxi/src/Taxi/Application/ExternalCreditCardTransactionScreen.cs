/*
 * Lists stored external card transactions from the shared data source, with a details view that
 * fills the same area and replaces the list when shown. The view button switches between the two,
 * and the details view's Closed event brings the list back. While details are shown, the scroll
 * buttons step the shared selection and show the newly selected transaction instead of scrolling.
 * Entering the screen always returns to the list.
 */
using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// External credit card transaction screen
	/// </summary>
    internal class ExternalCreditCardTransactionScreen : BaseTaxiScreen
	{
        private ListView iListView;
        private TransactionDetailsView iDetailsView;
        private GraphicButton iViewButton;

        /// <summary>
        /// Constructor
        /// </summary>
        public ExternalCreditCardTransactionScreen()
            : base("ExternalCreditCardTransactionScreen",
                    "ExternalCreditCardTransactionScreen.Title")
        {
            // iListView is created in InitialiseScreen and is used straight after this call, so it
            // must exist by the time BaseInitialise returns.
            BaseInitialise(false);

            // Bound directly to the shared transactions collection, so the list and the details
            // navigation work on the same selection.
            iListView.DataSource = TaxiDataSource.Current.ExternalCardTransactions;
            TaxiDataSource.Current.ExternalCardTransactions.RegisterInterface(iListView);
        }

        /// <summary>
        /// Entering screen
        /// </summary>
        public override void OnEnterScreen()
        {
            // Details left open on an earlier visit are hidden, so each visit starts on the list
            // with a matching button theme.
            base.OnEnterScreen();

            // Always reset to transactions view
            iListView.Visible = true;
            iDetailsView.Visible = false;
            UpdateViewButton();
        }

        /// <summary>
        /// Setup the main screen
        /// </summary>
        /// <param name="aScreen"></param>
        /// <param name="aMainRect"></param>
        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            // Create
            iListView = new ListView();
            // The details view is given the screen logistics, as the list is not.
            iDetailsView = new TransactionDetailsView(aScreen);

            // Layout
            int spacing = aScreen.ControlSpacing;
            // Shrinks the main area by the control spacing on every side before both views use it.
            aMainRect.Inflate(-spacing, -spacing);

            // The list and the details view share the same bounds; only one is visible at a time.
            iListView.Bounds = aMainRect;
            // Column widths 60, 30 and 10 add up to 100; the last column has no title.
            iListView.Header.Columns.Add("ExternalCreditCardTransactionScreen.Date", 60, Alignment.MiddleLeft);
            iListView.Header.Columns.Add("ExternalCreditCardTransactionScreen.Amount", 30, Alignment.MiddleLeft);
            iListView.Header.Columns.Add(string.Empty, 10, Alignment.MiddleLeft);

            iDetailsView.Bounds = aMainRect;
            // Closing the details view runs OnDetailsViewClosed, which shows the list again.
            iDetailsView.Closed += OnDetailsViewClosed;
            iDetailsView.Visible = false;

            // Add
            Controls.Add(iListView);
            Controls.Add(iDetailsView);
        }

        /// <summary>
        /// Initialise the sidebar
        /// </summary>
        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar sideBar1 = GetSideBar(1);
            SideBar sideBar2 = GetSideBar(2);

            sideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            sideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            // The synchronise button appears only when transaction synchronisation is enabled.
            if (TaxiDataSource.Current.SynchroniseTransactionsEnabled)
            {
                sideBar1.AddGraphicButton("MiniStoreButton", OnSynchroniseButtonClicked);
            }
            // The view button goes on sidebar 1 when top/bottom scrolling fills sidebar 2;
            // otherwise it sits on sidebar 2 between scroll up and down. The two branches test the
            // same flag, so iViewButton is always set, which UpdateViewButton relies on.
            if (aScreen.UseScrollTopAndBottom)
            {
                iViewButton = sideBar1.AddGraphicButton("ViewButton", OnViewButtonClicked);
            }

            if (aScreen.UseScrollTopAndBottom)
            {
                sideBar2.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
            }
            else
            {
                sideBar2.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                iViewButton = sideBar2.AddGraphicButton("ViewButton", OnViewButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
            }

            // Laid out after all buttons are added.
            sideBar1.LayoutControls();
            sideBar2.LayoutControls();
        }

        /// <summary>
        /// Update the view button
        /// </summary>
        private void UpdateViewButton()
        {
            // While details are shown the button uses the list theme, because pressing it returns
            // to the list; otherwise it shows the view theme.
            iViewButton.Theme = iDetailsView.Visible ? "DriverMessagesScreen.ListButton" : "ViewButton";
            iViewButton.Invalidate();
        }

        #region events

        /// <summary>
        /// Scroll to top
        /// </summary>
        private void OnScrollTopButtonClicked()
        {
            // In details mode the selection moves to the first transaction and the item returned
            // is shown; otherwise the list simply scrolls.
            if (iDetailsView.Visible)
            {
                iDetailsView.SetInfo(TaxiDataSource.Current.ExternalCardTransactions.MoveSelectedTop());
            }
            else
            {
                iListView.ScrollStart();
            }
        }

        /// <summary>
        /// Scroll up
        /// </summary>
        private void OnScrollUpButtonClicked()
        {
            if (iDetailsView.Visible)
            {
                // Moves the shared selection up one and shows that transaction, instead of paging
                // the list.
                iDetailsView.SetInfo(TaxiDataSource.Current.ExternalCardTransactions.MoveSelectedUp());
            }
            else
            {
                iListView.PageUp();
            }
        }

        /// <summary>
        /// Scroll down
        /// </summary>
        private void OnScrollDownButtonClicked()
        {
            if (iDetailsView.Visible)
            {
                // Moves the shared selection down one and shows that transaction.
                iDetailsView.SetInfo(TaxiDataSource.Current.ExternalCardTransactions.MoveSelectedDown());
            }
            else
            {
                iListView.PageDown();
            }
        }

        /// <summary>
        /// Scroll to bottom
        /// </summary>
        private void OnScrollBottomButtonClicked()
        {
            if (iDetailsView.Visible)
            {
                // Moves the selection to the last transaction and shows it.
                iDetailsView.SetInfo(TaxiDataSource.Current.ExternalCardTransactions.MoveSelectedBottom());
            }
            else
            {
                iListView.ScrollEnd();
            }
        }

        /// <summary>
        /// Synchronise
        /// </summary>
        private void OnSynchroniseButtonClicked()
        {
            // Synchronisation is handed to the shared data source.
            TaxiDataSource.Current.SynchroniseTransactions();
        }

        /// <summary>
        /// Cancel transaction
        /// </summary>
        private void OnCancelTransactionButtonClicked()
        {
            TaxiDataSource.Current.CancelLastExternalCardTransaction();
        }

        /// <summary>
        /// View button
        /// </summary>
        private void OnViewButtonClicked()
        {
            // When details are open, closing them hands control to OnDetailsViewClosed.
            if (iDetailsView.Visible)
            {
                iDetailsView.Close();
            }
            else if (iDetailsView.SetInfo(TaxiDataSource.Current.ExternalCardTransactions.SelectedItem))
            {
                iListView.Visible = false;
                iDetailsView.Visible = true;
                iDetailsView.Invalidate();
                UpdateViewButton();
            }
        }

        /// <summary>
        /// Details view closed
        /// </summary>
        private void OnDetailsViewClosed()
        {
            // Restores the list and sets the view button back to its view theme.
            iListView.Visible = true;
            iListView.Invalidate();
            UpdateViewButton();
        }

        #endregion
	}
}
