/*
 * Shows zone information either as a ListView or as a ZonesGrid. The choice is made once in
 * InitialiseScreen from the orientation, the width and the configured layout, so only one of
 * iZonesList and iZonesGrid is set, and the scroll handlers check both. Both views bind to
 * TaxiDataSource.Current.ZoneInformation. A shortcut toolbar sits below them, and when the
 * shortcuts change the view is shortened to end above it. Sidebar buttons go home or back, open
 * ZonesSortScreen, call ExecutePlot and scroll; the sort button can be disabled while the meter is
 * on.
 */
using System;
using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Taxi.Data.Commands;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Parameters;
using Alignment = Zaltelio.UI.Drawing.Painting.Alignment;
using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.Taxi.Application
{
    class ZonesScreen : BaseTaxiScreen
    {
        #region Private data

        /// <summary>
        /// The area the grid may use; it is kept so the grid can be fitted again after a toolbar
        /// change.
        /// </summary>
        private Rectangle iGridRectangle;
        private ZonesGrid iZonesGrid;
        private ListView iZonesList;
        private GraphicButton iSortButton;
        private ShortcutBar iToolbar;

        #endregion
        #region Constructor

        public ZonesScreen() : base("ZonesScreen", "WindowHierarchy.Zones")
        {
            // Subscribed before BaseInitialise, so a meter change from then on reaches the
            // sort-button handler.
            TaxiDataSource.Current.MeterData.MeterOnOff += new MeterData.OnMeterOnOffDelegate(MeterData_MeterOnOff);
            // iToolbar is assigned only in InitialiseScreen, so the shortcut subscription below
            // happens only if that has already run.
            BaseInitialise(true);

            // Register the screen for changes to the shortcuts.
            if (iToolbar != null)
            {
                TaxiDataSource.Current.Shortcuts.ShortcutsChanged += new ShortcutDataSource.ShortcutsChangedDelegate(OnShortcutsChanged);
            }
        }

        #endregion
        #region Public members

        /// <summary>
        /// Columns 4 and 5 are the two configured time columns. The count check makes sure both
        /// exist, and nothing happens in grid layout, where iZonesList is null.
        /// </summary>
        public void RefreshAdvancedBookingTimes()
        {
            // If it exists update the Time columns with current parameter info
            if (iZonesList != null && iZonesList.Header.Columns.Count > 5)
            {
                iZonesList.Header.Columns[4].Text = Configuration.Current.Misc.ZoneCol3Time.ToString();
                iZonesList.Header.Columns[5].Text = Configuration.Current.Misc.ZoneCol4Time.ToString();
                iZonesList.Invalidate();
            }
        }
        #endregion
        #region TableDataSource stuff

        /// <summary>
        /// The toolbar takes its space from aMainRect by ref before the spacing inset, so the list
        /// or grid fills what is left above it.
        /// </summary>
        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            // Ok now initialise all the rest of the components.
            iToolbar = ShortcutBar.CreateShortcutBar(ref aMainRect, Name);
            int spacing = aScreen.ControlSpacing;
            aMainRect.Inflate(-spacing, -spacing);

            // A list is used in portrait, when the screen is under 500 pixels wide, or when the
            // layout is AlwaysUseList; an 800-wide landscape screen gets the grid unless that
            // option is set.
            if (aScreen.IsPortrait || aScreen.Width < 500 || Configuration.Current.Misc.ZoneDisplayLayout == ZoneDisplayLayout.AlwaysUseList)
            {
                // Construct the widgets needed for the zoneslist.
                // ZonesList.
                iZonesList = new ListView();
                iZonesList.Bounds = aMainRect;
                // With wrap-around, paging past the last row returns to the top.
                iZonesList.ScrollWrapAround = true;

                // Add the columns for viewing.
                //ZoneNo | Zone name | Cars | Jobs
                iZonesList.Header.Columns.Add("ZonesList.Header.ZoneNumber", 13, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);
                iZonesList.Header.Columns.Add("ZonesList.Header.ZoneName", 35, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);
                iZonesList.Header.Columns.Add("ZonesList.Header.CarCount", 13, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);
                iZonesList.Header.Columns.Add("ZonesList.Header.JobCount", 13, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);
                // The six column widths add up to 100. The two time columns take their header text
                // from configuration, and RefreshAdvancedBookingTimes updates that text later.
                iZonesList.Header.Columns.Add(Configuration.Current.Misc.ZoneCol3Time.ToString(), 13, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft, false);
                iZonesList.Header.Columns.Add(Configuration.Current.Misc.ZoneCol4Time.ToString(), 13, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft, false);

                // Set as the datasource for viewing.
                iZonesList.DataSource = TaxiDataSource.Current.ZoneInformation;
                // Registering lets ZoneInformation tell the list about data changes.
                TaxiDataSource.Current.ZoneInformation.RegisterInterface(iZonesList);
            }
            else
            {
                // Grid.
                float fontSize = Math.Max(20f, aScreen.Height / 30f);
                // The font grows as Height/30 but never drops below 20. For example, a height of
                // 480 gives font 20 and padding 2.
                int padding = aScreen.Height / 240;
                
                iZonesGrid = new ZonesGrid();

                // Set-up look of grid and ensure it's visible.
                iZonesGrid.SuspendLayout();
                iZonesGrid.Font = FontFactory.CreateFont(fontSize , FontStyle.Regular);
                iZonesGrid.CornerArcSize = aScreen.IsPortrait ? 0 : 4;
                iZonesGrid.FrameThickness = 1;
                iZonesGrid.Padding = padding;
                iZonesGrid.ResumeLayout();

                iGridRectangle = aMainRect;
                // The grid is fitted to whole rows before its data source is set.
                ResizeZonesGridForWholeNumberOfRows();

                iZonesGrid.DataSource = TaxiDataSource.Current.ZoneInformation;
                TaxiDataSource.Current.ZoneInformation.RegisterInterface(iZonesGrid);
            }

            // Add the list to the screen for drawing.
            Controls.Add(iZonesGrid);
            Controls.Add(iZonesList);
            Controls.Add(iToolbar);
        }

        /// <summary>
        /// With scroll top/bottom, Send moves to the first sidebar to make room for four scroll
        /// buttons; otherwise the second sidebar holds up, Send and down.
        /// </summary>
        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar sideBar1 = GetSideBar(SideBarName.SideBar1);
            SideBar sideBar2 = GetSideBar(SideBarName.SideBar2);

            sideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            sideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            iSortButton = sideBar1.AddGraphicButton("ZonesScreen.SortButton", sortButton_ButtonClicked);

            if (!aScreen.UseScrollTopAndBottom)
            {
                sideBar2.AddGraphicButton("MiniScrollUpButton", scrollUpButton_ButtonClicked);
                sideBar2.AddGraphicButton("SendButton", sendButton_ButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollDownButton", scrollDownButton_ButtonClicked);
            }
            else
            {
                sideBar1.AddGraphicButton("SendButton", sendButton_ButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollTopButton", scrollTopButton_ButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollUpButton", scrollUpButton_ButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollDownButton", scrollDownButton_ButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollBottomButton", scrollBottomButton_ButtonClicked);
            }

            sideBar1.LayoutControls();
            sideBar2.LayoutControls();
        }
        #endregion
        #region Methods

        /// <summary>
        /// The height is rounded down to whole rows and the spare space is split above and below.
        /// For example, a height of 310 with a row height of 40 gives 280, seven rows, moved down
        /// by 15.
        /// </summary>
        private void ResizeZonesGridForWholeNumberOfRows()
        {
            // Adjust the grid so the height is a multiple of its row height.
            int gridHeight = iGridRectangle.Height;
            int proposedWholeRowedSize = (gridHeight / iZonesGrid.RowHeight) * iZonesGrid.RowHeight;

            iZonesGrid.Location = new Point(iGridRectangle.X, iGridRectangle.Y + ((gridHeight - proposedWholeRowedSize) / 2));
            iZonesGrid.Size = new Size(iGridRectangle.Width, proposedWholeRowedSize);
        }

        #endregion
        #region Event Handlers

        private void sortButton_ButtonClicked()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("ZonesSortScreen");
        }

        private void sendButton_ButtonClicked()
        {
            TaxiDataSource.Current.ExecutePlot();
        }

        /// <summary>
        /// The sort button is disabled while hired, and re-enabled when not, only when
        /// DoNotHideWhenHired is set and a meter is on the screen.
        /// </summary>
        private void MeterData_MeterOnOff(bool aMeterOn)
        {
            if (Configuration.Current.Meter.DoNotHideWhenHired)
            {
                if (GetMeter() != null && iSortButton != null)
                {
                    iSortButton.Enabled = !aMeterOn;
                }
            }
        }

        private void scrollTopButton_ButtonClicked()
        {
            if (iZonesList != null)
            {
                iZonesList.ScrollStart();
            }

            if (iZonesGrid != null)
            {
                iZonesGrid.ScrollStart();
            }
        }

        private void scrollUpButton_ButtonClicked()
        {
            if (iZonesList != null)
            {
                iZonesList.PageUp();
            }

            if (iZonesGrid != null)
            {
                iZonesGrid.PageUp();
            }
        }

        private void scrollDownButton_ButtonClicked()
        {
            if (iZonesList != null)
            {
                iZonesList.PageDown();
            }

            if (iZonesGrid != null)
            {
                iZonesGrid.PageDown();
            }
        }

        private void scrollBottomButton_ButtonClicked()
        {
            if (iZonesList != null)
            {
                iZonesList.ScrollEnd();
            }

            if (iZonesGrid != null)
            {
                iZonesGrid.ScrollEnd();
            }
        }

        /// <summary>
        /// The list or the grid is stretched or shrunk to end at the toolbar's new top less its
        /// padding. The return stops the grid branch in list layout; the grid instead trims its
        /// stored rectangle and is fitted to whole rows again.
        /// </summary>
        private void OnShortcutsChanged()
        {
            int toolbarTop = iToolbar.Update() - iToolbar.VerticalPadding;

            if (iZonesList != null)
            {
                iZonesList.Height = toolbarTop - iZonesList.Top;

                return;
            }

            iGridRectangle.Height = toolbarTop - iGridRectangle.Top;
            ResizeZonesGridForWholeNumberOfRows();
        }
    #endregion
    }
}
