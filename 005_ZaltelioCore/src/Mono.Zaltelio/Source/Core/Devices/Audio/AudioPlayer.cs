/*
 * Maps each Sounds value to a wave file in the file system's sounds directory and passes it to the
 * current operating-system layer to start or stop. Play and Stop both resolve the file first. When
 * a sound has no file, they return false without calling the OS. Monitor does nothing here.
 * Subclasses override these virtual members, as DelayAudioPlayer does to hold plays back until the
 * amplifier is on.
 */
using Zaltelio.VirtualFileSystem;
using Zaltelio.OperatingSystems;
using Zaltelio.Core.Sound;

namespace Zaltelio.Devices.Audio
{
    /// <summary>
    /// Handles playing an audio sound
    /// </summary>
    public class AudioPlayer
    {
        /// <summary>
        /// Sets the audio volume to maximum
        /// </summary>
        public virtual void MaxVolume()
        {
            // The volume mask comes from the current device and is passed through unchanged.
            OpSystem.Current.AudioMaxVolume(Device.Current.VolumeMask);
        }

        /// <summary>
        /// Plays the specified sound.
        /// </summary>
        /// <param name="aSound">The sound.</param>
        /// <param name="aVolume">The volume.</param>
        /// <param name="aLoop">To loop the sound.</param>
        /// <returns>
        /// True, if sound was played.
        /// </returns>
        public virtual bool Play( Sounds aSound, int aVolume, bool aLoop )
        {
            string filename = GetSoundFilename(aSound);
            // The check short-circuits: an unmapped sound gives an empty name, so SoundStart is
            // never called and the result is false.
            return ( filename.Length > 0 && OpSystem.Current.SoundStart(filename, aVolume, aLoop) );
        }

        public virtual bool Stop(Sounds aSound)
        {
            string filename = GetSoundFilename(aSound);
            // Stopping is keyed by file name, so sounds that share a file, such as ButtonClick and
            // CardSwipeSuccess, cannot be told apart here.
            return (filename.Length > 0) && OpSystem.Current.SoundStop(filename);
        }

        public virtual void Monitor()
        {
        }

        /// <summary>
        /// Several values share one file, and any value not listed keeps the empty string. A mapped
        /// value gives the directory and file joined by a backslash, e.g. SoundsDirectory followed
        /// by \Beep.wav.
        /// </summary>
        private string GetSoundFilename(Sounds aSound)
        {
            string file = string.Empty;

            switch (aSound)
            {
                case Sounds.ButtonClick:
                case Sounds.CardSwipeSuccess: file = "ButtonClick.wav"; break;
                case Sounds.Beep: file = "Beep.wav"; break;
                case Sounds.JobReceived:
                case Sounds.ProgrammingComplete: file = "JobReceived.wav"; break;
                case Sounds.BidBeep: file = "BidBeep.wav"; break;
                case Sounds.SoundTest:
                case Sounds.MessageAlert:
                case Sounds.CardSwipeFail: file = "MessageAlert.wav"; break;
                case Sounds.UrgentMessage: file = "UrgentMessage.wav"; break;
            }

            if (file.Length > 0)
            {
                return string.Format("{0}\\{1}", FileSystem.Current.SoundsDirectory, file);
            }
            return string.Empty;
        }
    }
}
