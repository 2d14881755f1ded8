/*
 * Pop-up list over the credit card information; OK runs the base handling first and then sends
 * that information.
 */
using Zaltelio.Taxi.Data;

namespace Zaltelio.Taxi.Application
{
	class CreditCardScreen : EditableListDataPopUp
	{
		public CreditCardScreen()
			: base("CreditCardScreen", "CreditCardScreen.Title")
		{
			DataSource = TaxiDataSource.Current.CreditCardInformation;
		}

		protected override void OkClicked()
		{
			base.OkClicked();
			TaxiDataSource.Current.SendCreditCardInfo();
		}
	}
}
