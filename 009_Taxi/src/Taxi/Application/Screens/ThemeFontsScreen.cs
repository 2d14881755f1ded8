/*
 * Lets the user preview and save the list text size. The size is held in a working field seeded
 * from the saved setting. The increase and decrease buttons step it by the device's adjustment and
 * re-font a sample list, and Save writes it through the data source before going back. Leaving the
 * screen resets the working size and the sample font from the setting, so unsaved steps are
 * dropped.
 */
using System.Drawing;

using Zaltelio.Taxi.UI.CommonScreens;

using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Settings;

using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Themes;


namespace Zaltelio.Taxi.Application
{
    internal class ThemeFontsScreen
        : BaseTaxiScreen
    {
        private double iListFontSize;

        private ListView iSampleList;


        public ThemeFontsScreen()
            : base("ThemeFontsScreen", "WindowHierarchy.ThemeFonts")
        {
            iListFontSize = UserInterfaceSettings.ListTextSize;
            BaseInitialise(false);
            iSampleList.DataSource = new FontSampleDataSource();
        }


        public override void OnLeaveScreen()
        {
            // Discards any unsaved stepping, so the next visit starts from the value held in the
            // settings.
            iListFontSize = UserInterfaceSettings.ListTextSize;
            UpdateListFont();

            base.OnLeaveScreen();
        }

        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            iSampleList = new ListView();

            int aPadding = aScreen.ControlSpacing;
            aMainRect.Inflate(-aPadding, -aPadding);
            iSampleList.Bounds = aMainRect;

            iSampleList.Header.Columns.Add("FontSampleList.Header.Sample", 100, Alignment.MiddleLeft);

            Controls.Add(iSampleList);
        }

        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar aSideBar1 = GetSideBar(1);
            SideBar aSideBar2 = GetSideBar(2);
            aSideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            aSideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            aSideBar1.AddGraphicButton("SaveButton", OnSaveButtonClicked);

            aSideBar2.AddGraphicButton("ThemeFontsScreen.IncreaseButton", OnIncreaseButtonClicked);
            aSideBar2.AddGraphicButton("ThemeFontsScreen.DecreaseButton", OnDecreaseButtonClicked);

            aSideBar1.LayoutControls();
            aSideBar2.LayoutControls();
        }


        private void UpdateListFont()
        {
            // The size is kept as a double but the font factory takes a float, so it is narrowed
            // here.
            iSampleList.Font = FontFactory.CreateFont((float)iListFontSize, FontStyle.Regular);
            iSampleList.Refresh();
        }

        private void OnSaveButtonClicked()
        {
            TaxiDataSource.Current.SetListTextSize(iListFontSize);
            OnBackButtonClicked();
        }

        private void OnIncreaseButtonClicked()
        {
            // The bound is checked before stepping, so the size can exceed the maximum by up to
            // one adjustment; for example, with a maximum of 20, a step of 2 and a size of 19, the
            // result is 21. The decrease button behaves the same way at the minimum.
            if (iListFontSize < Device.Current.MaximumFontSize)
            {
                iListFontSize += Device.Current.FontSizeAdjustment;
                UpdateListFont();
            }
        }

        private void OnDecreaseButtonClicked()
        {
            if (iListFontSize > Device.Current.MinimumFontSize)
            {
                iListFontSize -= Device.Current.FontSizeAdjustment;
                UpdateListFont();
            }
        }
    }
}
