using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.GenericList;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Simple class for interacting with forms defined at the dispatcher, and sent to the driver
	/// using the DriverForm service.
	/// </summary>
	class FormRequestScreen : EditableListDataPopUp
	{
		public FormRequestScreen() : base("FormRequestScreen", "FormRequestScreen.Title")
		{
		}

		public override void OnEnterScreen()
		{
			// The form source is rebound on every entry, so the latest form sent to the driver is
			// the one shown.
			this.DataSource = TaxiDataSource.Current.FormRequest;
			base.OnEnterScreen();
		}

		protected override void OkClicked()
		{
			// The base handling runs first, before the response is sent.
			base.OkClicked();
			
			// Ensure that the editable data is ready to commit, and that grabs it
			//	and sends it away.
			TaxiDataSource.Current.SendFormResponse();
		}

		// Only select items with editiable fields
		protected override bool IsEditable(GenericDataRow aRow)
		{
			// A row whose numeric entry allows zero characters has nothing to enter, so it is
			// skipped even if the base would allow it.
			return base.IsEditable(aRow) &&
				aRow.NumericEntryValue.MaximumLength > 0;
		}
	}
}
