/*
 * Eight yes/no prompt purposes, numbered implicitly from CalibrateScreen 0 to
 * ReplaceExistingActivation 7.
 */
namespace Zaltelio.Taxi.Data
{
	public enum YesNoAction
	{
		CalibrateScreen,
		CreditCardTestMode,
		CreditCardTrainingMode,
		ResetShiftTotals,
		ConfirmCommand,
		ExternalCreditCardCancel,
		PrintMeterReceipt,
		ReplaceExistingActivation
	}
}
