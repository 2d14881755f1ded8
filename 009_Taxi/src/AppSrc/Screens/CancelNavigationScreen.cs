/*
 * Asks the driver to confirm cancelling the current route. The map is shown while this screen is
 * in front and hidden when the screen is sent back, and each step first checks that a map instance
 * exists. Cancel just goes back. OK cancels navigation through the shared data source and then
 * goes back. The OK button sits on the only sidebar in portrait and on a second sidebar in
 * landscape.
 */
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
    internal class CancelNavigationScreen : BaseTaxiScreen
    {
        #region Constructors
        /**********************************************************/
        public CancelNavigationScreen() : base("CancelNavigationScreen", "MapScreen.CancelRoute")
        {
            BaseInitialise(true);
        }
        #endregion

        #region Overridables - Window events
        /**********************************************************/
        public override void OnBroughtToFront()
        {
            base.OnBroughtToFront();
            // MapControl.Instance can be null, so it is checked each time before use.
            if (MapControl.Instance != null)
            {
                MapControl.Instance.ShowMap();
            }            
        }
        /**********************************************************/
        public override void OnSentToBack()
        {
            base.OnSentToBack();
            if (MapControl.Instance != null)
            {
                MapControl.Instance.HideMap();
            }
        }
        /**********************************************************/
        #endregion
        
        #region Overloaded controll layout methods
        /**********************************************************/
        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            // Create the left hand sidebar
            SideBar lSideBars1 = GetSideBar(1);
            lSideBars1.AddGraphicButton("CancelButton", OnBackButtonClicked);

            // In portrait, both buttons share the first sidebar. In landscape, OK goes on a second
            // sidebar, which gets its own layout call.
            if (aScreen.IsPortrait)  //Add YES button (on single sidebar)
            {
                lSideBars1.AddGraphicButton("OkButton", OnYesButtonClicked);
            }
            else  //Add YES button (on others sidebar)
            {
                SideBar lSideBars2 = GetSideBar(2);
                lSideBars2.AddGraphicButton("OkButton", OnYesButtonClicked);
                lSideBars2.LayoutControls();
            }
            // Update the sidebars positions
            lSideBars1.LayoutControls();
        }
        #endregion
        
        #region Event Handlers
        /**********************************************************/
        /// <summary>
        /// Event listener for <b>Yes</b> button click
        /// Cancel current navigation and returns to mapscreen
        /// </summary>
        /**********************************************************/
        private void OnYesButtonClicked()
        {
            // Navigation is cancelled before going back, so the previous screen is shown only
            // after the route has been dropped.
            TaxiDataSource.Current.CancelNavigation();
            OnBackButtonClicked();   // Back to mapScreen
        }
        /**********************************************************/
        #endregion
    }
}
