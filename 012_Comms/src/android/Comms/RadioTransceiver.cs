/*
 * Base for a link that carries packets to the base. Subclasses start, stop, send and change
 * channels, and pass each incoming packet to OnMessageReceived, which raises MessageReceived.
 * Dispose forwards to Dispose(bool), which is empty here for subclasses to override.
 */
using System;
using Zaltelio.Parameters;

namespace Comms
{
    /// <summary>
    /// A radio (or cable) link that carries packets to and from the base.
    /// </summary>
    public abstract class RadioTransceiver : IDisposable
    {
        public event GprsMessageReceivedDelegate MessageReceived;

        public abstract bool Start();
        public abstract void Stop();
        public abstract bool Send(byte[] msg, bool aIsAck);
        public abstract bool ChangeRadioChannel(byte aChannel, Globals.ChannelChangeFlags aFlags);
        public abstract void SetDefaultChannel();
        public abstract void RadioVoiceVolumeChanged(int aLevel);

        protected void OnMessageReceived(byte[] aMsg)
        {
            // The event is read once into a local, so a handler removed on another thread after
            // the null check still gets called rather than leaving a null.
            GprsMessageReceivedDelegate handler = MessageReceived;
            if (handler != null)
            {
                handler(aMsg);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool aDisposing)
        {
        }
    }
}
