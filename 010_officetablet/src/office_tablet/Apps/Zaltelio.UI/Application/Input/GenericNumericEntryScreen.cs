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
  /// Numeric entry pop-up: the accepted value goes back to MainForm.OnValueEntryAccepted with the entry's action
  /// </summary>
  internal class GenericNumericEntryScreen : PopUp
  {
    /// <summary>the current value being edited</summary>
    private string iValue;
    /// <summary>the data source for the value</summary>
    private NumericEntryValue iDataSource;
    /// <summary>the action of the entry</summary>
    private ValueEntryAction iAction;
    /// <summary>meter control</summary>
    private Zaltelio.Taxi.UI.Controls.Meter iMeter;
    /// <summary>value display</summary>
    private Label iValueLabel;
    /// <summary>keypad</summary>
    private NumericKeypad iKeypad;
    /// <summary>ok button</summary>
    private GraphicButton iOkButton;
    /// <summary>cancel button</summary>
    private GraphicButton iCancelButton;

    /// <summary>
    /// Value being edited
    /// </summary>
    public string Value
    {
      get { return iValue; }
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="GenericNumericEntryScreen"/> class
    /// </summary>
    /// <param name="aName">screen name</param>
    /// <param name="aShowMeter"><c>true</c> to show the meter</param>
    public GenericNumericEntryScreen(string aName, bool aShowMeter)
      : base(aName, string.Empty)
    {
      iValue = string.Empty;
      iDataSource = null;
      InitializeComponent(aShowMeter);
    }

    /// <summary>
    /// Sets the value to edit and the action its acceptance takes
    /// </summary>
    public void Setup(NumericEntryValue aValue, ValueEntryAction aAction)
    {
      iAction = aAction;
      SetDataSource(aValue);
    }

    /// <summary>
    /// Method called to set the numeric entry datasource
    /// </summary>
    /// <param name="aValue">new value</param>
    public void SetDataSource(NumericEntryValue aValue)
    {
      iDataSource = aValue;
      iValue = iDataSource.Value ?? string.Empty;
      UpdateValueLabelDisplay();

      Title = aValue.UntranslatedTitle;
      TranslateTitle = aValue.TranslateTitle;
    }

    /// <summary>
    /// Method called when the ok button is clicked on: hides the pop-up and hands the value on.
    /// </summary>
    protected virtual void OkButtonClicked()
    {
      iDataSource.Value = iDataSource.CleanUpValueString(iValue);
      Visible = false;
      MainForm.Instance.OnValueEntryAccepted(iAction, iDataSource.Value);
    }

    /// <summary>
    /// Initialise the screen content
    /// </summary>
    /// <param name="aShowMeter"><c>true</c> to show the meter</param>
    private void InitializeComponent(bool aShowMeter)
    {
      ScreenLogistics lScreen = Device.Current.ScreenLogistics;

      int lScreenMargins = lScreen.ControlPadding;
      int lScreenSpacing = lScreen.ControlSpacing;

      float lFontSize = 28;
      float lKeyFontSize = 22;
      int lButtonWidth = 130;
      int lButtonHeight = 90;

      if (lScreen.IsPortrait)
      {
        lFontSize = lScreen.Height * 3 / 80;
        lKeyFontSize = lFontSize;
        lButtonHeight = lScreen.BottomBarHeight;
      }
      else
      {
        lButtonWidth = lScreen.Width / 6;
        lFontSize = (lScreen.Height + 128) / 20;
        lKeyFontSize = (lScreen.Height + 124) / 22;
      }

      Rectangle lAvailableRect = new Rectangle(0, 0, Width, Height);

      lAvailableRect.Inflate(-lScreenSpacing, 0);

      // Meter setup
      if (aShowMeter)
      {
        iMeter = Zaltelio.Taxi.UI.Controls.Meter.CreateSmallMeter(ref lAvailableRect);
      }

      iValueLabel = new Label();
      iKeypad = new NumericKeypad();
      iOkButton = new GraphicButton();
      iCancelButton = new GraphicButton();

      lAvailableRect.Inflate(lScreenSpacing - lScreenMargins, -lScreenMargins);

      int lLabelHeight = lAvailableRect.Height / (lScreen.IsPortrait ? 6 : 5);

      iValueLabel.Location = lAvailableRect.Location;
      iValueLabel.Size = new Size(lAvailableRect.Width, lLabelHeight);
      iValueLabel.Font = FontFactory.CreateFont(lFontSize, FontStyle.Regular);
      iValueLabel.CornerArcSize = lScreen.IsPortrait ? 0 : 4;
      iValueLabel.Margin = 5;
      iValueLabel.TextAlignment = Alignment.Right;
      iValueLabel.FrameThickness = 1;
      iValueLabel.FillCentre = true;
      iValueLabel.TranslateText = false;
      iValueLabel.Text = string.Empty;

      lAvailableRect.Y += lLabelHeight + lScreenMargins;
      lAvailableRect.Height -= lLabelHeight + lScreenMargins;

      if (lScreen.IsPortrait)
      {
        lButtonWidth = (lAvailableRect.Width - lScreenMargins) / 2;
        lAvailableRect.Height -= lButtonHeight + lScreenMargins;
        iOkButton.Location = new Point(lAvailableRect.Left, lAvailableRect.Bottom + lScreenMargins);
        iCancelButton.Location = new Point(lAvailableRect.Left + lButtonWidth + lScreenMargins,
          lAvailableRect.Bottom + lScreenMargins);
      }
      else
      {
        lButtonHeight = (lAvailableRect.Height - lScreenMargins) / 2;
        iOkButton.Location = new Point(lAvailableRect.Right - lButtonWidth, lAvailableRect.Top);
        iCancelButton.Location = new Point(lAvailableRect.Right - lButtonWidth, lAvailableRect.Top + lButtonHeight + lScreenMargins);
        lAvailableRect.Width -= lButtonWidth + lScreenMargins;
      }

      iKeypad.Bounds = lAvailableRect;
      iKeypad.Font = FontFactory.CreateFont(lKeyFontSize, FontStyle.Regular);
      iKeypad.NumberPressed += new NumericKeypad.OnNumberPresssedDelegate(KeypadNumberPressed);
      iKeypad.BackspacePressed += new NumericKeypad.OnBackspacePresssedDelegate(KeypadBackspacePressed);
      iKeypad.ClearPressed += new NumericKeypad.OnClearPresssedDelegate(KeypadClearPressed);

      iOkButton.Size = new Size(lButtonWidth, lButtonHeight);
      iOkButton.Theme = "LargeOkButton";
      iOkButton.FrameThickness = 1;
      iOkButton.CornerArcSize = 8;
      iOkButton.FillCentre = true;
      iOkButton.ButtonClicked += new OnButtonClickedDelegate(OkButtonClicked);

      iCancelButton.Size = new Size(lButtonWidth, lButtonHeight);
      iCancelButton.Theme = "LargeCancelButton";
      iCancelButton.FrameThickness = 1;
      iCancelButton.CornerArcSize = 8;
      iCancelButton.FillCentre = true;
      // Call the standard base pop-up method
      iCancelButton.ButtonClicked += new OnButtonClickedDelegate(OnCancelButtonClicked);

      // Add the controls to the screen
      Controls.Add(iMeter); // Will be no-op when not added
      Controls.Add(iValueLabel);
      Controls.Add(iKeypad);
      Controls.Add(iOkButton);
      Controls.Add(iCancelButton);
    }

    /// <summary>
    /// Updates the contents of the value label
    /// </summary>
    private void UpdateValueLabelDisplay()
    {
      iValueLabel.Text = (iDataSource != null) ? iDataSource.FormatString(iValue, false) : iValue;
      iValueLabel.Invalidate();
    }

    /// <summary>
    /// Method called when a number key is pressed on the keypad
    /// </summary>
    private void KeypadNumberPressed(int aNumber)
    {
      if ((iDataSource != null) && iDataSource.ValidateNumericEntry(iValue, aNumber))
      {
        iValue += aNumber.ToString();
        UpdateValueLabelDisplay();
      }
    }

    /// <summary>
    /// Method called when the back space key is pressed on the keypad
    /// </summary>
    private void KeypadBackspacePressed()
    {
      if (iValue.Length > 0)
      {
        iValue = iValue.Remove(iValue.Length - 1, 1);
        UpdateValueLabelDisplay();
      }
    }

    /// <summary>
    /// Method called when the clear key is pressed on the keypad
    /// </summary>
    private void KeypadClearPressed()
    {
      if (iValue.Length > 0)
      {
        iValue = string.Empty;
        UpdateValueLabelDisplay();
      }
    }
  }
}
