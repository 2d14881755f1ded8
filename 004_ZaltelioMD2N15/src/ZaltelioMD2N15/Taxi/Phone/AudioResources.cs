/*
 * Abstract set of raw resource ids, one per app sound, with a factory that picks the concrete set
 * by device manufacturer.
 */
using System;

namespace Zaltelio.Droid.Audio
{
    abstract class AudioResources
    {
        public abstract int Beep { get; }

        public abstract int BidBeep { get; }

        public abstract int ButtonClick { get; }

        public abstract int JobReceived { get; }

        public abstract int MessageAlert { get; }

        public abstract int UrgentMessage { get; }

        internal static AudioResources GetAudioResourcesCompatibleWithThisDevice()
        {
            String lManu = Android.OS.Build.Manufacturer;
            // Only manufacturers whose name starts with "LGE" get the MP3 set; every other device
            // gets Ogg Vorbis.
            if (lManu.StartsWith("LGE"))
            {
                return new AudioResourcesMP3();
            }
            
            return new AudioResourcesOggVorbis();
        }
    }
}
