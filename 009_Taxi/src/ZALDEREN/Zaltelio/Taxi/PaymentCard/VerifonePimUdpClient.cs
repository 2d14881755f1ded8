using System;
using System.Net;
using System.Net.Sockets;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;


namespace Zaltelio.Taxi.PaymentCard.Implementation
{
    /// <summary>Object used as the transport layer for communicating with the VeriFone
    /// PIM Simulator acting as the ePaymentCard reader</summary>
    internal class VerifonePimUdpClient
    {
        /// <summary>Logger object</summary>
        private DebugLogger iLogger;
        /// <summary>UDP port used</summary>
        private const int KPort = 7000;
        /// <summary>Local system socket object</summary>
        private Socket iSocket;
        /// <summary>Remote end point to send message to</summary>
        private EndPoint iPeerEndPoint;
        /// <summary>Buffer used to receive data</summary>
        private byte[] iRxBuffer = new byte[500];

        /// <summary>Default constructor</summary>
        public VerifonePimUdpClient(DebugLogger aLogger)
        {
            iLogger = aLogger;
        }

        /// <summary>Initialise the object</summary>
        public void Initialise()
        {
            try
            {
                // Releasing any previous socket first lets Initialise be called again without the
                // port still being held.
                Close();
                // open a UDP socket
                iSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // bind the socket to receive messages on any local adaptor using a fixed port for receive only
                IPEndPoint localEndpoint = new IPEndPoint(IPAddress.Any, KPort);
                // Fixed port on every local address; replies go to the peer on this same port.
                iSocket.Bind(localEndpoint);
                OpSystem.Current.EnableWifiAp();
            }
            catch (Exception ex)
            {
                // Failures are only logged, not rethrown.
                iLogger.Log("UDP initialise failed: {0}", ex.Message);
            }
        }

        /// <summary>Close the object, releasing any resourced acquired</summary>
        public void Close()
        {
            try
            {
                if (iSocket != null)
                {
                    iSocket.Close();
                    iSocket = null;
                }
            }
            catch (Exception ex)
            {
                iLogger.Log("UDP shutdown failed: {0}", ex.Message);
            }
        }

        /// <summary>Process incoming data</summary>
        public VerifonePimMessage Receive()
        {
            EndPoint remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
            try
            {
                // Polls without blocking. It returns as soon as one complete message is parsed, or
                // null when nothing is waiting.
                while (iSocket != null && iSocket.Available > 0)
                {
                    // receive the next packet
                    VerifonePimMessage message = new VerifonePimMessage(null);
                    // One message per datagram. A datagram without a complete message is
                    // discarded, and bytes after the first complete message are dropped.
                    int count = iSocket.ReceiveFrom(iRxBuffer, ref remoteEndpoint);
                    for (int i = 0; i < count; i++)
                    {
                        if (message.Read((char)iRxBuffer[i]))
                        {
                            // store the remote end point as the target receiver in cause the receiver reads multiple messages
                            IPEndPoint ipRemoteEndpoint = remoteEndpoint as IPEndPoint;
                            if (ipRemoteEndpoint != null)
                            {
                                // Replies go to the sender's address but always on port 7000, not
                                // its source port.
                                iPeerEndPoint = new IPEndPoint(ipRemoteEndpoint.Address, KPort);
                            }
                            return message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                iLogger.Log("UDP receive failed: {0}", ex.Message);
            }
            return null;
        }

        /// <summary>Transmit a message array</summary>
        /// <remarks>The message is transmitted to the last device that sent a message</remarks>
        public void Send(byte[] aMessage, int aLength)
        {
            // Nothing is sent until a message has been received, since that sets the peer.
            if (iSocket != null && iPeerEndPoint != null)
            {
                // The send completes asynchronously, so the caller's array must stay unchanged
                // until SendCallback runs. The socket is passed as state so the callback ends the
                // send on the socket that started it, even if Initialise has replaced it since.
                iSocket.BeginSendTo(aMessage, 0, aLength, SocketFlags.None, iPeerEndPoint, new AsyncCallback(SendCallback), iSocket);
            }
        }

        /// <summary>Transmit function that reports when it has completed</summary>
        private void SendCallback(IAsyncResult aResult)
        {
            try
            {
                Socket client = (Socket)aResult.AsyncState;
                // Send errors are only logged.
                int sent = client.EndSendTo(aResult);
                iLogger.Log("Send complete, result = {0}", sent);
            }
            catch (Exception ex)
            {
                iLogger.Log("Send failed: {0}", ex.Message);
            }
        }
    }
}
