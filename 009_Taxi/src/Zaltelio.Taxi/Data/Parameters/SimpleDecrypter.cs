/*
 * Decodes ".bin.gvc" downloads with a byte-wise XOR stream whose key byte starts at 167 and is
 * updated from each encrypted byte. Data is read in 128 KiB chunks, decoded into a separate buffer
 * and written chunk by chunk. The key state carries across chunks but is reset at the start of
 * each Decrypt call.
 */
using System.IO;

namespace Zaltelio.Taxi.Data.Parameters
{
    internal class SimpleDecrypter : DownloadDecrypter
    {
        private const string KEncryptedFileExtension = ".bin";
        private const int KBufferSize = 131072;
        private const byte KInitialCodeByte = 167;

        private byte iCodeByte;

        public SimpleDecrypter()
        {
        }

        protected override string GetFileExtension()
        {
            return KEncryptedFileExtension;
        }

        protected override void Decrypt(Stream aInStream, Stream aOutStream)
        {
            byte[] inBuffer = new byte[KBufferSize];
            byte[] outBuffer = new byte[KBufferSize];
            // Resetting the key here makes every file decode from the same starting key, even when
            // the instance is reused.
            iCodeByte = KInitialCodeByte;
            int count;
            while ((count = aInStream.Read(inBuffer, 0, inBuffer.Length)) > 0)
            {
                for (int index = 0; index < count; index++)
                {
                    byte encrypted = inBuffer[index];
                    byte decrypted = (byte)(encrypted ^ iCodeByte);
                    // The next key is computed from the encrypted byte as (encrypted * 29 + 97)
                    // mod 256. Example: a first byte of 0 decodes to 167 and sets the key to 97,
                    // and an encrypted 10 would set it to 387 mod 256 = 131.
                    iCodeByte = (byte)(encrypted * 29 + 97);
                    outBuffer[index] = decrypted;
                }
                aOutStream.Write(outBuffer, 0, count);
            }
        }
    }
}
