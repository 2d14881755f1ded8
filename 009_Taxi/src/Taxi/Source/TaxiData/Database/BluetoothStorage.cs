/*
 * Persists one BluetoothDevice as a single byte blob through the StorageBase file helpers.
 * SaveDevice serialises the device with its own Write into memory and writes the bytes out;
 * LoadDevice reads the bytes back and rebuilds the device from a BinaryReader. A missing or
 * unreadable blob gives null rather than an exception.
 */
using System.IO;

using Zaltelio.Core.Bluetooth;
using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.Storage;

namespace Zaltelio.Taxi.Data.Database
{
    public class BluetoothStorage : StorageBase
    {
        public BluetoothStorage()
            : base("BBB")
        {
        }

        public BluetoothDevice LoadDevice()
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                return Parse(data);
            }

            return null;
        }

        public bool SaveDevice(BluetoothDevice aDevice)
        {
            byte[] data = ToBytes(aDevice);
            return WriteDataToFile(data);
        }

        public bool ClearSavedDevice()
        {
            DeleteFile();
            return true;
        }

        /// <summary>
        /// Any exception from the BluetoothDevice reading constructor, such as one caused by a
        /// truncated blob, is swallowed, so a corrupt file reads the same as no file.
        /// </summary>
        private BluetoothDevice Parse(byte[] aData)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        return new BluetoothDevice(br);
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        private byte[] ToBytes(BluetoothDevice aDevice)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter br = new BinaryWriter(ms))
                {
                    aDevice.Write(br);
                    
                    return ms.ToArray();
                }
            }
        }
    }
}
