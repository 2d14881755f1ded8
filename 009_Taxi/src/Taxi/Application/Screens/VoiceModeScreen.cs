/*
 * Shows a pop-up while voice mode is on, with a call or status label, an optional volume slider, a
 * countdown and a cancel button. VoiceModeEnabled sets the voice type and timeout from its
 * arguments, starts the one-second UI timer and pops the screen up. TimerTicked then refreshes the
 * GSM call-state label and counts iTimeLeft down. CancelVoiceMode is the exit used both by the
 * cancel button and by the countdown reaching zero. The volume type chosen at enable time is the
 * one the slider callback writes to.
 */
using System;
using Zaltelio.Core.Sound;
using Zaltelio.Devices;
using Zaltelio.Devices.Modem;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Parameters;
using Alignment = Zaltelio.UI.Drawing.Painting.Alignment;
using FontStyle = System.Drawing.FontStyle;

namespace Zaltelio.Taxi.Application
{
    class VoiceModeScreen : Zaltelio.UI.Controls.PopUp
    {
        #region Private data

        /// <summary>
        /// Seconds left before voice mode is cancelled; int.MaxValue passed to VoiceModeEnabled
        /// means no countdown.
        /// </summary>
        private int               iTimeLeft;
        private ZaltelioTimer      iTimer;
        private Zaltelio.Core.Sound.VolumeType iVolumeType;
        private bool              iGsmVoice;
        private bool              iSerialRadio;
        /// <summary>
        /// False when aTimeLeft was int.MaxValue; the timer then keeps ticking for the GSM label
        /// but never cancels voice mode.
        /// </summary>
        private bool              iUseTimeout;
    
        private Zaltelio.Taxi.UI.Controls.Meter   iMeter;
        private Zaltelio.UI.Controls.Panel            iMessagePanel;
        private Zaltelio.UI.Controls.Label            iVoiceModeEnableLabel;
        private Zaltelio.UI.Controls.Label            iTimerLabel;
        private Zaltelio.UI.Controls.TextButton       iCancelVoiceModeButton;
        private Zaltelio.UI.Controls.Slider           iVolumeSlider;
        private Zaltelio.UI.Controls.Label            iVolumeLabel;

        #endregion

        public VoiceModeScreen() : base("VoiceModeScreen", "VoiceModeScreen.Title")
        {
            InitializeComponent();
            // TimerTicked runs about once a second, but only after VoiceModeEnabled sets Enabled;
            // CancelVoiceMode clears it again.
            iTimer = OpSystem.Current.CreateUiTimer(new EventHandler(TimerTicked),1000);
        }

        /// <summary>
        /// Must be called each time voice mode starts, because it resets all per-session state
        /// before showing the pop-up. For example, aTimeLeft 30 gives a 30-second countdown, and
        /// int.MaxValue gives none.
        /// </summary>
        public void VoiceModeEnabled(int aTimeLeft, byte aVoiceChannel)
        {
            string volumeLabel = "VoiceModeScreen.GsmVolumeLabel";
            iGsmVoice = Globals.IsGprsChannel(aVoiceChannel);
            iSerialRadio = Configuration.Current.Radio.IsSerialRadio;
            iVolumeType = iGsmVoice   ? VolumeType.Gsm   :
                                       VolumeType.Radio;
            iUseTimeout = aTimeLeft != int.MaxValue;
            iTimeLeft = aTimeLeft;
            // The timer label is set straight away, so the first value shows without waiting for a
            // tick.
            iTimer.Enabled = true;
            UpdateTimerLabelText();
            // Bluetooth audio is tried only for GSM voice, because of the short-circuit. Only a
            // true result switches the volume label to the Bluetooth text.
            if (iGsmVoice
                && TaxiDataSource.Current.StartBluetoothAudio())
            {
                volumeLabel = "VoiceModeScreen.BluetoothVolumeLabel";

            }
            UpdateVoiceModeLabelText();
            if (iVolumeLabel != null && iVolumeSlider != null)
            {
                // A slider is offered only for GSM voice or a serial radio; otherwise both volume
                // controls are hidden.
                if (iGsmVoice || iSerialRadio)
                {
                    iVolumeLabel.Text = volumeLabel;
                    // The slider starts at the stored level for the volume type chosen above, so
                    // moving it adjusts that same type.
                    iVolumeSlider.CurrentValue = Volumes.Current.GetVolumeLevel(iVolumeType);
                    iVolumeLabel.Visible = true;
                    iVolumeSlider.Visible = true;
                }
                else
                {
                    iVolumeLabel.Visible = false;
                    iVolumeSlider.Visible = false;
                }
            }
            
            // The pop-up is shown last, after every label and the slider visibility are set.
            TaxiDataSource.Current.WindowManager.PopUp(this);
        }

        /// <summary>
        /// Sizes scale with the screen height, with separate portrait and landscape formulas. For
        /// example, a portrait height of 640 gives label font 26, text font 20, volume slider
        /// height 60, label height 50 and button height 100. The meter is carved from mainRect
        /// first through ref. Inside the message panel, the controls stack as the enable label, the
        /// volume label, the slider and then the timer label. The panel ends buttonY plus padding
        /// above the bottom, and the cancel button fills that gap.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics sLog = Zaltelio.Devices.Device.Current.ScreenLogistics;

            // Variables used for sizing widgets.
            float labelFontSize = 26;
            float textFontSize = 20;
            int volumeSliderY = 50;
            int labelY = 40;
            int buttonY = 90;

            // Work out the label height based upon the screen.
            if (sLog.IsPortrait)
            {
                labelFontSize = sLog.Height / 24;
                textFontSize = sLog.Height / 32;
                volumeSliderY = (int) (sLog.Height * 3.0 / 32.0);
                labelY = (int) (sLog.Height * 5.0 / 64.0);
                buttonY = (int) (sLog.Height * 5.0 / 32.0);
            }
            else
            {
                labelFontSize = (sLog.Height + 88) / 20;
                textFontSize = (sLog.Height + 103) / 26;
                volumeSliderY = (int) ((sLog.Height + 88) / 12.0);
                labelY = (int) ((sLog.Height + 103) / 15.0);
                buttonY = (int) (sLog.Height * 3.0 / 16.0);
            }

                var mainRect = new System.Drawing.Rectangle(0, 0, Width, Height);
                int padding = sLog.ControlPadding;
                int spacing = sLog.ControlSpacing;
                mainRect.Inflate(-spacing, 0);

                int volumeLabelTop = volumeSliderY + 2 * padding;
                int timerLabelTop = volumeLabelTop + labelY;
                int labelTop = timerLabelTop + volumeSliderY + padding;     // Get to top of label display
           
                iMeter = Meter.CreateSmallMeter(ref mainRect);

                iMessagePanel = new Zaltelio.UI.Controls.Panel();
                iVoiceModeEnableLabel = new Zaltelio.UI.Controls.Label();
                iVolumeLabel = new Zaltelio.UI.Controls.Label();
                iVolumeSlider = new Zaltelio.UI.Controls.Slider();
                iTimerLabel = new Zaltelio.UI.Controls.Label();
                iCancelVoiceModeButton = new Zaltelio.UI.Controls.TextButton();

                mainRect.Inflate(spacing-padding, -padding);
                mainRect.Height -= buttonY + padding;       // Get to bottom of label display
            
                // Voice mode enabled / Gsm state label
                iVoiceModeEnableLabel.Location = new System.Drawing.Point(padding, padding);
                iVoiceModeEnableLabel.Size = new System.Drawing.Size(mainRect.Width - 2 * padding, volumeSliderY);
                iVoiceModeEnableLabel.Theme = "VoiceModeScreen.VoiceModeEnabledLabel";
                iVoiceModeEnableLabel.Font = FontFactory.CreateFont(labelFontSize , FontStyle.Regular);
                iVoiceModeEnableLabel.Text = "VoiceModeScreen.VoiceModeEnabledLabel";
                iVoiceModeEnableLabel.TextAlignment = Alignment.MiddleCentre; // Temporary settings
                iVoiceModeEnableLabel.CornerArcSize = 0;
                iVoiceModeEnableLabel.FillCentre = false;
                iVoiceModeEnableLabel.FrameThickness = 0;

                // Gsm volume label
                iVolumeLabel.Location = new System.Drawing.Point(2 * padding, volumeLabelTop);
                iVolumeLabel.Size = new System.Drawing.Size(mainRect.Width - 4 * padding, labelY);
                iVolumeLabel.Theme = "VoiceModeScreen.GsmVolumeLabel";            
                iVolumeLabel.Font = FontFactory.CreateFont(textFontSize, FontStyle.Regular);
                iVolumeLabel.TextAlignment = Alignment.MiddleLeft; // Temporary settings
                iVolumeLabel.CornerArcSize = 0;
                iVolumeLabel.FillCentre = false;
                iVolumeLabel.FrameThickness = 0;

                // Gsm volume slider
                iVolumeSlider.Location = new System.Drawing.Point(2 * padding, timerLabelTop);
                iVolumeSlider.Size = new System.Drawing.Size(mainRect.Width - 4 * padding, volumeSliderY);
                iVolumeSlider.FrameThickness = 1;
                iVolumeSlider.CornerArcSize = 5;
                iVolumeSlider.MinValue = 0;
                iVolumeSlider.MaxValue = 100;
                iVolumeSlider.CurrentSet += new Slider.OnCurrentSetDelegate(gsmVolumeSlider_CurrentSet);

                // Voice mode timer
                iTimerLabel.Location = new System.Drawing.Point(padding, labelTop);
                iTimerLabel.Size = new System.Drawing.Size(mainRect.Width - 2 * padding, labelY);
                iTimerLabel.Theme = "VoiceModeScreen.TimerLabel";            
                iTimerLabel.Font = FontFactory.CreateFont(textFontSize, FontStyle.Regular);
                iTimerLabel.TextAlignment = Alignment.MiddleCentre;
                iTimerLabel.CornerArcSize = 0;
                iTimerLabel.TranslateText = false;
                iTimerLabel.FillCentre = false;
                iTimerLabel.FrameThickness = 0;
            
                // Message panel
                iMessagePanel.Bounds = mainRect;
                iMessagePanel.Theme = "VoiceModeScreen.MessagePanel";
                iMessagePanel.CornerArcSize = 4;
                iMessagePanel.FillCentre = true;
                iMessagePanel.FrameThickness = 0;
                iMessagePanel.Controls.Add(iVoiceModeEnableLabel);
                iMessagePanel.Controls.Add(iVolumeLabel);
                iMessagePanel.Controls.Add(iVolumeSlider);
                iMessagePanel.Controls.Add(iTimerLabel);
            
                // Cancel button.
                iCancelVoiceModeButton.Location = new System.Drawing.Point(mainRect.Left, mainRect.Bottom + padding);
                iCancelVoiceModeButton.Size = new System.Drawing.Size(mainRect.Width, buttonY);
                iCancelVoiceModeButton.Theme = "VoiceModeScreen.CancelVoiceModeButton";
                iCancelVoiceModeButton.Font = FontFactory.CreateFont(labelFontSize, FontStyle.Regular);
                iCancelVoiceModeButton.Text = "VoiceModeScreen.CancelVoiceModeButton";
                iCancelVoiceModeButton.ButtonClicked += new TextButton.OnButtonClickedDelegate(CancelVoiceModeButtonClicked);
                iCancelVoiceModeButton.CornerArcSize = 8;
                iCancelVoiceModeButton.FillCentre = true;
                iCancelVoiceModeButton.FrameThickness = 1;

                Controls.Add(iMeter);
                Controls.Add(iMessagePanel);
                Controls.Add(iCancelVoiceModeButton);
        }

        /// <summary>
        /// GSM text follows the modem's current voice-call state; every other voice mode uses fixed
        /// text.
        /// </summary>
        private void UpdateVoiceModeLabelText()
        {
            if (iVoiceModeEnableLabel != null)
            {
                if (iGsmVoice)
                {
                    switch (Device.Current.GetModem(ModemHandler.ModemType.Gsm).GetVoiceCallStatus())
                    {
                        case ModemHandler.VoiceCallState.CALL_STATE_CALL_INITIALISING:
                        {
                            iVoiceModeEnableLabel.Text = "VoiceModeScreen.GsmCallInitialisingLabel";
                            break;
                        }
                        case ModemHandler.VoiceCallState.CALL_STATE_CALL_STARTED:
                        {
                            iVoiceModeEnableLabel.Text = "VoiceModeScreen.GsmCallStartedLabel";
                            break;
                        }
                        case ModemHandler.VoiceCallState.CALL_STATE_CALL_ACTIVE:
                        {
                            iVoiceModeEnableLabel.Text = "VoiceModeScreen.GsmCallActiveLabel";
                            break;
                        }
                        case ModemHandler.VoiceCallState.CALL_STATE_CALL_ENDED:
                        {
                            iVoiceModeEnableLabel.Text = "VoiceModeScreen.GsmCallEndedLabel";
                            break;
                        }
                        case ModemHandler.VoiceCallState.CALL_STATE_CALL_FAILED:
                        {
                            iVoiceModeEnableLabel.Text = "VoiceModeScreen.GsmCallFailedLabel";
                            break;
                        }
                        // An unlisted state leaves the previous text in place.
                        default:
                        {
                            break;
                        }
                    }
                }
                else
                {
                    iVoiceModeEnableLabel.Text = "VoiceModeScreen.VoiceModeEnabledLabel";
                }
                iVoiceModeEnableLabel.Invalidate();
            }
        }

        /// <summary>
        /// Formats the remaining seconds through the translation table, or blanks the label when
        /// there is no timeout. The parent panel is invalidated so it repaints along with the
        /// label.
        /// </summary>
        private void UpdateTimerLabelText()        
        {
            if (iTimerLabel != null)
            {
                if (iUseTimeout)
                {
                    iTimerLabel.Text = Locale.Current.Translations.Format("VoiceModeScreen.TimerLabel", iTimeLeft);
                }
                else
                {
                    iTimerLabel.Text = string.Empty;
                }
                iMessagePanel.Invalidate();
            }
        }

        /// <summary>
        /// The timer is disabled first so no later tick can run this again. Volumes are saved
        /// before the screen hides, so slider changes are kept.
        /// </summary>
        private void CancelVoiceMode()
        {
            iTimer.Enabled = false;

            if (iGsmVoice)
            {
                TaxiDataSource.Current.StopBluetoothAudio();
            }

            TaxiDataSource.Current.SaveVolumes();
            Visible = false;
            TaxiDataSource.Current.CancelVoiceMode();
        }

        private void CancelVoiceModeButtonClicked()
        {
            CancelVoiceMode();
        }

        /// <summary>
        /// With a countdown, starting at 3 shows 3, then 2 and 1 on the next two ticks; the third
        /// tick reaches 0 and cancels. Without a countdown the value is still decremented but never
        /// checked.
        /// </summary>
        private void TimerTicked(object aSender, EventArgs aArgs)
        {
            if (iGsmVoice)
            {
                UpdateVoiceModeLabelText();
            }
            
            iTimeLeft--;
            if (iUseTimeout)
            {
                if(iTimeLeft>0)
                {
                    UpdateTimerLabelText();
                }
                else
                {
                    CancelVoiceMode();
                }
            }
        }

#region UI control callbacks

        /// <summary>
        /// Writes to the volume type fixed in VoiceModeEnabled, either GSM or radio.
        /// </summary>
        private void gsmVolumeSlider_CurrentSet(int aValue)
        {
            Volumes.Current.SetVolume(iVolumeType, aValue, false);
        }

#endregion
    }
}
