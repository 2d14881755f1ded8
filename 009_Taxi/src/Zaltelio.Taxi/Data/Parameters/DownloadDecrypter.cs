/*
 * Base class for turning a downloaded file into a decoded temporary copy. Decrypt(path, tempDir)
 * handles only paths ending in the subclass's extension plus ".gvc". It streams such a file
 * through the subclass's Decrypt into a temp file and returns that file's path; any other path
 * yields null.
 */
using System.IO;
using Zaltelio.Storage;

namespace Zaltelio.Taxi.Data.Parameters
{
    internal abstract class DownloadDecrypter
    {
        protected DownloadDecrypter()
        {
        }

        protected abstract string GetFileExtension();

        protected abstract void Decrypt(Stream aInStream, Stream aOutStream);

        public string Decrypt(string aFilePath, string aTempDir)
        {
            string suffix = GetFileExtension() + ".gvc";
            if (aFilePath.EndsWith(suffix))
            {
                string originalPath = aFilePath.Substring(0, aFilePath.Length - suffix.Length);
                // Example: "prog.cab.bin.gvc" with suffix ".bin.gvc" becomes tempDir/Temp.cab.
                // File.Create overwrites any earlier temp file of that name.
                string tempPath = Path.Combine(aTempDir, "Temp" + Path.GetExtension(originalPath));
                Directory.CreateDirectory(aTempDir);
                using (Stream input = new VerifiedFileStream(aFilePath, false))
                {
                    using (FileStream output = File.Create(tempPath))
                    {
                        Decrypt(input, output);
                    }
                }
                return tempPath;
            }
            return null;
        }
    }
}
