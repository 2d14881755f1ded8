/*
 * Tests a Bluetooth headset connection. It shows a connecting message, then success or failure
 * with an OK button. The screen closes either when OK is pressed or when Answered is called.
 * Closing stops the headset ringing, hides the screen and, only after a successful connection,
 * brings the settings screen to front.
 */
using System.Drawing;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Application
{
    internal class BluetoothHeadsetTestScreen : BluetoothTestScreen
    {
        #region Fields...
        private Label       iMessage;
        private GraphicButton iOkButton;
        private bool        iConnected = false;
        #endregion

        public BluetoothHeadsetTestScreen() : base("BluetoothHeadsetTestScreen", "BluetoothHeadsetTestScreen.Title")
        {
            InitializeComponent();
        }

        public override void Connected()
        {
            UpdateLabel("Bluetooth.ConnectSuccess");
            ShowCloseButton();
            iConnected = true;
        }
        
        public override void ConnectionFailed()
        {
            UpdateLabel("Bluetooth.ConnectFailure");
            ShowCloseButton();
        }

        public void Answered()
        {
            Close();
        }
            
        public override void OnEnterScreen()
        {
            base.OnEnterScreen();
            HideCloseButton();
            UpdateLabel("Bluetooth.Connecting");
        }
        
        /// <summary>
        /// The button sits ControlPadding above the bottom edge but never lower than half the
        /// height. For example, a height of 600 with padding 10 gives 460, which is capped to 300,
        /// and the message fills the area above it.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics lScreen = Device.Current.ScreenLogistics;
            float lFontSize = 28;
            int lButtonSize = 130;
            
            if (lScreen.IsPortrait == true)
            {
                lFontSize = lScreen.Height * 9 / 160;
            }
            else
            {
                lFontSize = (lScreen.Height + 40) / 18;
            }
            
            int lButtonTop = Height - lButtonSize - lScreen.ControlPadding;
            if (lButtonTop > (Height / 2))
            {
                lButtonTop = Height / 2;
            }

            iMessage   = new Label();
            iOkButton  = new GraphicButton();
            
            //
            // iMessage
            //
            iMessage.Location       = new Point(0, 0);
            iMessage.Size           = new Size(Width, lButtonTop);
            iMessage.Font           = Zaltelio.UI.Drawing.FontFactory.CreateFont(lFontSize);
            iMessage.TextAlignment  = Zaltelio.UI.Drawing.Painting.Alignment.Center;
            
            //
            // iOkButton
            //
            iOkButton.Theme       = "YesButton";
            iOkButton.Location    = new Point((Width - lButtonSize) / 2, lButtonTop);
            iOkButton.Size        = new Size(lButtonSize, lButtonSize);
            iOkButton.FrameThickness = 0;
            iOkButton.CornerArcSize = 0;
            iOkButton.FillCentre = false;
            iOkButton.ButtonClicked += OnOkButtonClicked;
            
            //
            // Add Controls
            //
            Controls.Add(iMessage);
            Controls.Add(iOkButton);
        }

        private void UpdateLabel(string aText)
        {
            iMessage.Text = aText;
            Refresh();
        }

        private void ShowCloseButton()
        {
            iOkButton.Visible = true;
            Refresh();
        }

        private void HideCloseButton()
        {
            iOkButton.Visible = false;
            Refresh();
        }

        private void Close()
        {
            // Ringing is stopped on every close, whether it came from OK or from Answered.
            TaxiDataSource.Current.StopRingingBluetoothHeadset();
            Visible = false;
            if (iConnected == true)
            {
                iConnected = false;
                Data.TaxiDataSource.Current.WindowManager.BringToFront("SettingsScreen", false);
            }
        }
        
        #region Button events
        /**************************************************************/
        private void OnOkButtonClicked()
        {
            Close();
        }
        /**************************************************************/
        #endregion
    }
}
