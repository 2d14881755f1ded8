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
    }
}
