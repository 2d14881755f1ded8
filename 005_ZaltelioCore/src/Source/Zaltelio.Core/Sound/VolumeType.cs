namespace Zaltelio.Core.Sound
{
    public enum VolumeType
    {
        General,
		MessageAlert,
		BidBeep,
		Navigation,
		TextToSpeach,
		Radio,
		GsmVoice,
    }
}
