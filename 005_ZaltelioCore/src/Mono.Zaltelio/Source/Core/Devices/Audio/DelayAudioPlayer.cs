/*
 * Holds playback back until the amplifier is powered. Play starts an asynchronous amplifier
 * turn-on, queues the request and returns at once. Monitor, called repeatedly, plays one queued
 * request per call, in order, once the amplifier reports on. When the queue is empty, Monitor
 * checks about every 100 ms whether audio is still playing, and releases the amplifier after three
 * idle checks in a row. The request list is shared by Play, Stop and Monitor under iLock.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Core.Sound;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Devices.Audio
{
    public class DelayAudioPlayer : AudioPlayer
    {
        private class PlayRequest
        {
            public Sounds Sound;
            public int Volume;
            public bool Loop;
            
            public PlayRequest(Sounds aSound, int aVolume, bool aLoop)
            {
                Sound = aSound;
                Volume = aVolume;
                Loop = aLoop;
            }
        }

        /// <summary>
        /// Wraps one sound so that its Match method can serve as the predicate for List.RemoveAll.
        /// </summary>
        private class RequestMatcher
        {
            Sounds iSound;

            public RequestMatcher(Sounds aSound)
            {
                iSound = aSound;
            }

            public bool Match(PlayRequest aRequest)
            {
                return ( aRequest.Sound == iSound );
            }
        }

        private object iLock = new object();

        private List<PlayRequest> iRequests = new List<PlayRequest>();

        private AmpController iAmpController = new AmpController();

        /// <summary>
        /// iCheckTime is the tick count of the last play or idle check. iIdleCount counts idle
        /// checks since the last play.
        /// </summary>
        private int iCheckTime;
        private int iIdleCount;

        public override bool Play(Sounds aSound, int aVolume, bool aLoop)
        {
            iAmpController.TurnOnAsync();

            lock (iLock)
            {
                iRequests.Add(new PlayRequest(aSound, aVolume, aLoop));
            }

            // Returns true even though nothing has played yet; the result of the later base Play
            // is not reported.
            return true;
        }

        public override bool Stop(Sounds aSound)
        {
            RequestMatcher matcher = new RequestMatcher(aSound);
            lock (iLock)
            {
                // Removes every queued request for the sound, not just the first, before stopping
                // any copy already playing.
                iRequests.RemoveAll(matcher.Match);
            }

            return base.Stop(aSound);
        }

        public override void Monitor()
        {
            // TickCount wraps, but subtracting two int tick counts in the default unchecked
            // context still gives the elapsed milliseconds across the wrap.
            int time = Environment.TickCount;

            lock (iLock)
            {
                // Nothing happens until the amplifier is on, so queued requests wait while the
                // turn-on is in progress.
                if (iAmpController.IsOn())
                {
                    if (iRequests.Count > 0)
                    {
                        PlayRequest request = iRequests[0];
                        base.Play(request.Sound, request.Volume, request.Loop);
                        iRequests.RemoveAt(0);
                        // A play resets the idle count and restarts the check interval.
                        iIdleCount = 0;
                        iCheckTime = time;
                    }
                    else if (time - iCheckTime > 100)
                    {
                        iCheckTime = time;
                        if (!OpSystem.Current.IsAudioPlaying())
                        {
                            ++iIdleCount;
                            // Example: with checks just over 100 ms apart, the third idle check in
                            // a row releases the amplifier, roughly 300 ms after the queue empties
                            // and audio stops.
                            if (iIdleCount > 2 )
                            {
                                iAmpController.Release();
                            }
                        }
                    }
                }
            }
        }
    }
}
