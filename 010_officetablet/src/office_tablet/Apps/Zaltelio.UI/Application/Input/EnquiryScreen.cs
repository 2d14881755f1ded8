using System;

using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

using Taxi = Zaltelio.Taxi;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Derived class used for answering a question sent by the DCU
  /// with a yes or no response.
  /// </summary>
  class EnquiryScreen : Zaltelio.UI.Controls.PopUp
  {
    /// <summary>meter control</summary>
    private Zaltelio.Taxi.UI.Controls.Meter iMeter;
    /// <summary>menu buttons</summary>
    private Zaltelio.UI.Controls.MenuButtons iButtons;
    /// <summary>background panel</summary>
    private Zaltelio.UI.Controls.Panel iBackgroundPanel;
    /// <summary>text entry display</summary>
    private Zaltelio.UI.Controls.Label iQuestionLabel;
    /// <summary>progress bar control</summary>
    private Zaltelio.UI.Controls.ProgressBar iProgressBar;

    /// <summary>Timer used to detect the expiry of the screen with user's response</summary>
    private Zaltelio.OperatingSystems.ZaltelioTimer iTimer;

    /// <summary>Sequence number for the enquiry currently being responded to</summary>
    private int iSequenceNumber;
    /// <summary>The timeout being cross referenced in the progress bar to vvalidate expiry</summary>
    private int iTimeout;

    /// <summary>
    /// Initialises a new instance of the <see cref="EnquiryScreen"/> class
    /// </summary>
    public EnquiryScreen()
      : base("EnquiryScreen", "EnquiryScreen.Title")
    {
      InitializeComponent();
      // The timer is created once and runs only while an enquiry with a positive timeout is shown.
      iTimer = Zaltelio.OperatingSystems.OpSystem.Current.CreateUiTimer(OnTimerTick, 1000);
    }

    /// <summary>
    /// Sets the text being used to ask the user a question by the DCU
    /// </summary>
    /// <param name="aEnquiry">enquiry</param>
    public void SetText(Taxi.Data.Messages.EnquiryMessage aEnquiry)
    {
      // Type 0 shows the title sent with the message, untranslated. Type 2 uses the booking offer
      // key. Type 1 and any other value use the generic title.
      switch (aEnquiry.EnquiryType)
      {
        case 0:
          {
            Title = aEnquiry.Title;
            TranslateTitle = false;
            break;
          }
        case 2:
          {
            Title = "EnquiryScreen.BookingOffer";
            TranslateTitle = true;
            break;
          }
        case 1:
        default:
          {
            Title = "EnquiryScreen.Title";
            TranslateTitle = true;
            break;
          }
      }

      // The sequence number goes back with the response so it matches this enquiry.
      iSequenceNumber = aEnquiry.SequenceNumber;
      iTimeout = aEnquiry.Timeout;
      iQuestionLabel.Text = aEnquiry.Text;
      // The progress bar counts one step per timer tick up to the timeout. A timeout of zero or
      // less shows no bar and never expires, so the screen stays until answered or cancelled.
      if (iTimeout > 0)
      {
        iProgressBar.CurrentValue = 0;
        iProgressBar.MaxValue = iTimeout;
        iProgressBar.Visible = true;
        iTimer.Enabled = true;
      }
      else
      {
        iProgressBar.Visible = false;
        iTimer.Enabled = false;
      }
      Zaltelio.Core.Sound.SoundPlayer.Play(Zaltelio.Core.Sound.Sounds.Message,
        Zaltelio.Core.Sound.Volumes.Current.MessageAlert.Level, false);
    }

    /// <summary>
    /// Method called when a answer is being cancelled by the unit.
    /// </summary>
    public void Cancel()
    {
      // This hides the screen without sending any response.
      iTimer.Enabled = false;
      Visible = false;
    }


    /// <summary>
    /// Initialise the screen content
    /// </summary>
    private void InitializeComponent()
    {
      Zaltelio.Devices.ScreenLogistics lScreen = Zaltelio.Devices.Device.Current.ScreenLogistics;

      float lFontSize = 28;
      int lButtonDimension = 130;
      int lProgressBarHeight = (lScreen.Height + 28) / 10;
      if (lScreen.IsPortrait)
      {
        lFontSize = lScreen.Height * 7 / 160;
        lButtonDimension = lScreen.Width * 11 / 40;
        lProgressBarHeight = (lScreen.Height * 5) / 64;
      }
      else
      {
        lFontSize = (((lScreen.Height * 5) + 512) / 104.0F);
        lButtonDimension = lScreen.Width * 13 / 80;
      }

      System.Drawing.Rectangle lAvailableRect = new System.Drawing.Rectangle(0, 0, Width, Height);

      int lScreenMargins = lScreen.ControlPadding;
      int lScreenSpacing = lScreen.ControlSpacing;

      int lButtonsPanelSize = Math.Max(66, lButtonDimension) + (2 * lScreenMargins);

      lAvailableRect.Inflate(-lScreenSpacing, 0);

      // Meter setup
      iMeter = Taxi.UI.Controls.Meter.CreateSmallMeter(ref lAvailableRect);

      iButtons = new Zaltelio.UI.Controls.MenuButtons();
      iBackgroundPanel = new Zaltelio.UI.Controls.Panel();
      iQuestionLabel = new Zaltelio.UI.Controls.Label();
      iProgressBar = new Zaltelio.UI.Controls.ProgressBar();

      lAvailableRect.Inflate(lScreenSpacing, 0);

      // Button setup
      iButtons.SuspendLayout();
      iButtons.VerticalPadding = lScreenMargins;
      iButtons.HorizontalPadding = lScreenMargins;
      iButtons.ButtonImageTextOrientation = Zaltelio.UI.Controls.GraphicButton.ImageTextOrientation.Below;
      iButtons.ButtonCornerArcSize = 8;

      iButtons.Add(string.Empty, "YesButton", OnYesButtonClicked);
      iButtons.Add(string.Empty, "NoButton", OnNoButtonClicked);

      if (lScreen.IsPortrait)
      {
        // Place the buttons along the bottom edge of the screen
        iButtons.Location = new System.Drawing.Point(lAvailableRect.X, lAvailableRect.Bottom - lButtonsPanelSize);
        iButtons.Size = new System.Drawing.Size(lAvailableRect.Width, lButtonsPanelSize);
        lAvailableRect.Height -= lButtonsPanelSize;
        iButtons.CalculateButtonSize(2, 1);
      }
      else
      {
        iButtons.Location = lAvailableRect.Location;
        iButtons.Size = new System.Drawing.Size(lButtonsPanelSize, lAvailableRect.Height);
        lAvailableRect.X += lButtonsPanelSize;
        lAvailableRect.Width -= lButtonsPanelSize;
        iButtons.CalculateButtonSize(1, 2);
      }

      if (iMeter != null)
      {
        lAvailableRect.Y += lScreenMargins;
        lAvailableRect.Height -= lScreenMargins;
      }

      // The main panel for the screen
      iBackgroundPanel.Theme = "GradientPanel";
      iBackgroundPanel.Bounds = lAvailableRect;

      iProgressBar.Location = new System.Drawing.Point(lScreenMargins, lAvailableRect.Height - lProgressBarHeight - lScreenMargins);
      iProgressBar.Size = new System.Drawing.Size(lAvailableRect.Width - (2 * lScreenMargins), lProgressBarHeight);
      iProgressBar.FrameThickness = 1;
      iProgressBar.CornerArcSize = 5;
      iProgressBar.MinValue = 0;
      iProgressBar.CurrentValue = 0;
      iProgressBar.MaxValue = 0;

      iQuestionLabel.Location = new System.Drawing.Point(lScreenMargins, lScreenMargins);
      iQuestionLabel.Size = new System.Drawing.Size(lAvailableRect.Width - (2 * lScreenMargins), lAvailableRect.Height - lProgressBarHeight - (3 * lScreenMargins));
      iQuestionLabel.TranslateText = false;
      iQuestionLabel.Font = Drawing.FontFactory.CreateFont(lFontSize, System.Drawing.FontStyle.Regular);
      iQuestionLabel.TextAlignment = Alignment.TopLeft;
      iQuestionLabel.FrameThickness = 0;
      iQuestionLabel.FillCentre = false;
      iQuestionLabel.SingleLine = false;
      iQuestionLabel.WrappingMode = Wrapping.Normal;

      iBackgroundPanel.Controls.Add(iQuestionLabel);
      iBackgroundPanel.Controls.Add(iProgressBar);

      iButtons.ResumeLayout();

      // Layout

      Controls.Add(iMeter); // Will be no-op when not added
      Controls.Add(iButtons);
      Controls.Add(iBackgroundPanel);
    }

    /// <summary>
    /// Sends the selected response to the unit
    /// </summary>
    /// <param name="aResponse">The particilar response (yes/'no')</param>
    private void SendResponse(byte aResponse)
    {
      // The timer is stopped first so no expiry response can follow an answer.
      iTimer.Enabled = false;
      Taxi.Data.TaxiDataSource.Current.SendEnquiryResponse(iSequenceNumber, aResponse);
      Visible = false;
    }

    /// <summary>
    /// Method called by the timer tick to update the remaining progress bar time
    /// </summary>
    /// <param name="aSender">sender</param>
    /// <param name="aArgs">event arguments</param>
    private void OnTimerTick(object aSender, EventArgs aArgs)
    {
      if (iTimeout > 0)
      {
        // Example: with a timeout of 5, ticks one to four move the bar to 1 through 4, and the
        // fifth tick sends response 3. Yes sends 1 and No sends 2.
        int lNewTime = iProgressBar.CurrentValue + 1;
        if (lNewTime < iTimeout)
        {
          iProgressBar.CurrentValue = lNewTime;
          iProgressBar.Invalidate();
        }
        else
        {
          iProgressBar.CurrentValue = iTimeout;
          SendResponse(3);
        }
      }
    }

    /// <summary>
    /// Method called when the yes button is clicked
    /// </summary>
    private void OnYesButtonClicked()
    {
      SendResponse(1);
    }

    /// <summary>
    /// Method called when the no button is clicked
    /// </summary>
    private void OnNoButtonClicked()
    {
      SendResponse(2);
    }
  }
}
