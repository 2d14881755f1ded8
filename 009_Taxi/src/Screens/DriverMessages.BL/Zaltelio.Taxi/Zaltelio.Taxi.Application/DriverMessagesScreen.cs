using System.Drawing;
using Zaltelio.Locales;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.Data;
using Zaltelio.Comms;
using Zaltelio.Taxi.Data.DriverMessages;
using Zaltelio.UI.Controls;
using Zaltelio.Devices;
using Zaltelio.Taxi.UI.Controls;

namespace Zaltelio.Taxi.Application
{
    internal class DriverMessagesScreen : BaseTaxiScreen
    {
        // Controls
        DriverMsgsKeypadView messageKeypadView;
        ListView messagesList;
        
        // Required for correct layout
        SideBar iDynamicSideBar;

        private GraphicButton iToggleButton;
        GraphicButton iScrollUpButton;
        GraphicButton iScrollDownButton;

        private short iEnteredMessageNumber;
        private bool iShowMessagesList = true;

        public DriverMessagesScreen()
            : base("DriverMessagesScreen", "WindowHierarchy.DriverMessages")
        {
            // ShowMessagesList below dereferences the toggle button, list and keypad, which are
            // only assigned in InitialiseScreen and InitialiseSidebars, so this initialisation
            // must have run first.
            BaseInitialise(true);
            // Applies the starting state: list shown, keypad hidden, toggle themed to offer the
            // keypad.
            ShowMessagesList();

            messagesList.DataSource = TaxiDataSource.Current.DriverMessages;
            TaxiDataSource.Current.DriverMessages.RegisterInterface(messagesList);
        }

        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            // For example, a 480 pixel high screen gives 480 / 16 + 2 = 32.
            float largeFontSize = (aScreen.Height / 16f) + 2f;

            if (aScreen.IsPortrait)
            {
                // Integer division, so an 800 pixel high portrait screen gives 40 and any
                // remainder is dropped.
                largeFontSize = aScreen.Height / 20; // Smaller to fit on screen in portrait 
            }

            messageKeypadView = new DriverMsgsKeypadView(aScreen);
            messagesList = new ListView();

            int borderSize = aScreen.ControlSpacing;
            aMainRect.Inflate(-borderSize, -borderSize);

            Rectangle commonLayout = aMainRect;
            
            // If scroll buttons in 1 sidebar increase width of the 
            // control to fit underneath the sidebar.
            if (aScreen.UseScrollTopAndBottom)
            {
                // Only the keypad is widened; the list keeps the original rectangle.
                commonLayout.Width += aScreen.SideBarWidth;
            }

            // Setup another keypad using this layout.
            messageKeypadView.Bounds = commonLayout;
            messageKeypadView.KeypadFont = FontFactory.CreateFont(largeFontSize, FontStyle.Regular);        
            messageKeypadView.MessageNumberChanged += messageKeypadView_MessageNumberChanged;
            // Hidden until the toggle switches away from the list; ShowMessagesList owns
            // visibility from here on.
            messageKeypadView.Visible = false;

            // Setup the list.
            messagesList.Bounds = aMainRect;
            // These are arbritary values which work for touch reliably.
            messagesList.Header.Columns.Add("DriverMessagesList.Header.Number", 17, Alignment.Centre);
            // The two column widths add up to 100.
            messagesList.Header.Columns.Add("DriverMessagesList.Header.Message", 83, Alignment.Centre);
            
            Controls.Add(messageKeypadView);
            Controls.Add(messagesList);
        }

        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            // Typical sidebar one is there just to navigate so we'll use that for common controls
            // that don't need reseting
            SideBar commonButtonsSideBar = GetSideBar(1);
            iDynamicSideBar = GetSideBar(2);

            // Add mini buttons to the common bar
            commonButtonsSideBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            commonButtonsSideBar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            iToggleButton = commonButtonsSideBar.AddGraphicButton("DriverMessagesScreen.KeypadButton", OnToggleButtonClicked);

            // The up and down fields are only assigned in this branch, and ShowMessagesList uses a
            // null up button to tell which layout is active. Send goes on the dynamic bar here but
            // on the common bar in the other layout.
            if (!aScreen.UseScrollTopAndBottom)
            {
                iScrollUpButton = iDynamicSideBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                iDynamicSideBar.AddGraphicButton("SendButton", OnSendButtonClicked);
                iScrollDownButton = iDynamicSideBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
            }
            else
            {
                commonButtonsSideBar.AddGraphicButton("SendButton", OnSendButtonClicked);
                iDynamicSideBar.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
                iDynamicSideBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                iDynamicSideBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
                iDynamicSideBar.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
            }
            // We have to layout both separately as they are separate sidebars
            commonButtonsSideBar.LayoutControls();
            // Both bars have to be laid out separately.
            iDynamicSideBar.LayoutControls();
        }

        private void ShowMessagesList()
        {
            iToggleButton.Theme = iShowMessagesList ?
                "DriverMessagesScreen.KeypadButton" : "DriverMessagesScreen.ListButton";

            // Only screens with more space have the buttons at the top and bottom
            // and in these cases the iDynamicSideBar is filled buttons filled with 
            // buttons. Therfore toggle these buttons visibilty instead.
            if (iScrollUpButton != null) 
            {
                // The down button is always assigned together with the up button, so it needs no
                // separate null check.
                iScrollUpButton.Visible = iShowMessagesList;
                iScrollDownButton.Visible = iShowMessagesList;
                // If not forced the sidebar doesn't re-layout as it seems to
                // retain a reference to the buttons
                iDynamicSideBar.LayoutControls(); 
            }
            else // there are no buttons on the sidebar so toggle bar visibilty instead
            {
                // In this layout the dynamic bar holds only scroll buttons, so the whole bar is
                // hidden with the list.
                iDynamicSideBar.Visible = iShowMessagesList;
            }            
            
            messagesList.Visible = iShowMessagesList;
            messageKeypadView.Visible = !iShowMessagesList;            
            
            // Repaints so the visibility changes appear at once.
            Refresh();                      
        }

        #region ButtonClicks

        private void OnScrollTopButtonClicked()
        {
            messagesList.ScrollStart();
        }

        private void OnScrollUpButtonClicked()
        {
            messagesList.PageUp();
        }

        private void OnScrollDownButtonClicked()
        {
            messagesList.PageDown();
        }

        private void OnScrollBottomButtonClicked()
        {            
            messagesList.ScrollEnd();          
        }

        private void OnToggleButtonClicked()
        {
            iShowMessagesList = !iShowMessagesList;
            // ShowMessagesList is the only place that applies the flag.
            ShowMessagesList();
        }

        private void OnSendButtonClicked()
        {
            // Sends the last number entered on the keypad, or 0 if nothing has been entered,
            // whichever view is showing.
            TaxiDataSource.Current.ExecuteDriverMessage(iEnteredMessageNumber);
        }

        #endregion


        #region Events

        void messageKeypadView_MessageNumberChanged(int messageNumber)
        {
            iEnteredMessageNumber = (short)messageNumber;
            // The keypad view shows the message row selected for the entered number.
            messageKeypadView.DataSource = TaxiDataSource.Current.DriverMessages.SelectDriverMessage(iEnteredMessageNumber);
        }
        #endregion      
    }
}
