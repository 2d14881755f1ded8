using System.Drawing;

using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Taxi = Zaltelio.Taxi;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Locales = Zaltelio.Locales;


namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Derived class for text entry screens
  /// </summary>
  internal class TextEntryScreen : PopUp
  {
    /// <summary>the current value being edited</summary>
    private string iValue;
    /// <summary>the data source for the value</summary>
    private Zaltelio.Taxi.Data.TextEntryValue iDataSource;
    /// <summary>meter control</summary>
    private Zaltelio.Taxi.UI.Controls.Meter iMeter;
    /// <summary>text entry display</summary>		
    private Label iValueLabel;
    /// <summary>keyboard</summary>
    private Zaltelio.UI.Controls.Keyboard iKeyboard;
    /// <summary>ok button</summary>
    private GraphicButton iOkButton;
    /// <summary>cancel button</summary>
    private GraphicButton iCancelButton;

    /// <summary>
    /// Value being edited
    /// </summary>
    public string Value
    {
      // Setting Value does not redraw the label. The next key press or SetDataSource does.
      get { return iValue; }
      set { iValue = value; }
    }

    /// <summary>
    /// Initialises a new instance of the <see cref="TextEntryScreen"/> class
    /// </summary>
    /// <param name="aName">screen name</param>
    /// <param name="aShowMeter"><c>true</c> to show the meter</param>
    public TextEntryScreen(string aName, bool aShowMeter)
      : base(aName, string.Empty)
    {
      // Defensive programming post recompile of target application
      iValue = string.Empty;
      // Until SetDataSource runs, character keys are ignored.
      iDataSource = null;
      InitializeComponent(aShowMeter);
    }

    /// <summary>
    /// Method called to set the text entry datasource
    /// </summary>
    /// <param name="aValue">new value</param>
    public void SetDataSource(Zaltelio.Taxi.Data.TextEntryValue aValue)
    {
      // aValue must not be null. The keyboard layout is replaced and redrawn only when it differs
      // from the current one.
      iDataSource = aValue;
      // Get the current value
      iValue = iDataSource.Value;
      UpdateValueLabelDisplay();

      // If the default key layout is not being used
      if (iKeyboard.Layout != iDataSource.KeyLayout)
      {
        iKeyboard.Layout = iDataSource.KeyLayout;
        iKeyboard.Invalidate();
      }

      Title = aValue.UntranslatedTitle;
      TranslateTitle = aValue.TranslateTitle;
    }

    /// <summary>
    /// Method called when the ok button is clicked on.
    /// </summary>
    protected virtual void OkButtonClicked()
    {
      // This only copies the edited text back. Closing the pop-up is left to derived screens.
      iDataSource.Value = iValue;
    }

    /// <summary>
    /// Initialise the screen content
    /// </summary>
    /// <param name="aShowMeter"><c>true</c> to show the meter</param>
    private void InitializeComponent(bool aShowMeter)
    {
      ScreenLogistics lScreen = Device.Current.ScreenLogistics;

      int lScreenMargins = lScreen.ControlPadding;
      // Using gaps for the screen margins makes the screen asymetric, giving it the appearance of
      // sitting off to the right (think L-shape). Therefore we’ve narrowed the gap between the
      // meter and button bar to coordinated with the screen margins — when they’re ‘off,’ they
      // come off together.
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
        iMeter = Taxi.UI.Controls.Meter.CreateSmallMeter(ref lAvailableRect);
      }

      iValueLabel = new Label();
      iKeyboard = new Zaltelio.UI.Controls.Keyboard();
      iOkButton = new GraphicButton();
      iCancelButton = new GraphicButton();

      lAvailableRect.Inflate(lScreenSpacing - lScreenMargins, -lScreenMargins);

      int lHalfScreenHeight = lAvailableRect.Height / (lScreen.IsPortrait ? 6 : 5);

      iValueLabel.Location = lAvailableRect.Location;
      iValueLabel.Size = new Size(lAvailableRect.Width, lHalfScreenHeight);
      iValueLabel.Font = Zaltelio.UI.Drawing.FontFactory.CreateFont(lFontSize, FontStyle.Regular);
      iValueLabel.CornerArcSize = lScreen.IsPortrait ? 0 : 4;
      iValueLabel.Margin = 5;
      iValueLabel.WrappingMode = Wrapping.Normal;
      iValueLabel.TextAlignment = Alignment.Left;
      iValueLabel.FrameThickness = 1;
      iValueLabel.FillCentre = true;
      iValueLabel.TranslateText = false;
      iValueLabel.Text = string.Empty;

      lAvailableRect.Y += lHalfScreenHeight + lScreenMargins;
      lAvailableRect.Height -= lHalfScreenHeight + lScreenMargins;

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
        iOkButton.Location = new Point(lAvailableRect.Left, lAvailableRect.Top);
        iCancelButton.Location = new Point(lAvailableRect.Left, lAvailableRect.Top + lButtonHeight + lScreenMargins);
        lAvailableRect.X += lButtonWidth + lScreenMargins;
        lAvailableRect.Width -= lButtonWidth + lScreenMargins;
      }

      iKeyboard.Bounds = lAvailableRect;
      iKeyboard.Layout = Locales.Locale.Current.KeyboardLayout;
      iKeyboard.KeyFont = Zaltelio.UI.Drawing.FontFactory.CreateFont(lKeyFontSize, FontStyle.Regular);
      iKeyboard.KeyArcSize = lScreen.IsPortrait ? 0 : 8;
      iKeyboard.KeyFrameSize = 1;
      iKeyboard.KeyBkgFillDirection = FillDirection.TopToBottom;
      iKeyboard.CharacterPressed += new Zaltelio.UI.Controls.Keyboard.OnCharacterPressedDelegate(KeyboardCharacterPressed);
      iKeyboard.BackspacePressed += new Zaltelio.UI.Controls.Keyboard.OnBackspacePressedDelegate(KeyboardBackspacePressed);
      iKeyboard.ClearPressed += new Zaltelio.UI.Controls.Keyboard.OnClearPressedDelegate(KeyboardClearPressed);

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
      Controls.Add(iKeyboard);
      Controls.Add(iOkButton);
      Controls.Add(iCancelButton);
    }


    /// <summary>
    /// Updates the contents of the value label
    /// </summary>
    private void UpdateValueLabelDisplay()
    {
      iValueLabel.Text = iValue;
      iValueLabel.Invalidate();
    }

    /// <summary>
    /// Method called when a character key is called on the keyboard
    /// </summary>
    /// <param name="aCharacter">character</param>
    private void KeyboardCharacterPressed(string aCharacter)
    {
      // The data source decides whether each character may be appended. A refused character
      // changes nothing.
      if ((iDataSource != null) && iDataSource.ValidateTextEntry(iValue, aCharacter))
      {
        iValue += aCharacter;
        UpdateValueLabelDisplay();
      }
    }

    /// <summary>
    /// Method called when the back space key is pressed on the keyboard
    /// </summary>
    private void KeyboardBackspacePressed()
    {
      // Backspace on an empty value does nothing and does not redraw.
      if (iValue.Length > 0)
      {
        iValue = iValue.Remove(iValue.Length - 1, 1);
        UpdateValueLabelDisplay();
      }
    }

    /// <summary>
    /// Method called when the clear key is pressed on the keyboard
    /// </summary>
    private void KeyboardClearPressed()
    {
      if (iValue.Length > 0)
      {
        iValue = string.Empty;
        UpdateValueLabelDisplay();
      }
    }
  }
}
