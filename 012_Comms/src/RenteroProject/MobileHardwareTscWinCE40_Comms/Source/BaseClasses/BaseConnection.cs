using Zaltelio.Comms;
using CommsPacket = Zaltelio.Comms.Protocol.Packet;
using Zaltelio.Comms.EventLog;

namespace Comms
{
    /// <summary>
    /// Allows us to listen to what's going on with a connection. Plays the observer pattern.
    /// </summary>
    public interface IBaseConnectionObserver
    {
        /// <summary>
        /// Called when an application level acknowledge is received from the connection.
        /// </summary>
        void OnAckReceived(BaseConnection aConnection);

        /// <summary>
        /// Called when we have application level data from the connection.
        /// </summary>
        void OnDataReceived(CommsPacket aPacket);

        /// <summary>
        /// Called just when a ping has been sent.
        /// </summary>
        void OnPingSent();

        /// <summary>
        /// Called when a ping ack has been received.
        /// </summary>
        void OnPingAckReceived();

        /// <summary>
        /// Called when a connection state changes.
        /// </summary>
        void OnConnectionStateChanged(byte aChannel, Zaltelio.Parameters.GprsConnectionState aState);

        /// <summary>
        /// All system messages are sent via (broadcast) to the observer
        /// </summary>
        void OnSystemDataReceived(Zaltelio.Parameters.Globals.CommsChannelType aChannelType);

        /// <summary>
        /// Called whenever the state engine needs to send an ack.
        /// All implementers of this interface need to be able to send 
        /// STACK/HACK etc form here.
        /// </summary>
        bool BuildAndSendAck(ref CommsPacket aPacket, BaseConnection aConnection);

        void UpdateChannelEndPoints(Zaltelio.Parameters.Registration.ChannelEndPoints aEndPoints);
    }

    /// <summary>
    /// Intended to broadcast information regarding data transmissions to interested 
    /// parties eg: Display components.
    /// </summary>
    public interface IChannelBusyObserver
    {
        /// <summary>
        /// Called when there is a state change with regard to whether we're busy or not.
        /// </summary>
        void OnChannelBusyStateChange(bool aBusy);
    }
}
