using System;
using System.IO;
using Zaltelio.VirtualFileSystem;

namespace Zaltelio.Core.Storage
{
    /// <summary>
    /// A text file of the settings folder (CommandsMap.txt, Airports.txt) in sections headed "[Name]".
    /// ReadLine gives the non-blank lines of the chosen section, or of the whole file.
    /// </summary>
    public class SettingsFile : IDisposable
    {
        private StreamReader iReader;
        private bool iWholeFile;
        private bool iSectionFound;

        public SettingsFile()
        {
        }

        public bool SectionFound
        {
            get { return iSectionFound; }
        }

        /// <summary>
        /// Opens the file and finds the section (null: the whole file). False if there is no such file.
        /// </summary>
        public bool Open(string aFile, string aSection)
        {
            Close();
            iSectionFound = false;
            iWholeFile = (aSection == null);

            string path = Path.Combine(FileSystem.Current.SettingsDirectory, aFile);
            if (!File.Exists(path))
            {
                return false;
            }
            iReader = new StreamReader(path);

            if (!iWholeFile)
            {
                string header = "[" + aSection + "]";
                string line;
                while (!iSectionFound && (line = iReader.ReadLine()) != null)
                {
                    iSectionFound = string.Equals(line.Trim(), header, StringComparison.OrdinalIgnoreCase);
                }
            }
            return true;
        }

        /// <summary>
        /// The next line of the section or file, trimmed; "" at its end.
        /// </summary>
        public string ReadLine()
        {
            if (iReader != null && (iWholeFile || iSectionFound))
            {
                string line;
                while ((line = iReader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!iWholeFile && line.StartsWith("["))
                    {
                        break;  // the next section
                    }
                    if (line.Length > 0)
                    {
                        return line;
                    }
                }
                Close();
            }
            return string.Empty;
        }

        public void Close()
        {
            if (iReader != null)
            {
                iReader.Close();
                iReader = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
