using Zaltelio.Taxi.Data.Jobs;


namespace Zaltelio.Taxi.Data.Commands
{
//	CommandNumber values that are less than zero are used specially in the online dialog,
//	See: OnlineCommandDialog.
//	If you change the values here -> make sure that OnlineCommandDialog has been updated to reflect the changes too.

	public enum CommandNumber : int
	{
		/// <summary>
		/// The negative values run without gaps from -1 to -11, so a new prompt takes -12 and the
		/// online dialog must handle it.
		/// </summary>
		VehicleQuery = -11,		//	Prompts user for vehicle number
		ZoneEnquiry = -10,		//	Prompts user for zone number
		VoiceChannel2 = -9,		//	Prompts user for phone number
		VoiceChannel1 = -8,		//	Prompts user for phone number
		LoyaltyCard = -7,		//	Prompts user for loyalty card number
		DocNumber = -6,			//	Prompts user for document number
		CreditCard = -5,		//	Prompts user for amount
		EtaCallback = -4,		//	Prompts user for telephone number
		Plot = -3,				//	Prompts user for zone number
		Bid = -2,				//	Prompts user for zone number
		Fare = -1,				//	Prompts user for fare amount

		/// <summary>
		/// Zero separates the dialog-only negative values from the protocol numbers above it.
		/// </summary>
		Start = 0,				//	Default value

			//	Numbers are fixed and cannot be altered as they are part of the protocol.

		LastTransaction = 456,	//	Duplicate transaction
		/// <summary>
		/// Protocol numbers have gaps, so never derive one command from another by arithmetic.
		/// </summary>
		RequestFare = 489,		//	Request an external fare
		PhoneCustomer = 490,	//	Phone Customer
		PaymentTaken = 495,		//	Payment taken
		UndoNoJob = 498,		//	No Job from completed state.
		CancelRequests = 965,	//	Cancel requests
		LimitWork = 966,		//	Limited work
		PassengerPickedUp = 967,	//	Passenger in vehicle.
		PassengerDroppedOff = 968,	//	Passenger Dropped off.
		AcceptVehicle = 970,		//	Accept Vehicle.
		RejectVehicle = 971,		//	Reject Vehicle
		AccountBalance = 972,	//	Account balance query
		DriverTimeLeft = 975,	//	Driver time left
		SoonToClear = 977,		//	driver soon to clear
		LongBreak = 978,		//	Long break from current state
		FinishBreak = 981,		//	Finish Break
		ShortBreak = 982,		//	Short Break
		BidRequest = 983,		//	Request Bid
		AdvBooking = 984,		//	Advanced booking query
		BreakRequest = 985,		//	Break Request
		Yes = 986,				//	Yes
		No = 987,				//	No
		/// <summary>
		/// PickedUp (988) and PassengerPickedUp (967) are distinct protocol numbers and must stay
		/// separate.
		/// </summary>
		PickedUp = 988,			//	Picked up
		VoiceRequest = 990,		//	Voice Request
		Status = 991,			//	Update Status
		Direction = 992,		//	Direction
		Finish = 993,			//	Finish Shift
		Outside = 994,			//	Outside Pickup Location
		Clear = 995,			//	Job Cleared
		Ringback = 996,			//	Ringback Customer
		Recover = 997,			//	Recovered Vehicle
		NoJob = 998,			//	No Job
		Emergency = 999			//	Emergency
	}
}
