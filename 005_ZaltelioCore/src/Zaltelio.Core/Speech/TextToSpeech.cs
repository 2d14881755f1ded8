/*
 * Thin static wrapper that routes text-to-speech setup, volume and speaking to the current
 * operating system layer.
 */
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Core.Sound;
using Zaltelio.Devices.Audio;

namespace Zaltelio.Core.Speech
{
	public class TextToSpeech
	{
		private static AmpController iAmpController = new AmpController();

		private static string UpdateLicense()
		{
			return string.Empty;
		}

		public static bool Initialised
		{
			get { return OpSystem.Current.IsInitialised(); }
		}

		public static bool Initialise()
		{
			string speechLicenseTextToSpeak = UpdateLicense();

			CountryCode countryCodeId = Locale.Current.CountryCodeId;
			// Voice and language come from the current locale, and the starting volume is the
			// effective TTS level, so Volumes.Current must already be set.
			if (OpSystem.Current.InitialiseTextToSpeech(Locale.GetTTSVoice(countryCodeId), Locale.GetTTSLanguage(countryCodeId), (uint)Volumes.Current.TextToSpeach.Level))
			{
				iAmpController.TurnOnAsync();

				// With an empty license text, success depends only on engine initialisation.
				// Otherwise the text must also be spoken.
				if (speechLicenseTextToSpeak.Length == 0 || OpSystem.Current.Speak(speechLicenseTextToSpeak) == true)
					return true;
			}
			return false;
		}

		public static bool SetVolume( uint aVolume )
		{
			return OpSystem.Current.SetVolume( aVolume );
		}

		public static uint GetVolume()
		{
			return OpSystem.Current.GetVolume();
		}

		//  Returns:    True if string successfully spoken, false otherwise.
		public static bool Speak( string aTextToSay )
		{
			return OpSystem.Current.Speak( aTextToSay );
		}
	}
}
