/*
 * Numbers the purposes of value entry from None at 0 to ClearSignature at 19, with no gaps, so
 * each name maps to one fixed integer.
 */
namespace Zaltelio.Taxi.Data
{
	public enum ValueEntryAction
	{
		/// <summary>
		/// None is 0 implicitly because it is first and has no value assigned.
		/// </summary>
		None,
		BidInZone = 1,
		PlotInZone = 2,
		EnquireInZone = 3,
		VehicleQueryInZone = 4,
		DocumentNumber = 5,
		EtaCallback = 6,
		ExternalCreditCard = 7,
		LoyaltyCardNumber = 8,
		MeterExtras = 9,
		ToolsMenuPassword = 10,
		UserMenuPassword = 11,
		LoyaltyPassword = 12,
		PulseCountManual = 13,
		PulseDistance = 14,	//	Auto pulse count for calibration
		CreditCardTestPassword = 15,
		VoiceCall = 16,
		BluetoothPin = 17,
		ActivationCode = 18,
		ClearSignature = 19,
	}
}
