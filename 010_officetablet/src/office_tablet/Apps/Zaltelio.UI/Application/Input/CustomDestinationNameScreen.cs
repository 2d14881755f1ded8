using UI = Zaltelio.UI;
using Taxi = Zaltelio.Taxi;
using Locales = Zaltelio.Locales;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Derived class used for editing the custom destination name
  /// </summary>
  class CustomDestinationNameScreen : TextEntryScreen
  {
    /// <summary>
    /// Initialises a new instance of the <see cref="CustomDestinationNameScreen"/> class
    /// </summary>
    public CustomDestinationNameScreen()
      : base("CustomDestinationNameScreen", true)
    {
    }

    /// <summary>
    /// Called when the ok button is clicked
    /// </summary>
    protected override void OkButtonClicked()
    {
      // The base call copies the edited text into the data source before it is checked.
      base.OkButtonClicked();
      // If the name is refused, the pop-up stays open for another attempt.
      if (Taxi.Data.TaxiDataSource.Current.SetEditCustomDestinationName(Value))
      {
        // Close this pop-up
        Visible = false;
        // And move to the next one
        Taxi.Data.TaxiDataSource.Current.WindowManager.BringToFront(
          "CustomDestinationLocationScreen");
      }
    }

    /// <summary>
    /// Method called when we enter the custom destination name screen
    /// </summary>
    public override void OnEnterScreen()
    {
      // A new data source is built on every entry, so editing starts from the current destination
      // name.
      SetDataSource(new Taxi.Data.TextEntryValue("CustomDestinationTitle.Name",
        Taxi.Data.TaxiDataSource.Current.EditCustomDestination.Name, 30));
      base.OnEnterScreen();
    }
  }
}
