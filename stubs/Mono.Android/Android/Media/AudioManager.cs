// Stand-in for Android.Media.AudioManager and Stream (Mono.Android): stream volumes from 0 to 15 (15 until set), kept here.
using System.Collections.Generic;

namespace Android.Media
{
    public enum Stream
    {
        VoiceCall = 0,
        System = 1,
        Ring = 2,
        Music = 3,
        Alarm = 4,
        Notification = 5
    }

    [Android.Content.SystemService(Android.Content.Context.AudioService)]
    public class AudioManager : Java.Lang.Object
    {
        private const int KMaxVolume = 15;

        private readonly Dictionary<Stream, int> iVolumes = new Dictionary<Stream, int>();

        private AudioManager()
        {
        }

        public int GetStreamMaxVolume(Stream aStream)
        {
            return KMaxVolume;
        }

        public int GetStreamVolume(Stream aStream)
        {
            lock (iVolumes)
            {
                int lIndex;
                return iVolumes.TryGetValue(aStream, out lIndex) ? lIndex : KMaxVolume;
            }
        }

        /// <summary>
        /// The flags are ignored here; Android acts on them, for example by showing the volume
        /// panel.
        /// </summary>
        public void SetStreamVolume(Stream aStream, int aIndex, int aFlags)
        {
            lock (iVolumes)
            {
                iVolumes[aStream] = System.Math.Max(0, System.Math.Min(KMaxVolume, aIndex));
            }
        }
    }
}
