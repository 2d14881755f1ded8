/*
 * Keeps an append-only log of DownloadLogEntry records in an EncodedStream file at the
 * secure-storage path "DL", mirrored in memory by iEntries. Initialise opens only an existing
 * file; a calibration entry creates the file on demand. Open restores the .bak file left by an
 * interrupted rewrite, loads every entry, then prunes old entries superseded by newer matching
 * ones. Any exception is logged through the client and closes and deletes the open file, after
 * which IsValid is false and only calibration entries can reopen it.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Zaltelio.Metrology;
using Zaltelio.Metrology.Calibration;

namespace Zaltelio.Metrology.Storage
{
    class DownloadLog : IDisposable
    {
        public static DownloadLog Instance = new DownloadLog();

        private IMetrologyClient iMetrologyClient;

        private EncodedStream iStream;
        private BinaryReader iReader;
        private BinaryWriter iWriter;

        private List<DownloadLogEntry> iEntries;

        public bool IsValid { get { return iStream != null; } }

        /// <summary>
        /// Returns a copy so callers cannot change the in-memory list.
        /// </summary>
        public IList<DownloadLogEntry> Entries { get { return new List<DownloadLogEntry>(this.iEntries); } }


        public void Initialise(IMetrologyClient aMetrologyClient)
        {
            iMetrologyClient = aMetrologyClient;

            iEntries = new List<DownloadLogEntry>();
            
            // With aCreate false a missing file leaves the log closed, and non-calibration appends
            // are then dropped because iWriter is null.
            Open(aCreate: false);
        }


        public void Append(DownloadLogEntry aEntry)
        {
            // Always append calibration to download log
            if (aEntry.EntryTag == DownloadLogEntry.Tag.Calibration && !IsValid)
            {
                Open(aCreate: true);
            }
            // IsNew drops entries whose latest matching entry has the same CRC.
            if (IsNew(aEntry))
            {
                try
                {
                    if (iWriter != null)
                    {
                        aEntry.Write(iWriter);
                        // Each entry is flushed at once and added to iEntries only after the write
                        // succeeded.
                        iStream.Flush();

                        iEntries.Add(aEntry);
                    }
                }
                catch (Exception e)
                {
                    HandleException("Append", e);
                }
            }
        }


        void IDisposable.Dispose()
        {
            Close(aDelete: false);
        }


        private void Open(bool aCreate)
        {
            try
            {
                string path = SecureStorage.GetPath("DL");
                string pathBackup = path + ".bak";

                // Creating discards any backup; otherwise an existing backup means a prune rewrite
                // did not finish, so the backup replaces the main file.
                if (aCreate)
                {
                    File.Delete(pathBackup);
                }
                else if (File.Exists(pathBackup))
                {
                    File.Delete(path);
                    File.Move(pathBackup, path);
                }

                if (aCreate || File.Exists(path))
                {
                    iEntries.Clear();
                    DoOpen(aCreate, path);

                    // Entries are read sequentially to the end; a malformed entry throws, and
                    // HandleException then deletes the file.
                    while (iStream.Position < iStream.Length)
                    {
                        DownloadLogEntry entry = new DownloadLogEntry(iReader);
                        iEntries.Add(entry);
                    }

                    Prune(path, pathBackup);
                }
            }
            catch (Exception e)
            {
                HandleException("Open", e);
            }
        }


        private void DoOpen(bool aCreate, string aPath)
        {
            iStream = new EncodedStream(aCreate, aPath);
            iReader = new BinaryReader(iStream);
            iWriter = new BinaryWriter(iStream);
        }


        private void Close(bool aDelete)
        {
            if (iStream != null)
            {
                string path = iStream.Path;

                if (iReader != null)
                {
                    iReader.Close();
                    iReader = null;
                }

                if (iWriter != null)
                {
                    iWriter.Close();
                    iWriter = null;
                }

                iStream.Close();
                iStream = null;

                if (aDelete)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception e)
                    {
                        HandleException("Delete", e);
                    }
                }
            }
        }
        
        /// <summary>
        /// Calibration entries are always new. Other entries are compared with the most recent
        /// matching entry and count as new only when its CRC differs; with no match at all the
        /// entry is new.
        /// </summary>
        private bool IsNew(DownloadLogEntry aEntry)
        {
            if (aEntry.EntryTag != DownloadLogEntry.Tag.Calibration)
            {
                for (int c = this.iEntries.Count - 1; c >= 0; c--)
                {
                    DownloadLogEntry oldEntry = this.iEntries[c];
                    if (oldEntry.Match(aEntry))
                    {
                        return oldEntry.Crc != aEntry.Crc;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// The cutoff is one year before the last entry's date. Scanning from the start stops at
        /// the first entry newer than the cutoff. An older entry is removed only when a later entry
        /// matches it, so an unmatched old entry is kept.
        /// </summary>
        private void Prune(string aPath, string aBackupPath)
        {
            int count = this.iEntries.Count;
            if (count > 0)
            {
                // Get date 12 months before last entry
                DateTime oldestDate = this.iEntries[count - 1].Date.AddYears(-1);

                int i = 0;
                while (i < this.iEntries.Count)
                {
                    DownloadLogEntry prune = this.iEntries[i];
                    if (prune.Date > oldestDate)
                    {
                        // No more old entries
                        break;
                    }
                    else
                    {
                        // Check if more recent matching entry exists
                        bool matchFound = false;
                        for (int j = i + 1; j < this.iEntries.Count; j++)
                        {
                            if (this.iEntries[j].Match(prune))
                            {
                                matchFound = true;
                                break;
                            }
                        }

                        if (matchFound)
                        {
                            // Remove old entry in favour of new entry
                            this.iEntries.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                }

                // If more than 20 items pruned, rewrite file
                if (this.iEntries.Count < count - 20)
                {
                    try
                    {
                        // The order matters. The current file is moved to backup before the
                        // rewrite and the backup is deleted only afterwards, so an interruption
                        // leaves a backup that Open restores.
                        Close(aDelete: false);
                        File.Delete(aBackupPath);
                        File.Move(aPath, aBackupPath);

                        DoOpen(aCreate: true, aPath: aPath);
                        for (int j = 0; j < this.iEntries.Count; j++)
                        {
                            this.iEntries[j].Write(iWriter);
                        }
                        iStream.Flush();
                        File.Delete(aBackupPath);
                    }
                    catch (Exception e)
                    {
                        HandleException("Prune", e);
                    }
                }
            }
        }


        private void HandleException(string aOperation, Exception aException)
        {
            if (iMetrologyClient != null)
            {
                iMetrologyClient.Log(aOperation + " download log failed: " + aException.Message);
            }

            // Every failure deletes the log file, so a broken log is rebuilt rather than reused.
            Close(aDelete: true);
        }
    }
}
