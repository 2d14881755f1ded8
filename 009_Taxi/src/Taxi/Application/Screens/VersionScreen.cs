/*
 * Shows device version details in a scrolling panel, rebuilt each time the screen is entered.
 * GetVersionInfoText asks the device for a fixed sequence of categories. VersionLine turns each
 * non-empty value into a translated label followed by the value. The panel is told not to
 * translate the message again, because the labels are already looked up in the locale and the
 * values are device text.
 */
using System;
using System.Drawing;

using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Controls;

using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Application
{
    internal class VersionScreen
        : BaseTaxiScreen
    {
        private ScrollingTextPanel iInfoPanel;


        public VersionScreen()
            : base("VersionScreen", "VersionScreen.Title")
        {
            BaseInitialise(false);
        }


        public override void OnEnterScreen()
        {
            base.OnEnterScreen();

            // Rebuilding on each entry uses whatever the device reports at that moment; the scroll
            // is then started on the new text.
            iInfoPanel.Message = GetVersionInfoText();
            iInfoPanel.ScrollStart();
        }

        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            iInfoPanel = new ScrollingTextPanel();
            int aPadding = aScreen.ControlSpacing;
            aMainRect.Inflate(-aPadding, -aPadding);
            iInfoPanel.Bounds = aMainRect;
            iInfoPanel.Title = "VersionScreen.Info";
            iInfoPanel.TranslateMessage = false;
            iInfoPanel.HeaderMargin = 5;
            iInfoPanel.FrameThickness = 1;

            Controls.Add(iInfoPanel);
        }

        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar aSideBar1 = GetSideBar(1);
            aSideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            aSideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            aSideBar1.LayoutControls();
        }


        private String GetVersionInfoText()
        {
            // Add the version information to the info panel
            string aVersionString = VersionLine("SoftwareVersion");
            // This order is the display order, and a category adds a line only when the device
            // returns a value for it.
            aVersionString += VersionLine("HardwareSerialNumber");
            aVersionString += VersionLine("HardwareRevision");
            aVersionString += VersionLine("KernelLoaderVersion");
            aVersionString += VersionLine("KernelBaseportVersion");
            aVersionString += VersionLine("KernelWorkspaceVersion");
            aVersionString += VersionLine("BiosVersion");
            aVersionString += VersionLine("FirmwareVersion");
            aVersionString += VersionLine("ModelAndManufacturer");
            aVersionString += VersionLine("Modem");
            aVersionString += VersionLine("ModemFlexVersion");
            aVersionString += VersionLine("ModemImei");
            aVersionString += VersionLine("OsVersion");
            aVersionString += VersionLine("UniqueId");

            return aVersionString;
        }

        private string VersionLine(string aCategory)
        {
            string aValueString = Device.Current.GetVersionString(aCategory);
            // A null or empty value yields an empty string, so a missing category adds nothing; if
            // every category is missing, the panel message is empty.
            if (string.IsNullOrEmpty(aValueString))
            {
                // Omit category if no value exists
                return string.Empty; 
            }

            // The label key is the category with a VersionScreen. prefix; for example, BiosVersion
            // looks up VersionScreen.BiosVersion, and the line becomes that label, a space, the
            // value and a newline.
            string aLabelString = Locale.Current.Translations["VersionScreen." + aCategory];
            return string.Format("{0} {1}\n", aLabelString, aValueString);
        }
    }
}
