/*
 * Stores a ShortcutDataSource as one blob. Load returns a new instance, filled from the file when
 * one exists, and Save writes the bytes produced by the data source's Write. Exceptions from
 * shortcuts.Read are not caught here.
 */
using System.IO;

using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Commands;

namespace Zaltelio.Taxi.Data.Database
{
    public class ShortcutsStorage : StorageBase
    {
        public ShortcutsStorage()
            : base("SSS")
        {
        }

        public ShortcutDataSource Load()
        {
            ShortcutDataSource shortcuts = new ShortcutDataSource();
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        shortcuts.Read(br);
                    }
                }
            }

            return shortcuts;
        }

        public bool Save(ShortcutDataSource aShortcuts)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    aShortcuts.Write(bw);
                }
                // ToArray is read after disposing the writer, which flushes it, and
                // MemoryStream.ToArray still works once the stream is closed.
                return WriteDataToFile(ms.ToArray());
            }
        }
    }
}
