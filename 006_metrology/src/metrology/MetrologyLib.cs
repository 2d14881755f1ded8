using System.IO;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Collections;

using Zaltelio.Metrology.Calibration;
using Zaltelio.Metrology.Storage;
using Zaltelio.Metrology.Totals;

using Zaltelio.Metrology.Tariffs;

namespace Zaltelio.Metrology
{
    /// <summary>
    /// Public interface for Metrology
    /// </summary>
    public static class MetrologyLib
    {
        #region API
        /// <summary>
        /// Get metrologically reserved revision string.
        /// </summary>
        /// <returns> Revision string, typically a version type "major.minor.build",
        /// but anything could go here. Metrology users have control over the RCS
        /// version tagging convention (internal versions are tagged MetrologyId_major_minor_build)
        /// and the formation of this string.
        /// </returns>
        public static string GetVersion()
        {
            // Strips the RCS keyword markup, so "$Name: Rev_1_003 $" becomes "1.003". "Rev_" must
            // be removed before underscores are turned into dots, or its underscore would become a
            // dot too.
            string tag = KRevisionTag;

            tag = tag.Replace("Name:", string.Empty);
            tag = tag.Replace("$", string.Empty);
            tag = tag.Replace("Rev_", string.Empty);
            tag = tag.Replace("_", ".");

            return tag.Trim();
        }

        /// <summary>
        /// Calculates the CRC of the current (executing) library
        /// </summary>
        /// <returns>CRC-32 of the library file, or 0 if the file is not found.</returns>
        public static uint GetLibraryCrc()
        {
            // Access this (metrology) assembly
            Assembly arbitraryAssembly = Assembly.GetExecutingAssembly();
            // The manifest module is the file that holds the assembly manifest, so its path is the
            // library file itself.
            Module module = arbitraryAssembly.ManifestModule;

            string filename = module.FullyQualifiedName;

            // When no file exists at the module path, 0 is returned. That cannot be told apart
            // from a file whose CRC is 0.
            if (File.Exists(filename))
            {
                using (FileStream fileStream = File.OpenRead(filename))
                {
                    // The cast limits this to files under 2 GB, and the whole file is held in
                    // memory for the CRC.
                    int dataLength = (int)fileStream.Length;
                    byte[] fileBuffer = new byte[dataLength];

                    fileStream.Read(fileBuffer, 0, dataLength);

                    uint fileCrc = Zaltelio.Metrology.Storage.Checksum.Crc32(fileBuffer, dataLength);
                    return fileCrc;
                }
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Initialise.
        /// 
        /// Load and authenticate persistent data.
        /// </summary>
        /// <param name="aRootFolder">Root folder for persistent data.</param>
        /// <param name="aMetrologyClient">Client for logging, or null to
        /// suppress logging.</param>
        /// <param name="aTotalizer">Optional ITotalizer interface of client.</param>
        /// <returns>True iif successful.</returns>
        public static bool Initialise(string aRootFolder, IMetrologyClient aMetrologyClient, ITotalizer aTotalizer)
        {
            // Must come first, because the storage classes build their file paths from this
            // folder.
            SecureStorage.RootFolder = aRootFolder;
            CalibrationStorage.Instance.Initialise(aMetrologyClient);
            DownloadLog.Instance.Initialise(aMetrologyClient);
            // Only the totals result is returned, so only a totals failure makes Initialise report
            // false.
            return Totaliser.Instance.Initialise(aMetrologyClient, aTotalizer);
        }

        /// <summary>
        /// Get totals (shift or accounting)
        /// </summary>
        /// <param name="aShift">True for shift totals, false for accounting
        /// totals.</param>
        /// <returns>Totals.</returns>
        public static ITotals GetTotals(bool aShift)
        {
            return Totaliser.Instance.GetTotals(aShift);
        }

        /// <summary>
        /// Reset shift totals.
        /// </summary>
        /// <returns>Shift totals.</returns>
        public static ITotals ResetShiftTotals()
        {
            return Totaliser.Instance.ResetShiftTotals();
        }

        /// <summary>
        /// Log vehicle calibration download.
        /// </summary>
        /// <param name="aDate">Date.</param>
        /// <param name="aAgentName">Name of calibration agent.</param>
        public static void LogCalibration(DateTime aDate, string aAgentName)
        {
            // Calibration entries store only the agent name. The zero CRC and ID are not
            // serialized for this tag.
            DownloadLog.Instance.Append(new DownloadLogEntry(DownloadLogEntry.Tag.Calibration, aDate, aAgentName, 0, 0));
        }

        /// <summary>
        /// Log software update
        /// </summary>
        /// <param name="aDate">Date.</param>
        /// <param name="aVersion">Software version.</param>
        /// <param name="aCrc">Software checksum.</param>
        public static void LogSoftwareUpdate(DateTime aDate, string aVersion, UInt32 aCrc)
        {
            // The ID argument is not serialized for software update entries.
            DownloadLog.Instance.Append(new DownloadLogEntry(DownloadLogEntry.Tag.SoftwareUpdate, aDate, aVersion, aCrc, 0));
        }

        /// <summary>
        /// Log timetable download.
        /// </summary>
        /// <param name="aDate">Date.</param>
        /// <param name="aTimetable">Timetable.</param>
        public static void LogTimetable(DateTime aDate,TariffTimetable aTimetable)
        {
            // Timetable entries store no text, so Info is empty. The meter class goes in the ID
            // byte.
            DownloadLog.Instance.Append(new DownloadLogEntry(DownloadLogEntry.Tag.Timetable, aDate, string.Empty, aTimetable.Crc, aTimetable.MeterClass));
        }

        /// <summary>
        /// Log tariff download.
        /// </summary>
        /// <param name="aDate">Date.</param>
        /// <param name="aTariff">Tariff.</param>
        public static void LogTariff(DateTime aDate, Tariff aTariff)
        {
            // DownloadLogEntry.Match also uses the tariff ID to tell tariff entries apart.
            DownloadLog.Instance.Append(new DownloadLogEntry(DownloadLogEntry.Tag.Tariff, aDate, aTariff.Name, aTariff.Crc, aTariff.Id));
        }

        /// <summary>
        /// Is log valid?
        /// </summary>
        /// <returns>True if log is valid.</returns>
        public static bool IsLogValid()
        {
            return DownloadLog.Instance.IsValid;
        }

        /// <summary>
        /// Get download log entries
        /// </summary>
        /// <returns>Download log entries, ordered from newest to oldest</returns>
        public static IList<DownloadLogEntry> GetLogEntries()
        {
            return DownloadLog.Instance.Entries;
        }

        /// <summary>
        /// Get vehicle calibration from data stored in persistent memory.
        /// </summary>
        /// <returns>Calibration data, or null if not calibrated.</returns>
        static public VehicleCalibration GetCalibration()
        {
            return CalibrationStorage.Instance.GetCalibration();
        }

        /// <summary>
        /// Write cradle calibration data.
        /// </summary>
        /// <param name="aCradleSignedData">Cradle data signed by key compatible with that used in Metrology</param>
        /// <returns>Error.</returns>
        public static CalibrationError WriteCradle(byte[] aCradleSignedData)
        {
            return CalibrationStorage.Instance.WriteCradle(aCradleSignedData);
        }

        /// <summary>
        /// Erase cradle calibration data.
        /// </summary>
        /// <returns>Error.</returns>
        public static CalibrationError EraseCradle()
        {
            return CalibrationStorage.Instance.EraseCradle();
        }

        /// <summary>
        /// Write head calibration data.
        /// </summary>
        /// <param name="aHeadSignedData">Head data signed by key compatible with that used in Metrology.</param>
        /// <returns>Error.</returns>
        public static CalibrationError WriteHead(byte[] aHeadSignedData)
        {
            return CalibrationStorage.Instance.WriteHead(aHeadSignedData);
        }

        /// <summary>
        /// Erase head calibration data.
        /// </summary>
        /// <returns>Error.</returns>
        public static CalibrationError EraseHead()
        {
            return CalibrationStorage.Instance.EraseHead();
        }
        #endregion
        #region Object storage
        const string KRevisionTag = "$Name: Rev_1_003 $";
        #endregion
    }
}
