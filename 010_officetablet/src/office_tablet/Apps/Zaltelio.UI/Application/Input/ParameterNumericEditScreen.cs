using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;

namespace Zaltelio.UI.Application.Input
{
  /// <summary>
  /// Edits a numeric parameter's value
  /// </summary>
  class ParameterNumericEditScreen : GenericNumericEntryScreen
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
        SetDataSource(new NumericEntryValue(iDataSource.Name, string.Empty, iDataSource.GetValueString(), iDataSource.CreateNumericFormatting()));
      }
    }

    /// <summary>
    /// Whether an accepted value is saved at once
    /// </summary>
    public bool SaveOnChange { get; set; }

    /// <summary>
    /// Initialises a new instance of the <see cref="ParameterNumericEditScreen"/> class
    /// </summary>
    public ParameterNumericEditScreen()
      : base("ParameterNumericEditScreen", false)
    {
    }

    /// <summary>
    /// Called when the ok button is clicked: sets the parameter's value
    /// </summary>
    protected override void OkButtonClicked()
    {
      Visible = false;
      iDataSource.SetValueByString(Value);

      if (SaveOnChange)
      {
        TaxiDataSource.Current.SaveParameters(Configuration.Current);
      }
    }
  }
}
