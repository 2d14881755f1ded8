/*
 * Text-to-speech volume channel whose changes go straight to the speech engine once it is
 * initialised, instead of raising LevelChanged.
 */
using Zaltelio.Core.Speech;

namespace Zaltelio.Core.Sound
{
	public class TTSVolume : Volume
	{
		public TTSVolume(int aLevel, string aName, bool aMute)
			: base(VolumeType.TextToSpeach, aLevel, aName, aMute)
		{
		}

		protected override void VolumeChanged( int aLevel )
		{
			if ( TextToSpeech.Initialised == true )
				TextToSpeech.SetVolume( ( uint )aLevel );
		}
	}
}
