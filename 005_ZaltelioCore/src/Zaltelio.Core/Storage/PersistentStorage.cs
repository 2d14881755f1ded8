using System.Collections.Generic;
using System.IO;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Storage
{
    /// <summary>
    /// The program's own data files, kept in the storage folder of the app's own files. The files of a
    /// remote update go to the update folder instead (the update starts when one of them is opened);
    /// once the update is marked complete they are moved into the storage folder at the next start.
    /// </summary>
    public static class PersistentStorage
    {
        private const string KStorageFolder = "Storage";
        private const string KUpdateFolder = "Update";
        private const string KUpdateCompleteFile = "UpdateComplete";

        // The most records each data set's reader takes (set name, count); Tidy drops the rest
        private static Dictionary<string, int> iDataSetLimits = new Dictionary<string, int>();

        public static string StorageDir()
        {
            return Path.Combine(AndroidAppContext.Wrapper.ApplicationContext.FilesDir.AbsolutePath, KStorageFolder) + Path.DirectorySeparatorChar;
        }

        public static void CreateDirectory()
        {
            Directory.CreateDirectory(StorageDir());
        }

        public static void Delete(string aPath)
        {
            File.Delete(aPath);
        }

        public static void DeleteAll(string aSetName)
        {
            Delete(StorageDir() + aSetName);
        }

        public static bool IsUpdateStarted()
        {
            return Directory.Exists(UpdateDir());
        }

        public static bool IsUpdateComplete()
        {
            return File.Exists(UpdateDir() + KUpdateCompleteFile);
        }

        public static bool SetUpdateComplete(bool aFailed)
        {
            if (IsUpdateStarted())
            {
                try
                {
                    File.WriteAllBytes(UpdateDir() + KUpdateCompleteFile, new byte[] { (byte)(aFailed ? 1 : 0) });
                    return true;
                }
                catch (IOException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Moves the files of a complete update into the storage folder; a failed update is thrown away.
        /// Returns true if an update was applied.
        /// </summary>
        public static bool ApplyUpdateIfComplete()
        {
            if (!IsUpdateComplete())
            {
                return false;
            }

            string updateDir = UpdateDir();
            string completeFile = updateDir + KUpdateCompleteFile;
            bool failed = File.ReadAllBytes(completeFile)[0] != 0;
            File.Delete(completeFile);

            if (!failed)
            {
                foreach (string file in Directory.GetFiles(updateDir))
                {
                    File.Move(file, StorageDir() + Path.GetFileName(file), true);
                }
            }
            Directory.Delete(updateDir, true);
            return !failed;
        }

        /// <summary>
        /// Drops the records of each data set read since the last Tidy that its reader no longer reads.
        /// </summary>
        public static void Tidy()
        {
            KeyValuePair<string, int>[] limits;
            lock (iDataSetLimits)
            {
                limits = new KeyValuePair<string, int>[iDataSetLimits.Count];
                ((ICollection<KeyValuePair<string, int>>)iDataSetLimits).CopyTo(limits, 0);
                iDataSetLimits.Clear();
            }

            foreach (KeyValuePair<string, int> limit in limits)
            {
                new PersistentDataSet(limit.Key).Truncate(limit.Value);
            }
        }

        internal static string GetPath(string aName, bool aUpdate)
        {
            return (aUpdate ? UpdateDir() : StorageDir()) + aName;
        }

        internal static void SetDataSetLimit(string aSetName, int aMaxRecords)
        {
            lock (iDataSetLimits)
            {
                iDataSetLimits[aSetName] = aMaxRecords;
            }
        }

        private static string UpdateDir()
        {
            return StorageDir() + KUpdateFolder + Path.DirectorySeparatorChar;
        }
    }
}
