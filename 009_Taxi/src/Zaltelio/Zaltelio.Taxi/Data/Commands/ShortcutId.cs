/*
 * Gives each shortcut a fixed int value, numbered in order from Jobs at 0 to DocumentNumber at 27
 * with no gaps.
 */
namespace Zaltelio.Taxi.Data.Commands
{
	public enum ShortcutId : int
	{
		Jobs = 0,
		Messages = 1,
		Zones = 2,
		Map = 3,
		Bids = 4,
		BreakRequest = 5,
		VoiceRequest = 6,
		Emergency = 7,
		Status = 8,
		NoJob = 9,
		Recover = 10,
		Outside = 11,
		Ringback = 12,
		PickedUp = 13,
		LoyaltyCard = 14,
		SoonToClear = 15,
		Clear = 16,
		Fare = 17,
		CreditCard = 18,
		LongBreak = 19,
		DroppedOff = 20,
		ShortBreak = 21,
		ZoneEnquiry = 22,
		Commands = 23,
		CancelRequests = 24,
		PhoneCustomer = 25,
		Navigation = 26,
		/// <summary>
		/// The trailing comma after the last member is legal C# and adds no member.
		/// </summary>
		DocumentNumber = 27,
	}

}
