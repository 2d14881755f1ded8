/*
 * Pass-through decrypter for files named with only the ".gvc" suffix: it copies input to output
 * unchanged in 128 KiB chunks until Read returns 0.
 */
using System.IO;

namespace Zaltelio.Taxi.Data.Parameters
{
    internal class NullDecrypter : DownloadDecrypter
    {
        private const int KBufferSize = 131072;

        public NullDecrypter()
        {
        }

        protected override string GetFileExtension()
        {
            // An empty extension makes the base class accept any path that ends in ".gvc".
            return string.Empty;
        }

        protected override void Decrypt(Stream aInStream, Stream aOutStream)
        {
            byte[] buffer = new byte[KBufferSize];
            int count;
            while ((count = aInStream.Read(buffer, 0, buffer.Length)) > 0)
            {
                aOutStream.Write(buffer, 0, count);
            }
        }
    }
}
