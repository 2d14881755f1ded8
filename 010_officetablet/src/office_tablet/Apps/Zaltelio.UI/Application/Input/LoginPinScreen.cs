using Zaltelio.Taxi.Data;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Login PIN entry pop-up, asked for by the dispatch base; the PIN is sent back to it
  /// </summary>
  class LoginPinScreen : GenericNumericEntryScreen
  {
    /// <summary>
    /// Initialises a new instance of the <see cref="LoginPinScreen"/> class
    /// </summary>
    public LoginPinScreen()
      : base("LoginPinScreen", false)
    {
    }

    /// <summary>
    /// Called when the ok button is clicked: hides the pop-up and sends the PIN
    /// </summary>
    protected override void OkButtonClicked()
    {
      Visible = false;
      TaxiDataSource.Current.SendLoginPin(Value);
    }
  }
}
