/*
 * Tests a Bluetooth GPS connection. It shows a connecting message, then success or failure
 * together with an OK button, and displays the latest NMEA sentence found in the incoming data.
 * Received text is added to a buffer. Once the buffer holds a full line from a '$' to CR LF, that
 * line is shown and the buffer is emptied. OK hides the screen, and it brings the settings screen
 * to front only if the connection had succeeded.
 */
using System.Drawing;
using Zaltelio.UI.Controls;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Application
{
    internal class BluetoothGpsTestScreen : BluetoothTestScreen
    {
        #region Fields...
        private Label       iMessage;
        private Label       iGpsLabel;
        private GraphicButton iOkButton;
        /// <summary>
        /// Buffer for incoming text. It is emptied on entering the screen and after each extracted
        /// line.
        /// </summary>
        private string      iReceivedData = string.Empty;
        private bool        iConnected = false;
        #endregion

        public BluetoothGpsTestScreen() : base("BluetoothGpsTestScreen", "BluetoothGpsTestScreen.Title")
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

        public void ReceivedData( string aData )
        {
            iReceivedData += aData;
            string nmea;
            if (ExtractNmeaLine(out nmea))
            {
                // The whole buffer is reset, so anything received after the extracted line's CR LF
                // is dropped as well.
                iReceivedData = string.Empty;
                UpdateGpsLabel(nmea);
            }
        } 
            
        public override void OnEnterScreen()
        {
            base.OnEnterScreen();
            iReceivedData = string.Empty;
            HideCloseButton();
            UpdateLabel("Bluetooth.Connecting");
            UpdateGpsLabel(string.Empty);
        }
        
        /// <summary>
        /// Font sizes scale with screen height. In portrait, a height of 800 gives 800*9/160 = 45.
        /// In landscape, a height of 480 gives 520/18 = 28, with integer division.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics lScreen = Device.Current.ScreenLogistics;
            float lFontSize = 28;
            float lMinimumFontSize = 18;
            int lMessageLabelHeight = lScreen.Height / 10;
            int lButtonSize = 130;
            int lPadding = lScreen.ControlPadding;
            
            if (lScreen.IsPortrait == true)
            {
                lFontSize = lScreen.Height * 9 / 160;
                lMinimumFontSize = lScreen.Height * 3 / 80;
            }
            else
            {
                lFontSize = (lScreen.Height + 40) / 18;
                lMinimumFontSize = (lScreen.Height + 40) / 26;
            }

            int lMessageBoxHeight = (Height - lButtonSize - lMessageLabelHeight) / 5;
            int lGpsTop = Height - lMessageLabelHeight - lMessageBoxHeight;
            int lGpsHeight = lGpsTop - lButtonSize - lMessageBoxHeight;

            iMessage    = new Label();
            iGpsLabel   = new Label();
            iOkButton   = new GraphicButton();
            
            //
            // iMessage
            //
            iMessage.Location       = new Point(lPadding, lPadding);
            iMessage.Size           = new Size(Width - lPadding*2, lGpsHeight - lPadding*2);
            iMessage.Text           = string.Empty;
            iMessage.Font           = Zaltelio.UI.Drawing.FontFactory.CreateFont(lFontSize);
            iMessage.TextAlignment  = Zaltelio.UI.Drawing.Painting.Alignment.Center;
            
            //
            // iGpsLabel
            //
            iGpsLabel.Location          = new Point(lPadding, lGpsTop);
            iGpsLabel.Size              = new Size(Width - lPadding * 2, lMessageLabelHeight);
            iGpsLabel.Text              = string.Empty;
            iGpsLabel.Font              = Zaltelio.UI.Drawing.FontFactory.CreateFont(lMinimumFontSize);
            iGpsLabel.TextAlignment     = Zaltelio.UI.Drawing.Painting.Alignment.Left;
            iGpsLabel.WrappingMode      = Zaltelio.UI.Drawing.Painting.Wrapping.ExpandHeight;
            iGpsLabel.TranslateText     = false;
            iGpsLabel.CornerArcSize     = 5;
            iGpsLabel.FrameThickness    = 1;
            iGpsLabel.Margin            = 5;
            iGpsLabel.FillCentre        = true;
            
            //
            // iOkButton
            //
            iOkButton.Theme       = "YesButton";
            iOkButton.Location    = new Point((Width - lButtonSize) / 2, lGpsHeight);
            iOkButton.Size        = new Size(lButtonSize, lButtonSize);
            iOkButton.ButtonClicked += OnOkButtonClicked;
            
            //
            // Add Controls
            //
            Controls.Add(iMessage);
            Controls.Add(iGpsLabel);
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

        private void UpdateGpsLabel( string aNmea )
        {
            iGpsLabel.Text = aNmea;
            iGpsLabel.Refresh();
        }
        
        private void Close()
        {
            Visible = false;
            // iConnected is set only by Connected, so after a failed connection closing just hides
            // this screen.
            if (iConnected == true)
            {
                iConnected = false;
                Data.TaxiDataSource.Current.WindowManager.BringToFront("SettingsScreen", false);
            }
        }
        
        private bool ExtractNmeaLine( out string aNmeaLine )
        {
            aNmeaLine = string.Empty;
            // Text before the first '$' is ignored. For example, with "xx$GPGGA,1\r\n$GP", '$' is
            // at 2 and CR LF at 10, so Substring(2, 8) returns "$GPGGA,1". If there is no CR LF
            // yet, the method returns false and the buffer is kept.
            int lDollarPos = iReceivedData.IndexOf('$');
            if (lDollarPos >= 0)
            {
                int lLinefeedPos = iReceivedData.IndexOf("\r\n", lDollarPos);
                if (lLinefeedPos >= 0)
                {
                    aNmeaLine = iReceivedData.Substring(lDollarPos, lLinefeedPos - lDollarPos);
                    return true;
                }
            }

            return false;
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
