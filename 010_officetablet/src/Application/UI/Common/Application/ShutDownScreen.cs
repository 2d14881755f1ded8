/*
 * Asks before shutting down: Yes hides the popup and then calls ShutDown(false) on the data
 * source, while No only hides it.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Application.Input;

namespace Zaltelio.UI.Application
{
	/// <summary>
	/// Asks the driver to confirm switching the terminal off.
	/// </summary>
	internal class ShutDownScreen : GenericYesNoScreen
	{
		public ShutDownScreen()
			: base("ShutDownScreen", false)
		{
			this.Title = "ShutDownScreen.Title";
			iQuestionLabel.Text = "ShutDownScreen.Question";
		}

		protected override void OnYesButtonClicked()
		{
			this.Visible = false;
			TaxiDataSource.Current.ShutDown(false);
		}

		protected override void OnNoButtonClicked()
		{
			this.Visible = false;
		}
	}
}
