/*
 * Sends each transaction to a configured synchronisation host over a new TCP connection and
 * reports whether the host answered OK. The constructor opens a debug log, creates the security
 * context and parses the host address. SendTransaction then builds and encodes a request,
 * connects, writes it and polls for the reply. IsEnabled reports whether the address parsed.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Zaltelio.Debug;
using Zaltelio.Devices;
using Zaltelio.Parameters;

namespace Comms
{
    public class OfflineTransactionSender : IOfflineTransactionSender
    {
        private const byte KRequestTypeTransaction = 0x00;
        private const byte KResponseTypeOK         = 0x00;
        private const int  KRemotePort             = 51000;
        private const int  KTimeout                = 30 * 1000;

        private CommsSecurity    iSecurity;
        private IPEndPoint       iRemoteEndPoint;
        private DebugLogger      iLogger = new DebugLogger();

        public OfflineTransactionSender()
        {
            iLogger.Open("\\OfflineTransactionSender.log");
            iSecurity = CommsSecurity.Create(1);

            SetRemoteEndPoint(Configuration.Current.Swipe.SynchronisationHostAddress,
                              Configuration.Current.Swipe.SynchronisationPort);
        }

        #region IOfflineTransactionSender

        bool IOfflineTransactionSender.IsEnabled()
        {
            return iRemoteEndPoint != null;
        }

        /// <summary>
        /// Returns true only when a reply arrives and its first byte is the OK value. Connect
        /// failures, write errors, a null aData and a missing endpoint all end in the catch and
        /// give false.
        /// </summary>
        bool IOfflineTransactionSender.SendTransaction(byte[] aData)
        {
            bool lResult = false;

            try
            {
                var lBytes = BuildRequest(aData, aData.Length);

                using (var lClient = new TcpClient())
                {
                    iLogger.Log("Connecting to {0}", iRemoteEndPoint);
                    lClient.Connect(iRemoteEndPoint);

                    iLogger.Log("Sending {0} bytes", lBytes.Length);
                    lClient.GetStream().Write(lBytes, 0, lBytes.Length);

                    lResult = ReadResponse(lClient.GetStream());
                }
            }
            catch (Exception e)
            {
                iLogger.Log("SendTransaction failed: {0}", e.Message);
            }

            return lResult;
        }

        #endregion

        /// <summary>
        /// Accepts only a literal IP address, not a host name. An empty or unparsable value leaves
        /// iRemoteEndPoint null and the sender disabled.
        /// </summary>
        void SetRemoteEndPoint(string aRemoteHostAddress, int aPort)
        {
            if (!string.IsNullOrEmpty(aRemoteHostAddress))
            {
                try
                {
                    var lAddress = IPAddress.Parse(aRemoteHostAddress);
                    iRemoteEndPoint = new IPEndPoint(lAddress, aPort);
                }
                catch (Exception e)
                {
                    iLogger.Log("SetRemoteEndPoint failed: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// The header is five bytes: MdtId big-endian, the data length big-endian (low 16 bits
        /// only), then the request type. Example: 300 bytes of data give length bytes 0x01 0x2C.
        /// The whole buffer is then encoded with iSecurity.
        /// </summary>
        byte[] BuildRequest(byte[] aData, int aLength)
        {
            ushort lMdtId = Configuration.Current.Identity.MdtId;

            var lBytes = new byte[aLength + 5];
            lBytes[0] = (byte)(lMdtId >> 8);
            lBytes[1] = (byte)(lMdtId);
            lBytes[2] = (byte)(aLength >> 8);
            lBytes[3] = (byte)(aLength);
            lBytes[4] = KRequestTypeTransaction;

            Buffer.BlockCopy(aData, 0, lBytes, 5, aLength);

            return PacketCoder.Encode(lBytes, iSecurity);
        }

        /// <summary>
        /// Checks once a second, so it answers no sooner than one second and gives up after about
        /// 30 seconds. Only the first byte of the first successful read decides the result.
        /// </summary>
        bool ReadResponse(NetworkStream aStream)
        {
            // Block until either a response is received or attempt times out.
            int lStart = Environment.TickCount;

            byte[] lResponse = new byte[10];

            while (Environment.TickCount - lStart < KTimeout)
            {
                Thread.Sleep(1000);

                if (aStream.DataAvailable)
                {
                    int lNumBytes = aStream.Read(lResponse, 0, lResponse.Length);
                    if (lNumBytes > 0)
                    {
                        iLogger.Log("Got response {0}", lResponse[0]);
                        return lResponse[0] == KResponseTypeOK;
                    }
                }
            }

            iLogger.Log("Timeout waiting for response");

            return false;
        }
    }
}
