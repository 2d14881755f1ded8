/*
 * Serves programming commands over TCP on a worker thread. It listens on a fixed port, accepts one
 * client at a time and polls every 10 ms for incoming bytes. Bytes pass through a message builder,
 * and each completed message is decoded as text and handed to the shared command handler; an
 * end-of-program command calls FinishedProgramming, which stops the loop. Text replies are wrapped
 * by PacketCoder, while ACK and NAK go out as raw single bytes. On exit the client socket is
 * closed, and ProgramFailed is raised unless programming completed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using Zaltelio.Core.Threading;
using Zaltelio.Parameters;
using global::Comms;

namespace Zaltelio.Taxi.Data.Parameters
{
    class TcpProgrammer : Programmer
    {
        #region Data Members

        private const int KListenPort = 43210;

        private ZaltelioThread iThread;
        private Socket iSocket;
        private CommsSecurity iSecurity = CommsSecurity.Create(0);
        /// <summary>
        /// Guards iSocket, which the worker thread replaces on connect and disconnect and the send
        /// path reads.
        /// </summary>
        private object iLock = new object();

        #endregion

        #region Code

        public TcpProgrammer()
        {
        }

        public override void Start()
        {
            base.Start();

            this.iThread = new ZaltelioThread("TcpProgrammer", new ThreadStart(this.ProgramThreadProc));
            this.iThread.Start();
        }

        protected override void SendACK()
        {
            byte[] data = new byte[] { Ack };
            this.SendResponse(data);
        }


        protected override void SendNAK()
        {
            byte[] data = new byte[] { Nak };
            this.SendResponse(data);
        }


        protected override void SendMdtResponse(string aResponse)
        {
            byte[] resp = Encoding.GetBytes(aResponse);
            this.SendResponse(PacketCoder.Encode(resp, this.iSecurity));
        }


        /// <summary>
        /// Sends nothing while no client is connected.
        /// </summary>
        private void SendResponse(byte[] aData)
        {
            Socket socket = this.GetSocket();

            if (socket != null)
            {
                socket.Send(aData);
            }
        }


        private Socket GetSocket()
        {
            lock (this.iLock)
            {
                return this.iSocket;
            }
        }


        private void ProgramThreadProc()
        {
            using (Socket listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                try
                {
                    MessageBuilder builder = new MessageBuilder(0);

                    byte[] buf = new byte[100];

                    //listen for a connection.
                    IPEndPoint endpoint = new IPEndPoint(IPAddress.Any, KListenPort);

                    bool connected = false;

                    listenSocket.Bind(endpoint);
                    // A zero-timeout Poll before Accept keeps the loop from blocking, so iStop is
                    // still checked while no client connects.
                    listenSocket.Listen(0);

                    while (!this.iStop)
                    {
                        if (!connected)
                        {
                            if (listenSocket.Poll(0, SelectMode.SelectRead))
                            {
                                Socket socket = listenSocket.Accept();

                                if (socket != null)
                                {
                                    //we got the connection, we don't need to listen anymore
                                    lock (this.iLock)
                                    {
                                        this.iSocket = socket;
                                        connected = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Socket socket = this.GetSocket();

                            // A readable socket with no data available means the peer closed the
                            // connection.
                            bool closed = socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0;

                            int count = socket.Available;

                            if (closed)
                            {
                                //the client has gone, listen for a new connection
                                lock (this.iLock)
                                {
                                    socket.Close();
                                    this.iSocket = null;
                                    connected = false;
                                }
                            }
                            else if (count > 0)
                            {
                                // Reads at most buf.Length, 100 bytes, per pass; the rest is read
                                // on later passes.
                                if (count > buf.Length)
                                {
                                    count = buf.Length;
                                }

                                int read = socket.Receive(buf, count, SocketFlags.None);

                                for (int i = 0; i < read; i++)
                                {
                                    // The builder keeps partial messages between passes, so a
                                    // message split across reads is still completed.
                                    if (builder.ProcessReceivedByte(buf[i]) == MessageBuilder.DecodeResult.MessageComplete)
                                    {
                                        byte[] message = builder.DecodedMessage;

                                        if (this.HandleProgramStringReceived(Encoding.GetString(message, 0, message.Length)))
                                        {
                                            this.FinishedProgramming();
                                        }
                                    }
                                }
                            }
                        }

                        Thread.Sleep(10);
                    }
                }
                catch (Exception ex)
                {
                    ex.ToString();
                }

                // Runs after both a normal exit and a caught exception, so a connected client is
                // closed either way.
                lock (this.iLock)
                {
                    if (this.iSocket != null)
                    {
                        this.iSocket.Close();
                        this.iSocket = null;
                    }
                }
            }

            // Reached after the listening socket has been disposed.
            if (!this.iProgramComplete)
            {
                this.OnProgramFailed();
            }
        }


        #endregion
    }
}
