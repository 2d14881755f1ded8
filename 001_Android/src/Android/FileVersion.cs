/*
 * Parses the version out of address data file names of the form AddressData_v plus dot-separated
 * major, minor and branch numbers, ending in .bin or .sqlite3, with "_BRANCH_" also read as a
 * separator. Its comparison operators let GetFileVersion pick the newest file. IsCompatible and
 * DatabaseVersion derive their answers from the parsed numbers and the file kind.
 */
using System;


namespace AddressLookup
{
    /// <summary>
    /// Handles the version section of a filename.
    /// </summary>
    public class FileVersion
    {
        public const string AddressDatabaseExtension = ".sqlite3";
        public const string AddressDataFileExtension = ".bin";
        private const string AddressDataPreVersionText = "AddressData_v";

        private int iMajor = 0;
        private int iMinor = 0;
        private int iBranch = 0;

        private bool iIsDataFile = false;

        /// <summary>
        /// A default instance, or a name that didn't parse, has major 0 and so is invalid.
        /// </summary>
        public bool IsValid
        {
            get { return iMajor > 0; }
        }

        /// <summary>
        /// A .bin file always maps to 100. A database maps by version: major 0 gives 1, minor 62 or
        /// lower with major 1 gives 2, minor 63 to 623 with major 1 gives 3, and anything else
        /// gives 4. For example, v1.62 gives 2, v1.100 gives 3 and v2.0 gives 4.
        /// </summary>
        public int DatabaseVersion
        {
            get
            {
                if (iIsDataFile)
                {
                    return 100;
                }
                else
                {
                    if (iMajor == 0)
                    {
                        return 1;
                    }
                    else if (iMajor == 1 && iMinor <= 62)
                    {
                        return 2;
                    }
                    else if (iMajor == 1 && iMinor < 624)
                    {
                        return 3;
                    }
                }

                return 4;
            }
        }

        public FileVersion()
        { 

        }

        /// <summary>
        /// Only names that begin exactly with the prefix are parsed; others stay at the default.
        /// .bin is checked before .sqlite3, and if neither is found nothing is parsed. Parsing
        /// stops at the first non-numeric part and keeps the parts read before it. Example:
        /// "AddressData_v2.35.bin" gives "2.35", so major is 2 and minor is 35.
        /// </summary>
        public FileVersion(string aFilename)
        {
            if (aFilename.IndexOf(AddressDataPreVersionText) == 0)
            {
                int pos = aFilename.IndexOf(AddressDataFileExtension);
                if (pos > 0)
                {
                    iIsDataFile = true;
                }
                else
                {
                    pos = aFilename.IndexOf(AddressDatabaseExtension);
                    iIsDataFile = false;
                }

                if (pos > 0)
                {
                    string s = aFilename.Substring(AddressDataPreVersionText.Length, pos - AddressDataPreVersionText.Length);
                    s = s.Replace("_BRANCH_", ".");

                    string[] parts = s.Split('.');

                    try
                    {
                        iMajor = Int32.Parse(parts[0]);

                        if (parts.GetLength(0) > 1)
                        {
                            iMinor = Int32.Parse(parts[1]);
                        }

                        if (parts.GetLength(0) > 2)
                        {
                            iBranch = Int32.Parse(parts[2]);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// A .bin file needs version 2.35 or later, so 2.34 fails. Database files are always
        /// accepted.
        /// </summary>
        public bool IsCompatible()
        {
            if (iIsDataFile)
            {
                if (iMajor > 2 || (iMajor == 2 && iMinor >= 35))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Any database ranks below any .bin file. Within the same kind, the order is major, then
        /// minor, then branch. Equal versions make both &lt; and &gt; false.
        /// </summary>
        public static bool operator <(FileVersion aOne, FileVersion aTwo)
        {
            if (aOne.iIsDataFile == false && aTwo.iIsDataFile == true)
                return true;

            if (aOne.iIsDataFile == true && aTwo.iIsDataFile == false)
                return false;

            if (aOne.iMajor < aTwo.iMajor)
                return true;

            if (aOne.iMajor == aTwo.iMajor)
            {
                if (aOne.iMinor < aTwo.iMinor)
                    return true;

                if (aOne.iMinor == aTwo.iMinor)
                {
                    if (aOne.iBranch < aTwo.iBranch)
                        return true;
                }
            }

            return false;
        }

        public static bool operator >(FileVersion aOne, FileVersion aTwo)
        {
            if (aOne.iIsDataFile == true && aTwo.iIsDataFile == false)
                return true;

            if (aOne.iIsDataFile == false && aTwo.iIsDataFile == true)
                return false;

            if (aOne.iMajor > aTwo.iMajor)
                return true;

            if (aOne.iMajor == aTwo.iMajor)
            {
                if (aOne.iMinor > aTwo.iMinor)
                    return true;

                if (aOne.iMinor == aTwo.iMinor)
                {
                    if (aOne.iBranch > aTwo.iBranch)
                        return true;
                }
            }

            return false;
        }
    }
}
