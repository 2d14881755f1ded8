using System.IO;
using Zaltelio.Core.Sound;

namespace Zaltelio.Taxi.Data.Database
{
    public class VolumesStorage : StorageBase
    {
        public VolumesStorage()
            : base(StorageDatabase.VolumesFilename)
        {
        }

        /// <summary>
        /// Fills the caller's object in place. With no file, the object keeps its current values.
        /// </summary>
        public void Load(Volumes aVolumes)
        {
            byte[] volumesData = LoadDataFromFile();
            if (volumesData != null)
            {
                Parse(aVolumes, volumesData);
            }
        }

        public bool Save(Volumes aVolumes)
        {
            byte[] data = ToBytes(aVolumes);
            return WriteDataToFile(data);
        }

        /// <summary>
        /// Read writes into aVolumes as it goes, so values read before a failure stay applied. Load
        /// ignores the returned flag.
        /// </summary>
        private bool Parse(Volumes aVolumes, byte[] aData)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(aData))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    aVolumes.Read(reader);
                    return true;
                }
            }
            catch
            {
                // Any exceptions are an unclean end of data
                // Which is just as we'd expect when the data is for an older version of the application
                // So just swallow them and let the caller know we couldn't read the data
            }

            return false;
        }
        
        private byte[] ToBytes(Volumes aVolumes)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                aVolumes.Write(writer);

                return stream.ToArray();
            }
        }
    }
}
