/*
 * Exercises the persistent storage layer on the test Android file system. It covers data sets and
 * record sets that keep only the newest records, the staged update of a file, a file verified by a
 * CRC trailer, and a settings file read one section at a time. The constructor starts the test
 * host and makes sure the storage directory exists before each test. Files are written by one
 * object, closed, and read back by another, so each check goes through what was stored.
 */
using System.IO;
using System.Linq;
using System.Text;
using Zaltelio.Core.Protocol;
using Zaltelio.Core.Storage;
using Zaltelio.Storage;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    public class StorageTests
    {
        public StorageTests()
        {
            TestAndroid.Start();
            PersistentStorage.CreateDirectory();
        }

        /// <summary>
        /// Appends the CRC-16 of the content with its high byte first; e.g. a CRC of 0x1234 adds
        /// 0x12 and then 0x34.
        /// </summary>
        internal static byte[] WithTrailer(byte[] aContent)
        {
            ushort lCrc = CRC.CalculateCrc16(aContent);
            return aContent.Concat(new byte[] { (byte)(lCrc >> 8), (byte)(lCrc & 0xFF) }).ToArray();
        }

        [Fact]
        public void DataSetAndRecordSetKeepTheNewestRecords()
        {
            // Clears anything stored under the name first, so records from earlier runs are not
            // counted.
            PersistentStorage.DeleteAll("TDS");
            PersistentDataSet lDataSet = new PersistentDataSet("TDS");
            Assert.True(lDataSet.OpenWrite());
            for (byte i = 1; i <= 3; i++)
            {
                // Each array holds three bytes, but the reads below return only the first two, the
                // 2 passed here, so the 0xFF is not stored.
                lDataSet.Append(new byte[] { i, i, 0xFF }, 2);
            }
            lDataSet.Close();

            lDataSet = new PersistentDataSet("TDS");
            // OpenRead(2) gives the newest two records: of 1, 2 and 3, only 2 and 3 remain, with
            // the older one at index 0.
            Assert.True(lDataSet.OpenRead(2));
            Assert.Equal(2, lDataSet.RecordCount);
            Assert.Equal(new byte[] { 2, 2 }, lDataSet.Read(0));
            Assert.Equal(new byte[] { 3, 3 }, lDataSet.Read(1));

            // Tidy drops what the reader no longer reads
            PersistentStorage.Tidy();
            // Even with no limit only two records remain after Tidy, so the first record has gone
            // from storage.
            Assert.True(lDataSet.OpenRead(int.MaxValue));
            Assert.Equal(2, lDataSet.RecordCount);

            PersistentStorage.DeleteAll("TRS");
            // Records are padded to 4 bytes and the set keeps 2, so the third append pushes out
            // the first.
            PersistentRecordSet lRecordSet = new PersistentRecordSet("TRS", 4, 2);
            Assert.True(lRecordSet.Open(true));
            for (byte i = 1; i <= 3; i++)
            {
                lRecordSet.AppendRecord(new byte[] { i });
            }
            lRecordSet.Close();

            byte[] lRecord;
            Assert.True(lRecordSet.Open(false));
            Assert.Equal(2, lRecordSet.RecordCount());
            Assert.True(lRecordSet.ReadRecord(0, out lRecord));
            Assert.Equal(new byte[] { 2, 0, 0, 0 }, lRecord);
            Assert.True(lRecordSet.ReadRecord(1, out lRecord));
            Assert.Equal(new byte[] { 3, 0, 0, 0 }, lRecord);
            // Index 2 is past the two kept records, so ReadRecord returns false.
            Assert.False(lRecordSet.ReadRecord(2, out lRecord));
            lRecordSet.Close();
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StagedUpdateIsAppliedAtStartUnlessItFailed(bool aFailed)
        {
            // The same name is written normally with 1 and as an update with 2; writing the update
            // marks an update as started.
            WriteFile("TUP", false, 1);
            WriteFile("TUP", true, 2);
            Assert.True(PersistentStorage.IsUpdateStarted());
            Assert.False(PersistentStorage.ApplyUpdateIfComplete());   // not complete yet: left staged
            Assert.Equal(1, ReadFile("TUP", false));
            Assert.Equal(2, ReadFile("TUP", true));

            // Marks the update complete, whether it failed or not; both count as complete.
            Assert.True(PersistentStorage.SetUpdateComplete(aFailed));
            Assert.True(PersistentStorage.IsUpdateComplete());
            // Only an update that did not fail is applied: afterwards the normal file reads 2, and
            // after a failure it keeps 1. Either way the staged update is gone, and marking it
            // complete again returns false.
            Assert.Equal(!aFailed, PersistentStorage.ApplyUpdateIfComplete());
            Assert.Equal(aFailed ? 1 : 2, ReadFile("TUP", false));
            Assert.False(PersistentStorage.IsUpdateStarted());
            Assert.False(PersistentStorage.SetUpdateComplete(false));
        }

        [Fact]
        public void DamagedVerifiedFileIsRefused()
        {
            // StorageDir's result is joined directly to the file name, so it ends with a
            // separator.
            string lPath = PersistentStorage.StorageDir() + "Releases.txt.gvc";
            byte[] lFile = WithTrailer(Encoding.ASCII.GetBytes("2.3.12:Folder\n"));
            File.WriteAllBytes(lPath, lFile);
            using (StreamReader lReader = new StreamReader(new VerifiedFileStream(lPath)))
            {
                Assert.Equal("2.3.12:Folder\n", lReader.ReadToEnd());
            }

            // Flips one bit of the content so that it no longer matches its CRC.
            lFile[3] ^= 0x01;
            File.WriteAllBytes(lPath, lFile);
            // The constructor checks the trailer, so a damaged file is refused before anything is
            // read.
            Assert.Throws<IOException>(() => new VerifiedFileStream(lPath));
            Assert.False(File.Exists(lPath));   // so that it is downloaded again
        }

        [Fact]
        public void SettingsFileReadsOneSection()
        {
            Directory.CreateDirectory(FileSystem.Current.SettingsDirectory);
            // Commands starts with an empty line and has a line with spaces around it; the reads
            // show blank lines skipped, text trimmed, and empty strings once the next section
            // begins.
            File.WriteAllText(Path.Combine(FileSystem.Current.SettingsDirectory, "StorageTests.txt"),
                "[Shortcuts]\nFare show\n[Commands]\n\nClear\n  Fare \n[JobActions]\nArrived hide\n");

            using (SettingsFile lFile = new SettingsFile())
            {
                Assert.True(lFile.Open("StorageTests.txt", "Commands"));
                Assert.True(lFile.SectionFound);
                Assert.Equal("Clear", lFile.ReadLine());
                Assert.Equal("Fare", lFile.ReadLine());
                Assert.Equal(string.Empty, lFile.ReadLine());
                Assert.Equal(string.Empty, lFile.ReadLine());

                // Asking for a missing section of an existing file still returns true;
                // SectionFound is false and every read gives an empty string.
                Assert.True(lFile.Open("StorageTests.txt", "Airports"));
                Assert.False(lFile.SectionFound);
                Assert.Equal(string.Empty, lFile.ReadLine());

                // A missing file makes Open return false.
                Assert.False(lFile.Open("NoSuchFile.txt", null));
            }
        }

        private static void WriteFile(string aName, bool aUpdate, byte aValue)
        {
            PersistentFile lFile = new PersistentFile(aName, aUpdate);
            Assert.True(lFile.Open(true));
            Assert.True(lFile.Write(new byte[] { aValue }));
            lFile.Close();
        }

        private static int ReadFile(string aName, bool aUpdate)
        {
            PersistentFile lFile = new PersistentFile(aName, aUpdate);
            byte[] lData;
            int lCount;
            Assert.True(lFile.Open(false));
            Assert.True(lFile.Read(out lData, out lCount));
            lFile.Close();
            // Returns the single stored byte, or -1 when the file holds any other number of bytes.
            return lCount == 1 ? lData[0] : -1;
        }
    }
}
