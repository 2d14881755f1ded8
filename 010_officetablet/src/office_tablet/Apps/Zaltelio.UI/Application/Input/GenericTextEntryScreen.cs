using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.Data;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Text entry pop-up: the accepted value goes back to MainForm.OnValueEntryAccepted with the entry's action
  /// </summary>
  class GenericTextEntryScreen : TextEntryScreen
  {
    /// <summary>the action of the entry</summary>
    private ValueEntryAction iAction;

    /// <summary>
    /// Initialises a new instance of the <see cref="GenericTextEntryScreen"/> class
    /// </summary>
    /// <param name="aName">screen name</param>
    /// <param name="aShowMeter"><c>true</c> to show the meter</param>
    public GenericTextEntryScreen(string aName, bool aShowMeter)
      : base(aName, aShowMeter)
    {
    }

    /// <summary>
    /// Sets the value to edit and the action its acceptance takes
    /// </summary>
    public void Setup(TextEntryValue aValue, ValueEntryAction aAction)
    {
      iAction = aAction;
      SetDataSource(aValue);
    }

    /// <summary>
    /// Called when the ok button is clicked: hides the pop-up and hands the value on
    /// </summary>
    protected override void OkButtonClicked()
    {
      base.OkButtonClicked();
      Visible = false;
      MainForm.Instance.OnValueEntryAccepted(iAction, Value);
    }
  }
}
