// Stand-in for Android.Media.MediaPlayer and MediaError (Mono.Android): a silent player whose state is kept
// (the sound files are absent): it plays from Start until Stop, or for a moment when not looping.
using System;

namespace Android.Media
{
    public enum MediaError
    {
        Unknown = 1,
        ServerDied = 100
    }

    public class MediaPlayer : Java.Lang.Object
    {
        // How long a sound that does not loop plays
        private const int KSoundLengthMs = 500;

        private readonly object iLock = new object();
        private bool iStarted;
        private bool iReleased;
        private int iStartTime;

        public interface IOnErrorListener
        {
            bool OnError(MediaPlayer aPlayer, MediaError aWhat, int aExtra);
        }

        public static MediaPlayer Create(Android.Content.Context aContext, int aResourceId)
        {
            return new MediaPlayer();
        }

        public bool Looping { get; set; }

        public bool IsPlaying
        {
            get
            {
                lock (iLock)
                {
                    return iStarted && (Looping || Environment.TickCount - iStartTime < KSoundLengthMs);
                }
            }
        }

        // The silent player never fails, so the listener is never called.
        public void SetOnErrorListener(IOnErrorListener aListener)
        {
        }

        public void Start()
        {
            lock (iLock)
            {
                iStarted = !iReleased;
                iStartTime = Environment.TickCount;
            }
        }

        public void Stop()
        {
            lock (iLock)
            {
                iStarted = false;
            }
        }

        public void Reset()
        {
            lock (iLock)
            {
                iStarted = false;
            }
        }

        public void SetDataSource(Android.Content.Context aContext, Android.Net.Uri aUri)
        {
        }

        public void Prepare()
        {
        }

        public void SetVolume(float aLeftVolume, float aRightVolume)
        {
        }

        public void Release()
        {
            lock (iLock)
            {
                iStarted = false;
                iReleased = true;
            }
        }
    }
}
