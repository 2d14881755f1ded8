/*
 * Saves and restores a Brightness object's settings as one byte blob. Load fills the caller's
 * existing instance in place rather than returning a new one, so when nothing is stored the
 * instance keeps whatever values it already had.
 */
using System.IO;

using Zaltelio.Core.UI.Settings;
using Zaltelio.Storage;

namespace Zaltelio.Taxi.Data.Database
{
    public class BrightnessStorage : StorageBase
    {
        public BrightnessStorage()
            : base("RRR")
        {
        }

        public void Load(Brightness aBrightness)
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                try
                {
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        using (BinaryReader br = new BinaryReader(ms))
                        {
                            // Read failures are ignored, so a corrupt blob never makes Load throw.
                            aBrightness.Read(br);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public bool Save(Brightness aBrightness)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    aBrightness.Write(bw);
                    return WriteDataToFile(ms.ToArray());
                }
            }
        }
    }
}
