/*
 * Lets the driver type a reply into the selected driver message and send it. The selected row of
 * TaxiDataSource.Current.DriverMessages supplies the message template and the maximum reply
 * length. Each keyboard handler edits iEnteredText and then calls UpdateMessage, which redraws the
 * label with the reply put into the template. The screen is shown only while a message is
 * selected, and entering it clears any earlier reply.
 */
using System.Drawing;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.Data.DriverMessages;
using Zaltelio.Taxi.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Application
{
    internal class DriverMessageEditScreen : BaseTaxiScreen
    {
        private Label iMessageLabel;
        private Keyboard iKeyboard;
        private string iEnteredText;

        public DriverMessageEditScreen()
            : base("DriverMessageEditScreen", "WindowHierarchy.DriverMessageEdit")
        {
            BaseInitialise(false);
            iEnteredText = string.Empty;
        }

        public override void OnEnterScreen()
        {
            base.OnEnterScreen();
            // Clears the text on each entry so a reply typed for an earlier message is not kept.
            iEnteredText = string.Empty;
            UpdateMessage();
        }

        public override bool IsValidToShow()
        {
            // Returning false keeps the screen from being shown when no message is selected.
            return (TaxiDataSource.Current.DriverMessages.SelectedItem != null);
        }

        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            float kfh = 18;
            float mfh = 20;
            int mfHeight = 90;
            int spacing = aScreen.ControlPadding;
            // Arc size.
            int arc = 8;

            // Font sizes and the label height scale with screen height. Portrait also sets a zero
            // arc, which gives square corners.
            if (aScreen.IsPortrait)
            {
                kfh = aScreen.Height / 24;
                mfh = aScreen.Height / 26;
                mfHeight = aScreen.Height / 6;
                arc = 0;
            }
            else
            {
                kfh = aScreen.Height / 20;
                mfh = aScreen.Height / 20;
                mfHeight = aScreen.Height * 3 / 14;
            }

            iMessageLabel = new Label();
            iKeyboard = new Keyboard();

            int borderSize = aScreen.ControlSpacing;
            // Shrinks the main area by ControlSpacing on every side, so the label and keyboard
            // below are laid out inside that margin.
            aMainRect.Inflate(-borderSize, -borderSize);

            //Set up message frame.
            iMessageLabel.Location = aMainRect.Location;
            iMessageLabel.Size = new Size(aMainRect.Width, mfHeight);
            iMessageLabel.Font = FontFactory.CreateFont(mfh, FontStyle.Regular);
            iMessageLabel.Margin = 5;
            iMessageLabel.FrameThickness = 1;
            iMessageLabel.CornerArcSize = arc;
            iMessageLabel.FillCentre = true;
            // The label shows the composed message as it is, not as a text key to translate.
            iMessageLabel.TranslateText = false;

            //Set up keypad.
            iKeyboard.Location = new Point(aMainRect.Left, aMainRect.Top + mfHeight + spacing);
            // The keyboard fills the height left under the message label and its spacing.
            iKeyboard.Size = new Size(aMainRect.Width, aMainRect.Height - mfHeight - spacing);
            iKeyboard.Layout = Locale.Current.KeyboardLayout;
            iKeyboard.KeyArcSize = arc;
            iKeyboard.KeyFrameSize = 1;
            iKeyboard.KeyFont = FontFactory.CreateFont(kfh, FontStyle.Regular);

            iKeyboard.CharacterPressed += KeyboardCharacterPressed;
            iKeyboard.BackspacePressed += KeyboardBackspacePressed;
            iKeyboard.ClearPressed += KeyboardClearPressed;

            Controls.Add(iMessageLabel);
            Controls.Add(iKeyboard);
        }

        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar sb = GetSideBar(1);
            sb.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            sb.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            sb.AddGraphicButton("SendButton", OnSendButtonClicked);

            sb.LayoutControls();
        }

        #region Keypad methods

        void KeyboardCharacterPressed(string character)
        {
            DriverMessageDataRow drMessage = TaxiDataSource.Current.DriverMessages.SelectedItem;

            // Keys are ignored when no message is selected or the reply is already at
            // MaxResponseLength, so the reply can never grow past that length.
            if (drMessage != null && iEnteredText.Length < drMessage.MaxResponseLength)
            {
                iEnteredText += character;
                UpdateMessage();
            }
        }

        void KeyboardBackspacePressed()
        {
            if (iEnteredText.Length > 0)
            {
                // Removes only the last character; an empty reply is left as it is.
                iEnteredText = iEnteredText.Remove(iEnteredText.Length - 1, 1);
                UpdateMessage();
            }
        }

        void KeyboardClearPressed()
        {
            // Clear entered text.
            if (iEnteredText.Length > 0)
            {
                iEnteredText = string.Empty;
                UpdateMessage();
            }
        }

        #endregion

        private void UpdateMessage()
        {
            string message = string.Empty;

            DriverMessageDataRow drMessage = TaxiDataSource.Current.DriverMessages.SelectedItem;
            if (drMessage != null)
            {
                //Create a copy of the text that was entered.
                string responseText = iEnteredText;

                //Pad out the response with underscores to the MaxResponseLength.
                if (responseText.Length < drMessage.MaxResponseLength)
                {
                    // Pads with MaxResponseLength + 1 minus the typed length of underscores. For
                    // example, a maximum of 5 with "ab" typed adds 4 and shows "ab____". A reply
                    // already at the maximum gets no padding.
                    responseText = responseText + new string('_', (drMessage.MaxResponseLength + 1) - responseText.Length);
                }

                //Display the message.
                message = drMessage.Message.Replace(DriverMessageDataRow.MessageResponseIndicator, responseText);
            }
            
            // With no selected message the label is cleared to an empty string.
            iMessageLabel.Text = message;
            iMessageLabel.Invalidate();
        }

        protected void OnSendButtonClicked()
        {
            // Leaves the screen first, then executes the driver message with the raw typed text,
            // not the padded text shown on the label.
            OnBackButtonClicked();
            TaxiDataSource.Current.ExecuteDriverMessage(iEnteredText);
        }
    }
}
