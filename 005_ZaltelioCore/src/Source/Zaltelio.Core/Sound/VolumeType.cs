/*
 * Volume channels, with aliases that share values: Gsm and GprsSpeaker both equal GsmVoice.
 */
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
		Gsm = GsmVoice,
		GprsSpeaker = GsmVoice,
		RadioSpeaker = Radio,
		Map = Navigation,
    }
}
