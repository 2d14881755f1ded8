using System;
using System.IO;

namespace Zaltelio.Metrology.Storage
{
    /// <summary>
    /// Secure store for persistent totalization data.
    /// </summary>
    internal class SecureStorage
    {
        #region API
        /// <summary>
        /// RootFolder property.
        /// </summary>
        public static string RootFolder
        {
            set
            {
                // Files live in a "Meter" subfolder. This must be set before any other call,
                // because every path is combined with this folder.
                iDataFolder = Path.Combine(value, "Meter");
            }
        }

        /// <summary>
        /// Read file, downloaded via WriteFile method.
        /// </summary>
        /// <param name="aFilename">Short filename (not including directory path).</param>
        /// <returns>Decoded data.</returns>
        public static byte[] ReadFile(string aFilename)
        {
            string path = GetPath(aFilename);
            // A missing file gives null rather than an exception.
            if (File.Exists(path))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open))
                {
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    // XOR with the same key undoes the encoding, so one method serves both reading
                    // and writing.
                    Obfuscate(data);
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Write file, to be read by ReadFile method.
        /// </summary>
        /// <param name="aFilename">Short filename (not including directory path).</param>
        /// <param name="aData">Data to be written.</param>
        public static void WriteFile(string aFilename, byte[] aData)
        {
            // Ensure that data folder exists
            if (!Directory.Exists(iDataFolder))
            {
                Directory.CreateDirectory(iDataFolder);
            }

            // Ensure data destroyed in event of power loss during write or
            // rename steps
            Obfuscate(aData);

            // aData was encoded in place above, so the caller's array no longer holds plain data.
            string path = GetPath(aFilename);
            string tempPath = path + ".tmp";
            using (FileStream stream = new FileStream(tempPath, FileMode.Create))
            {
                stream.Write(aData, 0, aData.Length);
            }
            // File.Delete does not throw when the file is absent, so the first write works.
            // Between Delete and Move only the .tmp file exists, and ReadFile then returns null.
            File.Delete(path);
            File.Move(tempPath, path);
        }

        /// <summary>
        /// Delete file previously stored with WriteFile method.
        /// </summary>
        /// <param name="aFilename">Short filename (not including directory path).</param>
        public static void DeleteFile(string aFilename)
        {
            string path = GetPath(aFilename);
            File.Delete(path);
        }

        /// <summary>
        /// Get path of file, from short name.
        /// </summary>
        /// <param name="aFilename">File name, excluding directory path.</param>
        /// <returns>Full path.</returns>
        public static string GetPath(string aFilename)
        {
            // For example, "Totals" maps to <root>/Meter/Totals.dat.
            return Path.Combine(iDataFolder, aFilename + ".dat");
        }
        #endregion
        #region Implementation
        /// <summary>
        /// Lightweight obfuscation of metrological data.
        /// </summary>
        /// <param name="aData">Data to be obfuscated.</param>
        private static void Obfuscate(byte[] aData)
        {
            for (int i = 0; i < aData.Length; ++i)
            {
                // The key repeats every iKey.Length bytes.
                aData[i] ^= iKey[i % iKey.Length];
            }
        }
        #endregion
        #region Object storage
        private static string iDataFolder;
        // Placeholder obfuscation key
        private static readonly byte[] iKey = new byte[]
        {
            0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08
        };
        #endregion
    }
}
