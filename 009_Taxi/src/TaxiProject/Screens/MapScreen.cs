using System;
using System.Drawing;

using Zaltelio.Core.Gps;

using Zaltelio.OperatingSystems;

using Zaltelio.Devices;

using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Theming;

using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.MapConfig;

using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.Taxi.Application
{
    /// <summary>
    /// Screen that hosts the shared MapControl and tracks one navigation at a time. iDestination
    /// and iNavigating hold that state, and StopNavigation clears both.
    /// </summary>
    class MapScreen : BaseTaxiScreen
    {
        #region Member Variables
        /// <summary>
        /// One-shot timer, 3000 ms. It restores the normal window title after ShowTemporaryTitle.
        /// </summary>
        private ZaltelioTimer iMessageTimer;         // Temporarily flash titles.

        /// <summary>
        /// MapPoint.Invalid means no destination. AcceptDestination sends whatever is stored here.
        /// </summary>
        private MapPoint iDestination = MapPoint.Invalid;   // Requested navigation destination.
        private bool iNavigating = false;                   // Is the system currently navigating?
        private bool iDemonstrationMode = false;            // Is the system in demonstration mode?

        private ScrollingTextPanel iErrorLabel = null;
        private GraphicButton iNavigateButton;
        #endregion

        #region Construction
        /// <summary>
        /// Construct a new map screen instance.
        /// </summary>
        public MapScreen()
            : base("MapScreen", "WindowHierarchy.Map")
        {
            BaseInitialise(true);

            // Create the temporary title timer
            iMessageTimer = OpSystem.Current.CreateUiTimer(MessageTimer_Tick, 3000);

            // No current navigations.
            iNavigating = false;

            // Register to get notified of changes to the map config.
            TaxiDataSource.Current.MapConfig.MapConfigChanged += new MapConfigDataSource.MapConfigChangedDelegate(OnMapConfigChanged);

            // Hook up to map events.
            if (MapControl.Instance != null)
            {
                // MapControl.Instance may be null, so every map call in this class checks it
                // first.
                MapControl.Instance.OffRoute += new OnOffRouteDelegate(Map_OffRoute);
                MapControl.Instance.AtDestination += new OnAtDestinationDelegate(Map_AtDestination);
                MapControl.Instance.NavigateDestinationSet += new OnNavigateDestinationSetDelegate(Map_NavigateDestinationSet);
                MapControl.Instance.RouteCalculated += new OnRouteCalculatedDelegate(Map_RouteCalculated);

                if (!MapControl.Instance.CreatedSuccessfully)
                {
                    // This dereferences iErrorLabel, which InitialiseScreen creates, so it must
                    // stay after BaseInitialise(true).
                    SetNavigationError(MapControl.Instance.CreationErrorText);
                }
            }
        }
        #endregion

        #region Screen Management
            
        /// <summary>
        /// Initialises the screen.
        /// </summary>
        /// <param name="aScreen">A <see cref="ScreenLogistics"/> instance detailing the screen's resolution type, size and other characteristics.</param>
        /// <param name="aMainRect">The main working area rectangle.</param>
        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            // Create the navigation error label (initially invisible)
            iErrorLabel = new ScrollingTextPanel();
            int lControlSpacing = aScreen.ControlSpacing;
            // A negative inflate shrinks every side, and aMainRect is passed by ref, so the caller
            // sees the smaller rectangle too. With spacing 4, (0,0,200,100) becomes (4,4,192,92).
            aMainRect.Inflate(-lControlSpacing, -lControlSpacing);
            iErrorLabel.Bounds = aMainRect;
            iErrorLabel.TranslateTitle = true;
            iErrorLabel.Title = "MapScreen.Error";
            iErrorLabel.WrappingMode = Wrapping.WordWrap;
            iErrorLabel.TitleAlignment = Alignment.TopLeft;
            iErrorLabel.HeaderMargin = 3;
            iErrorLabel.FrameThickness = 1;
            // The panel stays hidden until SetNavigationError shows it.
            iErrorLabel.Visible = false;
            this.Controls.Add(iErrorLabel);
        }        

        /// <summary>
        /// Initialises the sidebars.
        /// </summary>
        /// <param name="aScreen">A <see cref="ScreenLogistics"/> instance detailing the screen's resolution type, size and other characteristics.</param>
        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar lSideBar = GetSideBar(SideBars.Left1);
            lSideBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            lSideBar.AddGraphicButton("MiniBackButton", this.OnBackButtonClicked);
            // A reference is kept so DisplayStandard and DisplayNavigating can swap the button
            // between navigate and cancel.
            iNavigateButton = lSideBar.AddGraphicButton("MiniNavigateButton", OnNavigateButtonClicked);
            // Portrait puts every button on one sidebar. Landscape moves zoom and config to a
            // second sidebar, which needs its own layout pass.
            if (aScreen.IsPortrait)
            {
                lSideBar.AddGraphicButton("MapZoomInButton", ZoomIn);
                lSideBar.AddGraphicButton("MapZoomOutButton", ZoomOut);
                lSideBar.AddGraphicButton("MapConfigButton", ChangeConfig);
            }
            else
            {
                SideBar lSideBar2 = GetSideBar(SideBars.Left2);
                lSideBar2.AddGraphicButton("MapZoomInButton", ZoomIn);
                lSideBar2.AddGraphicButton("MapZoomOutButton", ZoomOut);
                lSideBar2.AddGraphicButton("MapConfigButton", ChangeConfig);
                lSideBar2.LayoutControls();
            }
            lSideBar.LayoutControls();
        }

        /// <summary>
        /// Display standard controls.
        /// </summary>
        private void DisplayStandard()
        {
            iNavigateButton.Theme = "MiniNavigateButton";
        }

        /// <summary>
        /// Display navigation controls.
        /// </summary>
        private void DisplayNavigating()
        {
            iNavigateButton.Theme = "MapNavigateCancelButton";
        }

        /// <summary>
        /// Sets a navigation error to display to the user.
        /// </summary>
        /// <param name="aNavigationError">Error information.</param>
        public void SetNavigationError(string aNavigationError)
        {
            // The message is set before the panel becomes visible, so it never shows stale text.
            iErrorLabel.Message = aNavigationError;
            iErrorLabel.Visible = true;
        }

        /// <summary>
        /// Navigate to a destination.
        /// </summary>
        public void Navigate()
        {
            // The same button toggles: while navigating, it asks to cancel instead of choosing a
            // new destination.
            if (iNavigating)
            {
                ConfirmCancelNavigation();
            }
            else
            {
                TaxiDataSource.Current.WindowManager.BringToFront("NavigateScreen");
            }
        }

        /// <summary>
        /// Zoom the screen in.
        /// </summary>
        public void ZoomIn()
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.ZoomIn();
            }
        }

        /// <summary>
        /// Zoom the screen out.
        /// </summary>
        public void ZoomOut()
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.ZoomOut();
            }
        }

        /// <summary>
        /// Brings up the config screen to allow the map to be configured.
        /// </summary>
        public void ChangeConfig()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("ConfigMapScreen");
        }

        /// <summary>
        /// Confirm that the user wants to cancel navigation.
        /// </summary>
        public void ConfirmCancelNavigation()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("CancelNavigationScreen");
        }

        /// <summary>
        /// Confirm navigation to a destination point.
        /// </summary>
        /// <param name="aPoint">Desination point.</param>
        public void ConfirmDestination(MapPoint aPoint)
        {
            // Invalid points are ignored without any feedback. The destination is stored only
            // after the map is locked to it and marked.
            if (MapControl.Instance != null && aPoint.Valid)
            {
                MapControl.Instance.LockMapTo(aPoint.LongitudeMilliArcSeconds, aPoint.LatitudeMilliArcSeconds);
                MapControl.Instance.DisplayMapIcon(MapControl.MapIconType.Destination, aPoint.LongitudeMilliArcSeconds, aPoint.LatitudeMilliArcSeconds);
                iDestination = aPoint;
                TaxiDataSource.Current.WindowManager.BringToFront("ConfirmNavigationScreen");
            }
        }

        /// <summary>
        /// Accept a destination going forward.
        /// </summary>
        public void AcceptDestination()
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.SetDestination(iDestination.LongitudeMilliArcSeconds, iDestination.LatitudeMilliArcSeconds);
                // This is set before the map confirms anything. Map_NavigateDestinationSet or
                // Map_RouteCalculated may clear it again.
                iNavigating = true;
            }
        }

        /// <summary>
        /// Refuse a destination.
        /// </summary>
        public void DeclineDestination()
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.RemoveMapIcon(MapControl.MapIconType.Destination);
                // The map relocks to the vehicle only with a current GPS fix; otherwise it stays
                // where it is.
                if (TaxiDataSource.Current.CurrentGpsAvailable)
                {
                    MapControl.Instance.LockToVehicle();
                }
            }
            StopNavigation();
        }

        /// <summary>
        /// Cancel the navigation process.
        /// </summary>
        public void CancelNavigation()
        {
            StopNavigation();
        }

        /// <summary>
        /// Sets whether the map is orientated north or towards the direction of travel.
        /// </summary>
        /// <param name="aValue">Should the map be oriated North?</param>
        private void SetOrientatedNorth(bool aValue)
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.SetOrientatedNorth(aValue);
            }
        }

        /// <summary>
        /// Is the map orientated north or towards the direction of travel?
        /// </summary>
        /// <returns><code>true</code> if the map is orientated North.</returns>
        private bool IsOrientatedNorth()
        {
            if (MapControl.Instance != null)
            {
                return MapControl.Instance.IsOrientatedNorth();
            }
            return false;
        }

        /// <summary>
        /// Controls whether the map is displayed flat or in 3d.
        /// </summary>
        /// <param name="aValue">Should the map be displayed in 3d?</param>
        private void Set3dView(bool aValue)
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.Set3dView(aValue);
            }
        }

        /// <summary>
        /// Lock the map to the vehicle icon.
        /// </summary>
        private void LockToVehicle()
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.LockToVehicle();
            }
        }

        /// <summary>
        /// Show a temporary title to indicate the last screen action.
        /// </summary>
        /// <param name="aTitle">Title to show.</param>
        /// <param name="aTranslate">Translate the title?</param>
        private void ShowTemporaryTitle(string aTitle, bool aTranslate)
        {
            // The default title key is restored first, so MessageTimer_Tick brings back the plain
            // map title rather than an earlier ChangeTitle text.
            this.Title = "WindowHierarchy.Map";
            // On a hidden screen, the title is only reset; nothing is shown and the timer is not
            // started.
            if (this.Visible)
            {
                TaxiDataSource.Current.WindowManager.SetWindowTitle(aTitle, aTranslate);
                iMessageTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Stop the navigation process.
        /// </summary>
        private void StopNavigation()
        {
            // Local state is cleared before MapControl is told to stop, so handlers it raises see
            // navigation already ended.
            iDestination = MapPoint.Invalid;
            iNavigating = false;
            if (MapControl.Instance != null)
            {
                MapControl.Instance.StopNavigation();
            }
            DisplayStandard();
            // The screen and the map each need their own refresh after the button theme changes.
            this.Refresh();
            if (MapControl.Instance != null)
            {
                MapControl.Instance.Refresh();
            }
        }

        /// <summary>
        /// Processes the OffRoute event firing.
        /// </summary>
        private void Map_OffRoute()
        {
            this.ChangeTitle("MapScreen.RecalculatingRoute");
        }

        /// <summary>
        /// Processes the AtDestination event firing.
        /// </summary>
        private void Map_AtDestination()
        {
            // The title is shown before StopNavigation, which leaves the window title alone.
            this.ShowTemporaryTitle("MapScreen.ReachedDestination", true);
            StopNavigation();
        }

        /// <summary>
        /// Processes the NavigateDestinationSet event firing.
        /// </summary>
        private void Map_NavigateDestinationSet(bool aSuccess)
        {
            if (aSuccess)
            {
                iNavigating = true;
                this.ChangeTitle("MapScreen.CalculatingRoute");
                DisplayNavigating();
                this.Refresh();
            }
            else
            {
                if (MapControl.Instance != null)
                {
                    MapControl.Instance.RemoveMapIcon(MapControl.MapIconType.Destination);
                }

                iNavigating = false;
                // On failure, the pending destination icon is removed and the button goes back to
                // navigate.
                this.ShowTemporaryTitle("MapScreen.AddressNotFound", true);
                DisplayStandard();
                this.Refresh();
            }
        }

        /// <summary>
        /// Processes the RouteCalculated event firing.
        /// </summary>
        private void Map_RouteCalculated(bool aSuccess, bool aRecalculation)
        {
            if (MapControl.Instance != null)
            {
                // The destination icon is removed on both success and failure.
                MapControl.Instance.RemoveMapIcon(MapControl.MapIconType.Destination);
            }

            if (aSuccess)
            {
                iNavigating = true;
                this.ShowTemporaryTitle("MapScreen.CalculatedRoute", true);
            }
            else
            {
                iNavigating = false;
                this.ShowTemporaryTitle("MapScreen.CalculateRouteFailed", true);
                // Failure also clears iDestination through StopNavigation, so a new destination
                // must be chosen.
                StopNavigation();
            }
        }
        #endregion

        #region Form Events
        /// <summary>
        /// Called when the screen is brought to the front of the Z Order
        /// </summary>
        public override void OnBroughtToFront()
        {
            base.OnBroughtToFront();
            if (MapControl.Instance != null)
            {
                // Health is checked every time the screen comes forward. Config is applied before
                // the map is shown, so it appears with current settings.
                if (MapControl.Instance.CheckHealthy())
                {
                    ApplyConfig();
                    MapControl.Instance.ShowMap();
                }
                else
                {
                    // This shows the translation key as the message; nothing here translates it.
                    SetNavigationError("MapScreen.MapUnavailable");
                }
            }
        }

        /// <summary>
        /// Called when the screen is sent to the back of the Z Order
        /// </summary>
        public override void OnSentToBack()
        {
            // Stops a pending title restore so it cannot fire after the screen has left the front.
            iMessageTimer.Enabled = false;
            base.OnSentToBack();
            if (MapControl.Instance != null)
            {
                MapControl.Instance.HideMap();
            }
        }

        /// <summary>
        /// Called when the theme changes
        /// </summary>
        protected override void OnThemeChanged()
        {
            base.OnThemeChanged();
            if (MapControl.Instance != null)
            {
                // The current theme decides between the night and day map on every theme change.
                if (Zaltelio.UI.Theming.Theme.Current.NightMap)
                {
                    MapControl.Instance.SetNightMap();
                }
                else
                {
                    MapControl.Instance.SetDayMap();
                }
            }
        }
        #endregion       

        #region Mouse Events
        /// <summary>
        /// Event raised when the mouse left button is pressed down.
        /// </summary>
        /// <param name="aScreenX">Current X screen location of the mouse.</param>
        /// <param name="aScreenY">Current Y screen location of the mouse.</param>
        protected override void OnLeftMouseDown(
            int aScreenX,
            int aScreenY)
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.OnMapMouseDown(aScreenX, aScreenY);
            }
        }

        /// <summary>
        /// Event raised when the mouse left button is released.
        /// </summary>
        /// <param name="aScreenX">Current X screen location of the mouse.</param>
        /// <param name="aScreenY">Current Y screen location of the mouse.</param>
        protected override void OnLeftMouseUp(
            int aScreenX,
            int aScreenY)
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.OnMapMouseUp(aScreenX, aScreenY);
            }
        }

        /// <summary>
        /// Event raised when the mouse is moved.
        /// </summary>
        /// <param name="aScreenX">Current X screen location of the mouse.</param>
        /// <param name="aScreenY">Current Y screen location of the mouse.</param>
        protected override void OnMouseMove(
            int aScreenX,
            int aScreenY)
        {
            if (MapControl.Instance != null)
            {
                MapControl.Instance.OnMapMouseMove(aScreenX, aScreenY);
            }
        }
        #endregion

        #region Event Handlers
        private void OnNavigateButtonClicked()
        {
            Navigate();
        }

        private void MessageTimer_Tick(object sender, EventArgs e)
        {
            // The timer disables itself, so each ShowTemporaryTitle gives exactly one restore.
            iMessageTimer.Enabled = false;
            if (this.Visible)
            {
                TaxiDataSource.Current.WindowManager.SetWindowTitle(this.Title, true);
            }
        }

        private void OnMapConfigChanged()
        {
            if (MapControl.Instance == null)
            {
                return;
            }

            ApplyConfig();

            // The demonstration is started on every config change while it is selected. It is
            // stopped only if this screen started it, as tracked by iDemonstrationMode.
            if (TaxiDataSource.Current.MapConfig.DemoSelected)
            {
                MapControl.Instance.StartDemonstration();
                iDemonstrationMode = true;
            }
            else if (iDemonstrationMode)
            {
                MapControl.Instance.StopDemonstration();
                iDemonstrationMode = false;
            }
        }

        /// <summary>
        /// Dereferences MapControl.Instance without a check; both callers test it for null first.
        /// </summary>
        private void ApplyConfig()
        {
            MapConfigDataSource lMapConfig = TaxiDataSource.Current.MapConfig;
            MapControl.Instance.SetMapConfig
                (lMapConfig.LockToVehicle, lMapConfig.OrientNorth, lMapConfig.View3d, lMapConfig.ShowEta, lMapConfig.ShowNextTurn);
        }
        #endregion
    }
}
