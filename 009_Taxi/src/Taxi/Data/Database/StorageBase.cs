/*
 * Stores byte payloads in files with a two-byte CRC and an XOR mask, keeps a copy of the last
 * valid file under a .bak name, and reads from that backup when the main file fails. StorageBase
 * does all file work under a per-instance lock; the subclasses only turn their objects into bytes
 * and back. On each write the current file is first checked and copied to the backup, then the new
 * payload gets its CRC, is masked and is written. Airport data, per-zone channel lists and
 * Bluetooth device lists each use their own file name and layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zaltelio.Core.Protocol;
using Zaltelio.Storage;

namespace Zaltelio.Taxi.Data.Database
{
    public class StorageBase
    {
        /// <summary>
        /// Serializes load, write and delete on this instance; separate instances using the same
        /// file name do not share it.
        /// </summary>
        private object iLock = new object();
        private string iFilename;
        private const string KBackupExtension = ".bak";
        /// <summary>
        /// Key for the XOR mask, applied byte by byte with the index wrapping round its length.
        /// </summary>
        private readonly byte[] KObfuscationData = { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07 };

        public StorageBase(string aFilename)
        {
            this.iFilename = aFilename;
        }

        protected byte[] LoadDataFromFile()
        {
            return LoadDataFromFile(false);
        }

        /// <summary>
        /// Tries the main file and falls back to the backup when the main file cannot be opened or
        /// read or its CRC does not match; null means both failed.
        /// </summary>
        protected byte[] LoadDataFromFile(bool aUpdate)
        {
            lock (iLock)
            {
                byte[] data = LoadDataFromFileRawAndCheckCrc(iFilename, aUpdate);
                if (data == null)
                {
                    // Try loading from the backup file
                    data = LoadDataFromFileRawAndCheckCrc(iFilename + KBackupExtension, aUpdate);
                }
                return data;
            }
        }
        
        protected bool WriteDataToFile(byte[] aData)
        {
            return WriteDataToFile(aData, false);
        }

        protected bool WriteDataToFile(byte[] aData, bool aUpdate)
        {
            bool saved = false;
            lock (iLock)
            {
                // The backup is taken before the main file is opened for writing, so if the write
                // fails the .bak still holds the last valid contents.
                BackupExistingFile(aUpdate);

                byte[] data = AppendCrc(aData);
                PersistentFile file = new PersistentFile(iFilename, aUpdate);
                if (file.Open(true))
                {
                    // AppendCrc returned a new array, so masking it in place leaves the caller's
                    // aData unchanged.
                    Obfuscate(ref data);

                    saved = file.Write(data);
                    file.Close();
                }
            }
            return saved;
        }

        /// <summary>
        /// Deletes the main file and its backup, building full paths from
        /// PersistentStorage.StorageDir and skipping any that do not exist.
        /// </summary>
        protected void DeleteFile()
        {
            lock (iLock)
            {
                string path = PersistentStorage.StorageDir() + iFilename;
                string backup = path + KBackupExtension;
                if (File.Exists(path))
                {
                    PersistentStorage.Delete(path);
                }
                if (File.Exists(backup))
                {
                    PersistentStorage.Delete(backup);
                }
            }
        }

        private byte[] LoadDataFromFileRawAndCheckCrc(string aFilename, bool aUpdate)
        {
            byte[] data = LoadDataFromFileRaw(aFilename, aUpdate);
            if (data != null)
            {
                return CheckCrc(data);
            }
            return null;
        }

        /// <summary>
        /// Returns the unmasked bytes, or null when the file cannot be opened or read; the file is
        /// closed before the read result is checked.
        /// </summary>
        private byte[] LoadDataFromFileRaw(string aFilename, bool aUpdate)
        {
            PersistentFile file = new PersistentFile(aFilename, aUpdate);
            if (file.Open(false))
            {
                int readCount = 0;
                byte[] data = null;
                bool readOk = file.Read(out data, out readCount);
                file.Close();
                if (readOk)
                {
                    Unobfuscate(ref data);
                    return data;
                }
            }
            return null;
        }

        /// <summary>
        /// Appends the CRC-16 of the payload, high byte first. Example: a CRC of 0x1234 adds the
        /// bytes 0x12 then 0x34.
        /// </summary>
        private byte[] AppendCrc(byte[] aData)
        {
            ushort crc = 0;
            int i;
            for (i = 0; i < aData.Length; i++)
            {
                crc = CRC.CalculateCrc16(crc, aData[i]);
            }

            byte[] outputData = new byte[aData.Length + 2];
            for (int j = 0; j < aData.Length; j++)
            {
                outputData[j] = aData[j];
            }

            outputData[aData.Length] = (byte)(crc >> 8);
            outputData[aData.Length + 1] = (byte)(crc & 0xFF);

            return outputData;
        }

        /// <summary>
        /// Recomputes the CRC over all bytes but the last two and compares it with them in the
        /// order AppendCrc wrote. On a match the payload comes back without the CRC; otherwise, and
        /// for data shorter than two bytes, the result is null.
        /// </summary>
        private byte[] CheckCrc(byte[] aData)
        {
            if (aData.Length >= 2)
            {
                ushort crc = 0;
                byte[] outputData = new byte[aData.Length-2];
                for (int j = 0; j < outputData.Length; j++)
                {
                    outputData[j] = aData[j];
                    crc = CRC.CalculateCrc16(crc, aData[j]);
                }

                if (aData[aData.Length - 2] == (byte)(crc >> 8) &&
                    aData[aData.Length - 1] == (byte)(crc & 0xFF))
                {
                    return outputData;
                }
            }
            return null;
        }

        private void BackupExistingFile(bool aUpdate)
        {
            // Only back up the file if it is valid (i.e. has the correct CRC)
            byte[] data = LoadDataFromFileRawAndCheckCrc(iFilename, aUpdate);
            if (data != null)
            {
                // The payload is encoded again with CRC and mask, so the backup has the main
                // file's layout and loads through the same path. A main file that fails its CRC is
                // not copied, which leaves the previous backup in place.
                byte[] finalData = AppendCrc(data);
                Obfuscate(ref finalData);

                PersistentFile file = new PersistentFile(iFilename + KBackupExtension, aUpdate);
                if (file.Open(true))
                {
                    file.Write(finalData);
                    file.Close();
                }
            }
        }

        /// <summary>
        /// XOR with the same repeating key is its own inverse, so applying it a second time
        /// restores the original bytes.
        /// </summary>
        private void Unobfuscate(ref byte[] aData)
        {
            Obfuscate(ref aData);
        }

        /// <summary>
        /// Changes the array in place; position i uses key byte i modulo the key length, starting
        /// again at the first key byte for each file.
        /// </summary>
        private void Obfuscate(ref byte[] aData)
        {
            for (int i = 0; i < aData.Length; i++)
            {
                aData[i] = (byte)(aData[i] ^ KObfuscationData[i % KObfuscationData.Length]);
            }
        }
    }


    public class AirportsStorage : StorageBase
    {
        public AirportsStorage()
            : base("VVV")
        {
        }

        /// <summary>
        /// Any exception while AirportDataSource.Read parses the bytes is caught and ignored, and a
        /// missing or corrupt file leaves aAirports untouched.
        /// </summary>
        public void Load(Zaltelio.Taxi.Data.AirportInformation.AirportDataSource aAirports)
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            aAirports.Read(reader);
                        }
                    }
                }
                catch 
                { 
                }
            }
        }

        /// <summary>
        /// ToArray still works after the writer has flushed and closed the memory stream.
        /// </summary>
        public bool Save(Zaltelio.Taxi.Data.AirportInformation.AirportDataSource aAirports)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    aAirports.Write(writer);
                }
                byte[] data = stream.ToArray();
                return WriteDataToFile(data);
            }
        }
    }


    public class AutoChChStorage : StorageBase
    {
        public AutoChChStorage()
            : base("AAA")
        {
        }

        /// <summary>
        /// With aUpdate set, missing or unparsable data yields null; otherwise the caller gets an
        /// empty ZoneChannelsInfo, so normal loads always return an object.
        /// </summary>
        public Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo Load(bool aUpdate)
        {
            byte[] data = LoadDataFromFile(aUpdate);
            if (data != null)
            {
                Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo list = Parse(data);
                if (list != null)
                {
                    return list;
                }
            }

            if (aUpdate)
            {
                // Must return null so that support tools don't send us invalid data
                return null;
            }
            else
            {
                return new Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo();
            }
        }

        public bool Save(Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo aZoneChannelsInfo, bool aUpdate)
        {
            byte[] data = ToBytes(aZoneChannelsInfo);
            return WriteDataToFile(data, aUpdate);
        }

        /// <summary>
        /// Layout: an Int16 count, then for each zone an Int16 zone number followed by that zone's
        /// channel data. Any exception discards the partly built result and returns null.
        /// </summary>
        private Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo Parse(byte[] aData)
        {
            try
            {
                Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo info = new Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo();
                using (MemoryStream stream = new MemoryStream(aData))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        Int16 listsCount = reader.ReadInt16();
                        for (Int16 i = 0; i < listsCount; i++)
                        {
                            Int16 zoneNumber = reader.ReadInt16();
                            Zaltelio.Taxi.Data.ZoneChannels.ZoneChannels channels = new Zaltelio.Taxi.Data.ZoneChannels.ZoneChannels(reader);
                            info.Add(zoneNumber, channels);
                        }
                    }
                }
                return info;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Writes the layout Parse reads, walking ChannelZoneNumbers and fetching each zone's
        /// channels by its number.
        /// </summary>
        private byte[] ToBytes(Zaltelio.Taxi.Data.ZoneChannels.ZoneChannelsInfo aZoneChannelsInfo)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    var zoneNumbers = aZoneChannelsInfo.ChannelZoneNumbers;
                    Int16 count = (Int16)zoneNumbers.Count;
                    writer.Write(count);
                    foreach (Int16 zoneNumber in zoneNumbers)
                    {
                        writer.Write(zoneNumber);
                        Zaltelio.Taxi.Data.ZoneChannels.ZoneChannels channels = aZoneChannelsInfo.GetZoneChannelInfo(zoneNumber);
                        channels.Write(writer);
                    }
                }
                return stream.ToArray();
            }
        }
    }

    class BluetoothDevicesStorage : StorageBase
    {
        BluetoothStorage iOldStorage = new BluetoothStorage();

        public BluetoothDevicesStorage()
            : base("BBC")
        {
        }

        /// <summary>
        /// The count here is an Int32, unlike the Int16 counts of the other stores. When neither
        /// the file nor its backup loads, the single device from the older Bluetooth storage is
        /// returned if it has one. A parse error part way keeps the devices read before it.
        /// </summary>
        public IList<Zaltelio.Core.Bluetooth.BluetoothDevice> Load()
        {
            List<Zaltelio.Core.Bluetooth.BluetoothDevice> devices = new List<Zaltelio.Core.Bluetooth.BluetoothDevice>();

            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(data))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            int count = reader.ReadInt32();
                            for (int i = 0; i < count; i++)
                            {
                                devices.Add(new Zaltelio.Core.Bluetooth.BluetoothDevice(reader));
                            }
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                Zaltelio.Core.Bluetooth.BluetoothDevice device = iOldStorage.LoadDevice();
                if (device != null)
                {
                    devices.Add(device);
                }
            }
            return devices;
        }

        /// <summary>
        /// The older storage is cleared only after a successful write, so a failed save does not
        /// discard the older record.
        /// </summary>
        public bool Save(IList<Zaltelio.Core.Bluetooth.BluetoothDevice> aDevices)
        {
            bool saved = false;
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    int count = aDevices.Count;
                    writer.Write(count);
                    for (int i = 0; i < count; i++)
                    {
                        aDevices[i].Write(writer);
                    }
                }
                saved = WriteDataToFile(stream.ToArray());
            }

            // Old storage is for backwards compatibility
            if (saved)
            {
                iOldStorage.ClearSavedDevice();
            }
            return saved;
        }
    }
}
