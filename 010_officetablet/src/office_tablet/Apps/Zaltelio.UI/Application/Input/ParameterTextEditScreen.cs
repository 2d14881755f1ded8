using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Edits a text parameter's value
  /// </summary>
  class ParameterTextEditScreen : TextEntryScreen
  {
    /// <summary>the parameter being edited</summary>
    private Parameter iDataSource;

    /// <summary>
    /// The parameter to edit
    /// </summary>
    public Parameter DataSource
    {
      get { return iDataSource; }
      set
      {
        iDataSource = value;
        SetDataSource(new TextEntryValue(iDataSource.Name, iDataSource.GetValueString(), -1));
      }
    }

    /// <summary>
    /// Whether an accepted value is saved at once
    /// </summary>
    public bool SaveOnChange { get; set; }

    /// <summary>
    /// Initialises a new instance of the <see cref="ParameterTextEditScreen"/> class
    /// </summary>
    public ParameterTextEditScreen()
      : base("ParameterTextEditScreen", false)
    {
    }

    /// <summary>
    /// Called when the ok button is clicked: sets the parameter's value
    /// </summary>
    protected override void OkButtonClicked()
    {
      base.OkButtonClicked();
      Visible = false;
      iDataSource.SetValueByString(Value);

      if (SaveOnChange)
      {
        TaxiDataSource.Current.SaveParameters(Configuration.Current);
      }
    }
  }
}
