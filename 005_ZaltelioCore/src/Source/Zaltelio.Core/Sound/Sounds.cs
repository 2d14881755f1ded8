/*
 * Identifies sounds to play. The later members are aliases that share an earlier value, so
 * CardSwiped equals CardSwipeSuccess, and NewJob, BookingArrived and MdtJobOffer all equal
 * JobReceived.
 */
namespace Zaltelio.Core.Sound
{
    public enum Sounds
    {
        None,
        ButtonClick,
        Beep,
		SoundTest,
		JobReceived,
		BidBeep,
		MessageAlert,
		UrgentMessage,
		CardSwipeSuccess,
		CardSwipeFail,
		ProgrammingComplete,
		Error,
		Configured,
		ScaleTick,
		DriverMessage,
		CallBookingBeep,
		CallGateBuzz,
		CurrentBooked,
		StdInteract,
		MdtJobRejectedAck,
		CardSwiped = CardSwipeSuccess,
		BadCardSwipe = CardSwipeFail,
		Message = MessageAlert,
		MessageReceived = MessageAlert,
		UrgentMessageReceived = UrgentMessage,
		NewJob = JobReceived,
		BookingArrived = JobReceived,
		MdtJobOffer = JobReceived,
    }
}
