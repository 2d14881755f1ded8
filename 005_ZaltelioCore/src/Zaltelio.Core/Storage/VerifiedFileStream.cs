/*
 * Wraps a FileStream for a file whose last two bytes are a CRC-16 check of the bytes before them.
 * In read mode the constructor checks the whole file before any caller read, deleting it and
 * throwing IOException on a mismatch, then rewinds and exposes only the content bytes. In write
 * mode bytes pass through unchanged, so no trailer is added here. Seeking, setting Position and
 * SetLength all throw NotSupportedException.
 */
using System;
using System.IO;
using Zaltelio.Core.Protocol;

namespace Zaltelio.Storage
{
    /// <summary>
    /// A downloaded file that ends with a check trailer: the CRC-16 of its content, high byte first.
    /// Read mode refuses (IOException) and deletes a damaged file, so it is downloaded again, and reads
    /// only the content. Write mode appends to the file, for a download resumed where it stopped.
    /// </summary>
    public class VerifiedFileStream : Stream
    {
        /// <summary>
        /// The trailer is two bytes: the CRC's high byte, then its low byte.
        /// </summary>
        private const int KTrailerSize = 2;

        private FileStream iStream;
        private bool iWrite;
        private long iLength;

        public VerifiedFileStream(string aPath, bool aWrite = false)
        {
            iWrite = aWrite;
            if (aWrite)
            {
                iStream = new FileStream(aPath, FileMode.Append, FileAccess.Write);
            }
            else
            {
                iStream = File.OpenRead(aPath);
                // The content length excludes the trailer; a file shorter than two bytes gives a
                // negative value, which Verify rejects.
                iLength = iStream.Length - KTrailerSize;
                if (!Verify())
                {
                    iStream.Close();
                    // The file is closed before it is deleted, and the exception follows, so the
                    // constructor never returns a stream over damaged data.
                    File.Delete(aPath);
                    throw new IOException("Damaged file " + aPath);
                }
                // Verify has read to the end of the trailer, so reading must restart at the first
                // content byte.
                iStream.Position = 0;
            }
        }

        public override bool CanRead
        {
            get { return !iWrite; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return iWrite; }
        }

        public override long Length
        {
            get { return iWrite ? iStream.Length : iLength; }
        }

        public override long Position
        {
            get { return iStream.Position; }
            set { throw new NotSupportedException(); }
        }

        public override int Read(byte[] aBuffer, int aOffset, int aCount)
        {
            // Clamps each read at the content end, so the trailer never reaches the caller. For
            // example, with iLength 8, position 6 and aCount 100, only 2 bytes are read; at
            // position 8 the result is 0.
            return iStream.Read(aBuffer, aOffset, (int)Math.Min(aCount, iLength - iStream.Position));
        }

        public override void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            iStream.Write(aBuffer, aOffset, aCount);
        }

        public override void Flush()
        {
            iStream.Flush();
        }

        public override long Seek(long aOffset, SeekOrigin aOrigin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long aLength)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool aDisposing)
        {
            if (aDisposing && iStream != null)
            {
                iStream.Close();
                iStream = null;
            }
            base.Dispose(aDisposing);
        }

        private bool Verify()
        {
            if (iLength < 0)
            {
                return false;
            }

            ushort crc = 0;
            byte[] buffer = new byte[16384];
            for (long left = iLength; left > 0; )
            {
                // Reads in 16 KB chunks, never past the content, so the next two bytes read are
                // the trailer.
                int count = iStream.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                for (int i = 0; i < count; i++)
                {
                    // Folds each content byte into the running CRC, which starts at 0.
                    crc = CRC.CalculateCrc16(crc, buffer[i]);
                }
                left -= count;
            }
            // A missing trailer byte gives -1 from ReadByte, which never matches a byte value.
            return iStream.ReadByte() == (crc >> 8) && iStream.ReadByte() == (crc & 0xFF);
        }
    }
}
