using System.Drawing;

using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.Data;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Yes/No question pop-up: the answer goes back to MainForm.OnYesSelected / OnNoSelected with the question's action
  /// (a pop-up that asks one fixed question derives from it and answers itself)
  /// </summary>
  internal class GenericYesNoScreen : PopUp
  {
    /// <summary>the action of the question</summary>
    private YesNoAction iAction;
    /// <summary>meter control</summary>
    private Zaltelio.Taxi.UI.Controls.Meter iMeter;
    /// <summary>the question</summary>
    protected Label iQuestionLabel;
    /// <summary>yes button</summary>
    protected GraphicButton iYesButton;
    /// <summary>no button</summary>
    protected GraphicButton iNoButton;

    /// <summary>
    /// Initialises a new instance of the <see cref="GenericYesNoScreen"/> class
    /// </summary>
    /// <param name="aName">screen name</param>
    /// <param name="aShowMeter"><c>true</c> to show the meter</param>
    public GenericYesNoScreen(string aName, bool aShowMeter)
      : base(aName, string.Empty)
    {
      InitializeComponent(aShowMeter);
    }

    /// <summary>
    /// Sets the question, the title and the action the answer takes
    /// </summary>
    public void Setup(string aQuestion, bool aTranslateQuestion, string aTitle, YesNoAction aYesNoAction)
    {
      iAction = aYesNoAction;
      iQuestionLabel.Text = aQuestion;
      iQuestionLabel.TranslateText = aTranslateQuestion;
      Title = aTitle;
      Invalidate();
    }

    /// <summary>
    /// Initialise the screen content
    /// </summary>
    /// <param name="aShowMeter"><c>true</c> to show the meter</param>
    private void InitializeComponent(bool aShowMeter)
    {
      ScreenLogistics lScreen = Device.Current.ScreenLogistics;
      int lPadding = lScreen.ControlPadding;
      int lSpacing = lScreen.ControlSpacing;

      float lFontSize = lScreen.IsPortrait ? lScreen.Height * 7 / 160 : (lScreen.Height + 352) / 26f;
      int lButtonHeight = lScreen.IsPortrait ? lScreen.BottomBarHeight : Height / 3;

      Rectangle lRect = new Rectangle(0, 0, Width, Height);
      lRect.Inflate(-lSpacing, 0);

      if (aShowMeter)
      {
        iMeter = Zaltelio.Taxi.UI.Controls.Meter.CreateSmallMeter(ref lRect);
      }

      iQuestionLabel = new Label();
      iYesButton = new GraphicButton();
      iNoButton = new GraphicButton();

      lRect.Inflate(lSpacing - lPadding, -lPadding);

      int lButtonWidth = (lRect.Width - lPadding) / 2;

      iQuestionLabel.Location = lRect.Location;
      iQuestionLabel.Size = new Size(lRect.Width, lRect.Height - lButtonHeight - lPadding);
      iQuestionLabel.Font = FontFactory.CreateFont(lFontSize, FontStyle.Regular);
      iQuestionLabel.Margin = lPadding;
      iQuestionLabel.TextAlignment = Alignment.MiddleCentre;
      iQuestionLabel.SingleLine = false;
      iQuestionLabel.WrappingMode = Wrapping.Word;
      iQuestionLabel.FrameThickness = 0;
      iQuestionLabel.FillCentre = true;

      iYesButton.Location = new Point(lRect.Left, lRect.Bottom - lButtonHeight);
      iYesButton.Size = new Size(lButtonWidth, lButtonHeight);
      iYesButton.Theme = "YesButton";
      iYesButton.FrameThickness = 1;
      iYesButton.CornerArcSize = 8;
      iYesButton.FillCentre = true;
      iYesButton.ButtonClicked += new OnButtonClickedDelegate(OnYesButtonClicked);

      iNoButton.Location = new Point(lRect.Right - lButtonWidth, lRect.Bottom - lButtonHeight);
      iNoButton.Size = new Size(lButtonWidth, lButtonHeight);
      iNoButton.Theme = "NoButton";
      iNoButton.FrameThickness = 1;
      iNoButton.CornerArcSize = 8;
      iNoButton.FillCentre = true;
      iNoButton.ButtonClicked += new OnButtonClickedDelegate(OnNoButtonClicked);

      Controls.Add(iMeter); // Will be no-op when not added
      Controls.Add(iQuestionLabel);
      Controls.Add(iYesButton);
      Controls.Add(iNoButton);
    }

    /// <summary>
    /// Hides the pop-up and answers yes
    /// </summary>
    protected virtual void OnYesButtonClicked()
    {
      Visible = false;
      MainForm.Instance.OnYesSelected(iAction);
    }

    /// <summary>
    /// Hides the pop-up and answers no
    /// </summary>
    protected virtual void OnNoButtonClicked()
    {
      Visible = false;
      MainForm.Instance.OnNoSelected(iAction);
    }
  }
}
