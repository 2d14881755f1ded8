/*
 * Writes or reads one file whole through a stream held between Open and Close. GetPath picks the
 * storage or update folder, and Open creates that folder first, even for reading, so opening any
 * file of the update makes IsUpdateStarted true.
 */
using System.IO;

namespace Zaltelio.Storage
{
    /// <summary>
    /// One whole data file of the storage folder, or of the update folder when aUpdate is set.
    /// Opening a file of the update starts the update (PersistentStorage.IsUpdateStarted).
    /// </summary>
    public class PersistentFile
    {
        private string iPath;
        private FileStream iStream;

        public PersistentFile(string aName, bool aUpdate)
        {
            iPath = PersistentStorage.GetPath(aName, aUpdate);
        }

        public bool Open(bool aWrite)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(iPath));
                if (aWrite)
                {
                    // FileMode.Create replaces any existing content.
                    iStream = new FileStream(iPath, FileMode.Create, FileAccess.Write);
                }
                else if (File.Exists(iPath))
                {
                    iStream = File.OpenRead(iPath);
                }
            }
            catch (IOException)
            {
                iStream = null;
            }
            return iStream != null;
        }

        public bool Write(byte[] aData)
        {
            try
            {
                iStream.Write(aData, 0, aData.Length);
                // Each write is flushed so the data reaches the file before the call returns.
                iStream.Flush();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public bool Read(out byte[] aData, out int aCount)
        {
            // The buffer is sized to the whole file. ReadExactly throws EndOfStreamException, an
            // IOException, if fewer bytes remain, and Read then returns false.
            aData = new byte[iStream.Length];
            try
            {
                iStream.ReadExactly(aData, 0, aData.Length);
                aCount = aData.Length;
                return true;
            }
            catch (IOException)
            {
                aCount = 0;
                return false;
            }
        }

        public void Close()
        {
            if (iStream != null)
            {
                iStream.Close();
                iStream = null;
            }
        }
    }
}
