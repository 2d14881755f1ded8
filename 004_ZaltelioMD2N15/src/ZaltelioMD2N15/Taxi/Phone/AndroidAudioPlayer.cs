/*
 * Plays the app's named sounds through Android MediaPlayer. Each sound maps to a raw resource id
 * chosen for this device's audio format. One lazily created Media wrapper is kept per resource id,
 * so sounds that share a resource also share a player. Play and Stop look up the wrapper under a
 * single lock, and Media creates, restarts or releases its MediaPlayer. Failures are caught,
 * logged and reported as false.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Media;
using Android.Runtime;
using Zaltelio.Core.Sound;
using Zaltelio.Droid.Audio;
using Zaltelio.OperatingSystems;
using Android.Net;

namespace Zaltelio.Devices.Audio
{
    class AndroidAudioPlayer : AudioPlayer
    {
        private class Media : Java.Lang.Object, MediaPlayer.IOnErrorListener
        {
            private int iResource;
            private Android.Net.Uri iUri;
            private MediaPlayer iMediaPlayer;
            private bool iReusePlayer;

            public Media (int aResource)
            {
                iResource = aResource;
                // This URI points at the raw resource within this package; it is used only when an
                // existing player is reset and given a new data source.
                iUri = Android.Net.Uri.Parse("android.resource://" + AndroidAppContext.MainActivity.PackageName + "/" + iResource);

                string lManufacturer = Android.OS.Build.Manufacturer;
                // Reuse means starting a stopped player again without resetting and re-preparing
                // it; it is on only below Jelly Bean and only for manufacturers other than the two
                // listed.
                iReusePlayer = lManufacturer != "LENOVO" && lManufacturer != "Acer" && Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.JellyBean;
            }

            public int Resource
            {
                get { return iResource; }
            }

            public void Start (int aVolume, bool aLoop)
            {
                // Volume is read as a percentage, so 40 becomes 0.4f for both channels; it is
                // applied just after playback starts.
                float lNormalisedVolume = aVolume / (float)100;

                // There are three cases. With no player, MediaPlayer.Create builds one that is
                // already prepared. A player that is still playing is left alone, and the new
                // volume and loop are ignored. A finished player is reset and prepared again
                // unless reuse is on.
                if (iMediaPlayer == null)
                {
                    iMediaPlayer = MediaPlayer.Create(AndroidAppContext.MainActivity, iResource);
                    iMediaPlayer.SetOnErrorListener(this);
                }
                else if (iMediaPlayer.IsPlaying)
                {
                    return;
                }
                else if (!iReusePlayer)
                {
                    iMediaPlayer.Reset();
                    iMediaPlayer.SetDataSource(AndroidAppContext.MainActivity, iUri);
                    iMediaPlayer.Prepare();
                }

                iMediaPlayer.Looping = aLoop;
                iMediaPlayer.Start();
                iMediaPlayer.SetVolume(lNormalisedVolume, lNormalisedVolume);
            }

            public void Stop ()
            {
                // Stop fully releases the player and drops it, so the next Start creates a new
                // one; with no player it does nothing.
                if (iMediaPlayer != null)
                {
                    iMediaPlayer.Stop();
                    iMediaPlayer.Release();
                    iMediaPlayer.Dispose();
                    iMediaPlayer = null;
                }
            }

            bool MediaPlayer.IOnErrorListener.OnError (MediaPlayer mp, MediaError what, int extra)
            {
                System.Diagnostics.Debug.WriteLine(string.Format("what = {0}, extra = {1}", what, extra));
                // Returning false marks the error as unhandled, so Android goes on to call a
                // completion listener; none is set here.
                return false;
            }
        }

        /// <summary>
        /// Serialises Play and Stop, so that lookup-or-create in iPlayers and changes to player
        /// state do not interleave between threads.
        /// </summary>
        private object iLock = new object();
        /// <summary>
        /// Grows by one entry per distinct resource id and is never emptied; a stopped Media stays
        /// in it with a null player.
        /// </summary>
        private List<Media> iPlayers = new List<Media>();

        public override void MaxVolume()
        {
            try
            {
                AudioManager lAudioManager = (AudioManager)AndroidAppContext.GetSystemService(Context.AudioService);
                int lMaxVolume = lAudioManager.GetStreamMaxVolume(Stream.Music);
                lAudioManager.SetStreamVolume(Stream.Music, lMaxVolume, 0);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
            }
        }

        public override bool Play(Sounds aSound, int aVolume, bool aLoop)
        {
            try
            {
                lock (iLock)
                {
                    Media lMedia = GetPlayer(aSound);
                    lMedia.Start(aVolume, aLoop);
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return false;
            }

            return true;
        }

        public override bool Stop(Sounds aSound)
        {
            try
            {
                lock (iLock)
                {
                    Media lMedia = GetPlayer(aSound);
                    // Stopping a sound that never played still creates and stores a Media, whose
                    // Stop then does nothing.
                    lMedia.Stop();
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.Message);
                return false;
            }

            return true;
        }

        private Media GetPlayer (Sounds aSound)
        {
            // The resource set is chosen again on each lookup; it depends only on the
            // manufacturer, so it yields the same ids every time.
            AudioResources lAudioResources = AudioResources.GetAudioResourcesCompatibleWithThisDevice();

            // Beep is the fallback for any sound not named in the switch.
            int lResource = lAudioResources.Beep;

            switch (aSound)
            {
                case Sounds.Beep:
                case Sounds.CurrentBooked:
                    lResource = lAudioResources.Beep;
                    break;

                case Sounds.ButtonClick:
                case Sounds.StdInteract:
                    lResource = lAudioResources.ButtonClick;
                    break;

                case Sounds.BidBeep:
                    lResource = lAudioResources.BidBeep;
                    break;

                case Sounds.BookingArrived:
                case Sounds.CallBookingBeep:
                    lResource = lAudioResources.JobReceived;
                    break;

                case Sounds.MessageReceived:
                case Sounds.DriverMessage:
                case Sounds.CallGateBuzz:
                    lResource = lAudioResources.MessageAlert;
                    break;

                case Sounds.UrgentMessageReceived:
                    lResource = lAudioResources.UrgentMessage;
                    break;
            }

            // Linear search by resource id. For example, DriverMessage and CallGateBuzz both map
            // to MessageAlert and get the same Media, so stopping one stops the other.
            foreach (Media media in iPlayers)
            {
                if (media.Resource == lResource)
                {
                    return media;
                }
            }

            Media lMedia = new Media(lResource);
            iPlayers.Add(lMedia);
            return lMedia;
        }
    }
}
