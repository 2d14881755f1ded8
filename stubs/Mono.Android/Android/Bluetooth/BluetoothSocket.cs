// Stand-in for Android.Bluetooth.BluetoothSocket (Mono.Android): an RFCOMM link carried over a local TCP port.
using System.IO;
using System.Net.Sockets;

namespace Android.Bluetooth
{
    public sealed class BluetoothSocket : Java.Lang.Object
    {
        private readonly int iTcpPort;
        private TcpClient iClient;
        private Stream iInputStream;
        private Stream iOutputStream;

        internal BluetoothSocket(int aTcpPort)
        {
            iTcpPort = aTcpPort;
        }

        public Stream InputStream
        {
            get { return iInputStream; }
        }

        public Stream OutputStream
        {
            get { return iOutputStream; }
        }

        public void Connect()
        {
            // With no port (an unpaired address, or a device paired with port 0), Connect fails at
            // once with IOException, as Android's Connect does when no device answers.
            if (iTcpPort <= 0)
            {
                throw new Java.IO.IOException("read failed, socket might closed or timeout");
            }
            try
            {
                iClient = new TcpClient();
                iClient.Connect("127.0.0.1", iTcpPort);
                NetworkStream stream = iClient.GetStream();
                iInputStream = new SocketStream(stream);
                // Both streams are one object over the TCP connection, whereas Android hands out
                // separate input and output streams.
                iOutputStream = iInputStream;
            }
            catch (SocketException e)
            {
                throw new Java.IO.IOException(e.Message);
            }
        }

        public void Close()
        {
            if (iClient != null)
            {
                iClient.Close();
                iClient = null;
            }
        }

        // Reads block; the end of the link and socket errors throw Java.IO.IOException as on Android.
        private sealed class SocketStream : Stream
        {
            private readonly NetworkStream iStream;

            public SocketStream(NetworkStream aStream)
            {
                iStream = aStream;
            }

            public override int Read(byte[] aBuffer, int aOffset, int aCount)
            {
                int n;
                try
                {
                    n = iStream.Read(aBuffer, aOffset, aCount);
                }
                catch (System.Exception e)
                {
                    throw new Java.IO.IOException(e.Message);
                }
                if (n == 0)
                {
                    throw new Java.IO.IOException("bt socket closed, read return: -1");
                }
                return n;
            }

            public override void Write(byte[] aBuffer, int aOffset, int aCount)
            {
                try
                {
                    iStream.Write(aBuffer, aOffset, aCount);
                }
                catch (System.Exception e)
                {
                    throw new Java.IO.IOException(e.Message);
                }
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new System.NotSupportedException(); } }
            public override long Position { get { throw new System.NotSupportedException(); } set { throw new System.NotSupportedException(); } }
            public override void Flush() { iStream.Flush(); }
            public override long Seek(long aOffset, SeekOrigin aOrigin) { throw new System.NotSupportedException(); }
            public override void SetLength(long aValue) { throw new System.NotSupportedException(); }
        }
    }
}
