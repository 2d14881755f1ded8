using Zaltelio.Taxi.Data.Jobs;


namespace Zaltelio.Taxi.Data.Commands
{
	//	Indicates the type of action that is required after asking the user to confirm the command.
	public enum CommandAction : int
	{
		/// <summary>
		/// Values are implicit from 0, so reordering members changes the number behind each name.
		/// </summary>
		SendMessage,
		Fare,
		CreditCard,
		Bid,
		Plot,
		EtaCallback,
		DocNumber,
		LoyaltyCard,
		VoiceChannel1,
		VoiceChannel2,
		ZoneEnquiry,
		VehicleQuery
	}
}
