/*
 * Supplies the Ogg Vorbis variants of the six app sounds, each property returning the matching
 * generated raw resource id. AudioResources hands out this set for every device whose manufacturer
 * name does not start with LGE.
 */
using Android.Content;
using Android.Media;
using Android.Runtime;
using Zaltelio.Core.Sound;
using Zaltelio.OperatingSystems;
using Android.Net;
using Zaltelio.Droid;

namespace Zaltelio.Droid.Audio
{
    class AudioResourcesOggVorbis : AudioResources
    {
        /// <summary>
        /// Each getter returns a generated constant and allocates nothing, so the new instance made
        /// on every lookup costs little.
        /// </summary>
        public override int Beep
        {
            get { return Zaltelio.Droid.Resource.Raw.Beep_OGG; }
        }

        public override int BidBeep
        {
            get { return Zaltelio.Droid.Resource.Raw.BidBeep_OGG; }
        }

        public override int ButtonClick
        {
            get { return Zaltelio.Droid.Resource.Raw.ButtonClick_OGG; }
        }

        public override int JobReceived
        {
            get { return Zaltelio.Droid.Resource.Raw.JobReceived_OGG; }
        }

        public override int MessageAlert
        {
            get { return Zaltelio.Droid.Resource.Raw.MessageAlert_OGG; }
        }

        public override int UrgentMessage
        {
            get { return Zaltelio.Droid.Resource.Raw.UrgentMessage_OGG; }
        }
    }
}
