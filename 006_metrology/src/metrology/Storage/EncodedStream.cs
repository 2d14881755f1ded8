/*
 * Wraps a FileStream and XORs every byte with a rolling code byte, so data written through it is
 * stored encoded and read back decoded. The code byte starts from a fixed constant and after each
 * byte is derived from the plain byte just processed, so reading and writing stay in step only
 * when a file is read from its start in one pass. Seeking and setting the length or position are
 * refused. The constructor also marks the file hidden.
 */
using System;
using System.IO;

namespace Zaltelio.Metrology.Storage
{
    /// <summary>
    /// Lightweight obfuscation of metrological data. Not that secure, but it
    /// will foil most users attempting to read or change calibration data.
    /// Slowly rotates code byte to defeat naive frequency analysis. Files are
    /// marked hidden.
    /// </summary>
    internal class EncodedStream : Stream
    {
        #region Construction
        /// <summary>
        /// Construct stream object.
        /// </summary>
        /// <param name="aCreate">True to create file, false to open an
        /// existing file.</param>
        /// <param name="aPath">Path.</param>
        public EncodedStream(bool aCreate, string aPath)
        {
            FileMode mode = aCreate ? FileMode.Create : FileMode.Open;
            iStream = new FileStream(aPath, mode);
            iCodeByte = KCodeByte;
            FileInfo fileInfo = new FileInfo(aPath);
            if ((fileInfo.Attributes & FileAttributes.Hidden) == 0)
            {
                fileInfo.Attributes |= FileAttributes.Hidden;
            }
        }
        #endregion
        #region Implementation of Stream
        public override void Flush()
        {
            iStream.Flush();
        }

        /// <summary>
        /// The loop stops at end of file and returns the count so far, so a short return means the
        /// file ended.
        /// </summary>
        public override int Read(byte[] aBuffer, int aOffset, int aCount)
        {
            for(int i = 0; i < aCount; ++i)
            {
                int b = iStream.ReadByte();
                if (b < 0)
                {
                    return i;
                }
                byte encodedByte = (byte)(b ^ iCodeByte);
                aBuffer[aOffset + i] = encodedByte;
                // The next code byte comes from the decoded byte, mirroring Write, which derives
                // it from the plain byte before encoding.
                iCodeByte = NextCodeByte(encodedByte);
            }
            return aCount;
        }

        public override long Seek(long aOffset, SeekOrigin aOrigin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long aValue)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] aBuffer, int aOffset, int aCount)
        {
            for (int i = 0; i < aCount; ++i)
            {
                byte plainByte = aBuffer[aOffset+i];
                iStream.WriteByte((byte)(plainByte ^ iCodeByte));
                // Because each code byte depends on all earlier plain bytes, a file written over
                // several calls reads back correctly only when it is read in the same order from
                // its start.
                iCodeByte = NextCodeByte(plainByte);
            }
        }

        protected override void Dispose(bool aDisposing)
        {
            // Only explicit disposal closes the wrapped FileStream.
            base.Dispose(aDisposing);
            if (aDisposing)
            {
                iStream.Close();
            }
        }
        public override bool CanRead
        {
            get
            {
                return iStream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return iStream.CanWrite;
            }
        }

        public override long Length
        {
            get
            {
                return iStream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return iStream.Position;
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion
        #region Member access
        public string Path
        {
            get
            {
                return iStream.Name;
            }
        }
        #endregion
        #region Implementation
        private byte NextCodeByte(byte aCodeByte)
        {
            // The product is computed as an int and cut to its low byte; for example plain byte 1
            // gives 31 + 113 = 144, and plain byte 10 gives 423, which becomes 167.
            return (byte)(aCodeByte * 31 + 113);
        }
        #endregion
        #region Members
        private FileStream iStream;
        private byte iCodeByte;
        #endregion
        #region Constants
        const byte KCodeByte = (byte)'W';
        #endregion
    }
}
