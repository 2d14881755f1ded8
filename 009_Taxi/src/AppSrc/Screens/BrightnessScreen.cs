using System.Drawing;
using Zaltelio.Core.UI.Settings;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
    /// <summary>
    /// Adjusts backlight brightness, and LED brightness where the device supports it. Changes apply
    /// live and are saved on leaving.
    /// </summary>
    internal class BrightnessScreen : BaseTaxiScreen
    {
        #region Member Variables
        BrightnessPanel iBacklightPanel;
        BrightnessPanel iLedPanel;
        #endregion

        /**************************************************************/
        public BrightnessScreen() : base("BrightnessScreen", "WindowHierarchy.Brightness") 
        {
            // BaseInitialise runs InitialiseScreen, which creates the panels, so the sliders exist
            // before their values are set.
            BaseInitialise(false);

            // Apply the original (current) slider values to the sliders on the screen
            iBacklightPanel.Slider.CurrentValue = Brightness.Current.Get( BrightnessSetting.Backlight );

            // Some devices don't have an LED, so test for this condition
            if ( iLedPanel != null )
            {
                // iLedPanel is created only when Device.Current.LED.SupportsBrightness() is true.
                iLedPanel.Slider.CurrentValue = Brightness.Current.Get( BrightnessSetting.Led );
            }
        }
        /**************************************************************/
        public override void OnLeaveScreen()
        {
            // The slider events already applied the values. This saves them before the base class
            // handles leaving.
            TaxiDataSource.Current.SaveBrightness();
            base.OnLeaveScreen();
        }
        #region Overrides - Create controls
        /**************************************************************/
        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            // Each panel is one third of the screen height, e.g. 480 gives 160.
            int lPanelHeight = aScreen.Height / 3;
            
            // calculate some 'centralised' padding to allow the same control to
            // be used for both the backlight and LED brightness adjustments
            int lPadding = 25;
            if (aScreen.IsPortrait)
            {
                // Portrait padding is width/16, e.g. 480 gives 30. Landscape padding is height/20,
                // e.g. 480 gives 24. The initial 25 is always replaced.
                lPadding = aScreen.Width / 16;
            }
            else
            {
                lPadding = aScreen.Height / 20;
            }

            int lSlidePadding = aScreen.ControlSpacing;
            aMainRect.Inflate(-lSlidePadding, -lSlidePadding);
            // The rectangle is inset by the spacing first, then its height is fixed to one panel.
            aMainRect.Height = lPanelHeight;

            // Create the screen controls for the Backlight
            iBacklightPanel = new BrightnessPanel();
            iBacklightPanel.Bounds = aMainRect;
            iBacklightPanel.Title = "BrightnessScreen.Backlight";
            iBacklightPanel.HeaderMargin = 5;
            iBacklightPanel.SetSliderPadding( lPadding );
            iBacklightPanel.Slider.CurrentSet += new Slider.OnCurrentSetDelegate( OnBacklightSliderCurrentSet );

            // Create the screen controls for the LED, if this device has one
            if ( Device.Current.LED.SupportsBrightness() )
            {
                iLedPanel = new BrightnessPanel();
                // The LED panel starts one panel height plus padding below the backlight panel,
                // e.g. y 10 with height 160 and padding 5 gives 175.
                aMainRect.Y += lPanelHeight + aScreen.ControlPadding;
                iLedPanel.Bounds = aMainRect;
                iLedPanel.Title = "BrightnessScreen.Led";
                iLedPanel.HeaderMargin = 5;
                iLedPanel.SetSliderPadding( lPadding );
                iLedPanel.Slider.CurrentSet += new Slider.OnCurrentSetDelegate( OnLedSliderCurrentSet );
            }

            Controls.Add(iBacklightPanel);
            Controls.Add(iLedPanel);
        }
        /**************************************************************/
        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar lSideBars1 = GetSideBar(1);
            lSideBars1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            lSideBars1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            lSideBars1.LayoutControls();
        }
        #endregion

        #region Event handlers
        /**************************************************************/
        /// <summary>
        /// Event listener when the backlight slider has been set
        /// Update the screen brightness
        /// </summary>
        /**************************************************************/
        private void OnBacklightSliderCurrentSet( int aValue )
        {
            // Applies at once each time the slider is set. It is persisted only in OnLeaveScreen.
            Brightness.Current.Set( BrightnessSetting.Backlight, aValue );
        }
        /**************************************************************/
        /// <summary>
        /// Event listener when the LED slider has been set.
        /// Update the LED brightness
        /// </summary>
        /**************************************************************/
        private void OnLedSliderCurrentSet( int aValue )
        {
            Brightness.Current.Set( BrightnessSetting.Led, aValue );
        }
        /**************************************************************/
        #endregion
    }
}
