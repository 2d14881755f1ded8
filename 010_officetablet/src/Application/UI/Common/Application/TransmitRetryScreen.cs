using Zaltelio.Taxi.Data;
using Zaltelio.UI.Application.Input;

namespace Zaltelio.UI.Application
{
	/// <summary>
	/// Shown when the base has not answered a message: the driver sends it again or gives it up.
	/// </summary>
	internal class TransmitRetryScreen : GenericYesNoScreen
	{
		public TransmitRetryScreen()
			: base("TransmitRetryScreen", true)
		{
			this.Title = "TransmitRetryScreen.Title";
			iYesButton.Theme = "RetryButton";
			iNoButton.Theme = "LargeCancelButton";
		}

		/// <summary>
		/// Sets the message for what was awaited.
		/// </summary>
		public void SetMessage(AwaitDataMode aMode)
		{
			iQuestionLabel.Text = (aMode == AwaitDataMode.None) ? "TransmitRetryScreen.Message" : "TransmitRetryScreen.Message." + aMode;
			this.Invalidate();
		}

		protected override void OnYesButtonClicked()
		{
			this.Visible = false;
			TaxiDataSource.Current.ReTransmit(true);
		}

		protected override void OnNoButtonClicked()
		{
			this.Visible = false;
			TaxiDataSource.Current.ReTransmit(false);
		}
	}
}
