using Zaltelio.Devices;

namespace Zaltelio.Core.Sound
{
	public class SoundPlayer
	{
		public const int MaxVolume = 100;
		
		//  Returns:    True if sound successfully played, false otherwise.
		public static bool Play(Sounds aSound, int aVolume, bool aLoop)
		{
			// Silence or no sound counts as success and never reaches the device.
			if (aVolume == 0 || aSound == Sounds.None)
				return true;

			int volume = GetVolume(aVolume);
			return Device.Current.AudioPlayer.Play(aSound, volume, aLoop);
		}

		public static bool Play(Sounds aSound, int aVolume)
		{
			return Play(aSound, aVolume, false);
		}

		//  Returns:    True if sound stopped, false otherwise.
		public static bool Stop(Sounds aSound)
		{
			return Device.Current.AudioPlayer.Stop(aSound);
		}

		/// <summary>
		/// Maps 0-100 onto MinimumVolume..MaxVolume; with minimum 45, level 50 gives 45 + 27.5,
		/// truncated to 72.
		/// </summary>
		private static int GetVolume( int aVolume )
		{
			double volRange = MaxVolume - Device.Current.MinimumVolume;	//	e.g. 100 -45 = 55.
			double increment = volRange / 100;	//	multiplier to use for extra volume.
			double addedVolume = ( aVolume * increment );	//	required volume.
			return ( int )( Device.Current.MinimumVolume + addedVolume );	//	e.g. 45 + sound VolumeConfig.
		}
	}
}
