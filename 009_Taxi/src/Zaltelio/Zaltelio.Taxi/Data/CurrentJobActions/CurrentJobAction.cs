using System;
using Zaltelio.Taxi.Data.Jobs;


namespace Zaltelio.Taxi.Data.CurrentJobActions
{
	/// <summary>
	/// Provides options for performing an action relating to the vehicle's current status.
	/// </summary>
	public enum CurrentJobAction
	{
		/// <summary>
		/// Values are implicit, so inserting an action inside a group renumbers every action after
		/// it.
		/// </summary>
		Navigate_Pickup,
		Command_NoJob,
		Command_Outside,
		Command_Ringback,
		Command_PickedUp,

		Navigate_Destination,
		Command_SoonToClear,
		Command_Clear,

		Command_Fare,
		Command_CreditCard,
		Command_LoyaltyCard,

		Command_LongBreak,
		Command_Recover,
		Command_Plot,
		Command_Emergency,
		Command_PassengerPickedUp,
		Command_PassengerDroppedOff,
		Command_VoiceRequest,
		Command_ShortBreak,
		Command_CancelRequests,
		Screen_Commands,
		Command_PhoneCustomer,
		Screen_Navigation,
		Command_DocumentNumber,
		Screen_Zones,
		Command_SelectDestination
	}

	/// <summary>
	/// The screens that a job action should appear on.
	/// </summary>
	[Flags]
	public enum JobActionScreen
	{
		//	Used for associating actions to multiple screens.


		Pickup = 0x0001,
		PickupMulti = 0x0002,

		Via = 0x0004,
		/// <summary>
		/// ViaMulti uses 0x40 because 0x08 to 0x20 are already taken, so bit order does not follow
		/// member order.
		/// </summary>
		ViaMulti = 0x0040,

		Destination = 0x0008,
		DestinationMulti = 0x0010,

		Meter = 0x0020,
		Info = 0x0080,

		/// <summary>
		/// 3 = Pickup | PickupMulti; 67 = 0x01 | 0x02 | 0x40, which adds ViaMulti.
		/// </summary>
		PickupAny = 3,
		PickupAnyViaMulti = 67,
		/// <summary>
		/// 103 = Pickup | PickupMulti | Via | Meter | ViaMulti (0x01+0x02+0x04+0x20+0x40), with no
		/// Destination bits.
		/// </summary>
		PickupViaMeter = 103,
		/// <summary>
		/// 24 = Destination | DestinationMulti; 56 adds Meter (0x20); 48 is DestinationMulti |
		/// Meter.
		/// </summary>
		DestinationAny = 24,
		DestinationAnyMeter = 56,
		DestinationMultiMeter= 48,
		/// <summary>
		/// 82 = PickupMulti | DestinationMulti | ViaMulti (0x02+0x10+0x40).
		/// </summary>
		Multi = 82,

		/// <summary>
		/// 0xFF covers all eight defined bits, so a new bit above 0x80 would fall outside Any.
		/// </summary>
		Any = 0xFF
	}
}
