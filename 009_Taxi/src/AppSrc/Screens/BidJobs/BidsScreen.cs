/*
 * Shows per-zone bid information in a three-column list bound to the shared ZoneInformation.Bids
 * source, with a shortcut toolbar and sidebar buttons for home, back, sending a bid and scrolling.
 * The constructor uses iBidsList right after BaseInitialise, so the list and toolbar must already
 * have been created by InitialiseScreen at that point. Which buttons sit on which sidebar depends
 * on whether the device uses scroll-to-top and scroll-to-bottom buttons. When the shortcuts
 * change, the toolbar is rebuilt and the list's height is recomputed to fit above it.
 */
using System.Drawing;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Commands;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    internal class BidsScreen : BaseTaxiScreen
    {
        #region Member Variables
        private ListView                iBidsList;
        private ShortcutBar             iToolbar;
        #endregion

        #region Constructor
        /******************************************************************/
        public BidsScreen() : base("BidsScreen", "WindowHierarchy.Bids")
        {
            BaseInitialise(true);

            iBidsList.DataSource = TaxiDataSource.Current.ZoneInformation.Bids;
            TaxiDataSource.Current.ZoneInformation.Bids.RegisterInterface(iBidsList);

            if (iToolbar != null)
            {
                // The handler uses iToolbar, so it is subscribed only when a toolbar was actually
                // created.
                TaxiDataSource.Current.Shortcuts.ShortcutsChanged 
                    += new ShortcutDataSource.ShortcutsChangedDelegate(OnShortcutsChanged);
            }
        }
        /******************************************************************/
        #endregion

        #region Overrides - Create controls
        /******************************************************************/
        /// <summary>
        /// Called while initialising the controls, to determine the layout of the mainpanel
        /// </summary>
        /******************************************************************/
        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            iBidsList = new ListView();
            // The toolbar takes the main rectangle by ref, so any space it claims is taken out
            // before the list bounds are derived from it.
            iToolbar = ShortcutBar.CreateShortcutBar(ref aMainRect, Name);

            int lPadding = aScreen.ControlSpacing;
            // A negative inflate shrinks every side by the padding. For example, with padding 10,
            // a 400x300 rectangle at (0,0) becomes 380x280 at (10,10).
            aMainRect.Inflate(-lPadding, -lPadding);
            iBidsList.Bounds = aMainRect;
            
            // The three widths are 15 + 65 + 20 = 100, the same total as the single 100-wide
            // column used by the other lists here.
            iBidsList.Header.Columns.Add("BidsList.Header.ZoneNumber", 15, Alignment.Left);
            iBidsList.Header.Columns.Add("BidsList.Header.ZoneName", 65, Alignment.Left);
            iBidsList.Header.Columns.Add("BidsList.Header.JobCount", 20, Alignment.Left);

            Controls.Add(iBidsList);
            Controls.Add(iToolbar);
        }

        /******************************************************************/
        /// <summary>
        /// Called while initialising the controls, to determine the layout of the sidebars
        /// </summary>
        /******************************************************************/
        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar lSideBars1 = GetSideBar(1);
            SideBar lSideBars2 = GetSideBar(2);

            lSideBars1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            lSideBars1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            // With top and bottom scrolling, Send moves to the first sidebar so the second can
            // hold the four scroll buttons.
            if (aScreen.UseScrollTopAndBottom)
            {
                lSideBars1.AddGraphicButton("SendButton", OnSendButtonClicked);
            }

            if (aScreen.UseScrollTopAndBottom == false)
            {
                // Without top and bottom scrolling, Send sits between scroll up and scroll down on
                // the second sidebar.
                lSideBars2.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                lSideBars2.AddGraphicButton("SendButton", OnSendButtonClicked);
                lSideBars2.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
            }
            else
            {
                lSideBars2.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
                lSideBars2.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                lSideBars2.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
                lSideBars2.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
            }

            // Layout runs only after every button has been added to both sidebars.
            lSideBars1.LayoutControls();
            lSideBars2.LayoutControls();
        }
        /******************************************************************/
        #endregion

        #region Button events
        private void OnSendButtonClicked()
        {
            TaxiDataSource.Current.ExecuteBid();
        }

        private void OnScrollTopButtonClicked()
        {
            iBidsList.ScrollStart();
        }

        private void OnScrollUpButtonClicked()
        {
            iBidsList.PageUp();
        }

        private void OnScrollDownButtonClicked()
        {
            iBidsList.PageDown();
        }

        private void OnScrollBottomButtonClicked()
        {
            iBidsList.ScrollEnd();
        }
        #endregion

        #region Toolbar Shortcuts
        /******************************************************************/
        private void OnShortcutsChanged()
        {
            // The value from Update, minus the toolbar's vertical padding, is used as the list's
            // bottom edge. For example, 300 - 10 = 290, and with a list top of 20 the height
            // becomes 270.
            int lShortcutBarHeight = iToolbar.Update() - iToolbar.VerticalPadding;
            iBidsList.Height = lShortcutBarHeight - iBidsList.Top;
        }
        #endregion
    }
}
