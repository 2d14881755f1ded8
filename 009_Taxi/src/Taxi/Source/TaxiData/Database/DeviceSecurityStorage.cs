/*
 * Stores DeviceSecurity behind an integrity header. Save serialises the object, computes a CRC16
 * over those bytes, asks Security for a header built from that CRC, and writes the header followed
 * by the payload. Load splits the file at a fixed offset, recomputes the CRC over the payload and
 * asks Security to validate the header against it. It returns the parsed object only when the
 * header validates and the payload parses; in every other case it returns a default
 * DeviceSecurity.
 */
using System;
using System.IO;

using Zaltelio.Core.Data;
using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Parameters;

namespace Zaltelio.Taxi.Data.Database
{
    public class DeviceSecurityStorage : StorageBase
    {
        public DeviceSecurityStorage()
            : base("QQQ")
        {
        }

        public DeviceSecurity Load(bool aUpdate)
        {
            byte[] data = LoadDataFromFile(aUpdate);
            // The expression 4 * 8 + 1 evaluates to 33. Save writes a header of whatever length
            // CreateConfigSecurityData returns, so this fixed split lines up with it only while
            // that length is 33.
            int secSectionLength = sizeof(Int32) * 8 + 1; // 32 bytes for the HASH, 1 for the Auth length
            // Does the device security string exist?
            if ((data != null) && (data.Length > secSectionLength))
            {
                // Example: a 40-byte file gives a 33-byte header and a 7-byte payload. A file of
                // 33 bytes or fewer is handled as if no data were stored.
                byte[] secHash = GpcBuffer.Copy(data, 0, secSectionLength);
                byte[] securityParameters = GpcBuffer.Copy(data, secSectionLength, data.Length - secSectionLength);
                ushort crc = CRC.CalculateCrc16(securityParameters);
                // Is the device Auth string valid?
                if (Security.ValidateConfigSecurityData(secHash, crc) == ConfigSecurityError.None)
                {
                    DeviceSecurity items = Parse(securityParameters);
                    if (items != null)
                    {
                        return items;
                    }
                }
            }

            // Missing, short, unvalidated and unparseable data all reach this line, so callers
            // can't tell those cases apart.
            return new DeviceSecurity();
        }

        public bool Save(DeviceSecurity aDeviceSecurity, bool aUpdate)
        {
            byte[] paramsToSave = ToBytes(aDeviceSecurity);
            ushort crc = CRC.CalculateCrc16(paramsToSave);
            byte[] secHash = Security.CreateConfigSecurityData(crc);
            // The header goes first and the payload after it, which is the order Load's split
            // depends on.
            byte[] allData = new byte[secHash.Length + paramsToSave.Length];
            Buffer.BlockCopy(secHash, 0, allData, 0, secHash.Length);
            Buffer.BlockCopy(paramsToSave, 0, allData, secHash.Length, paramsToSave.Length);
                        
            return WriteDataToFile(allData, aUpdate);
        }

        private DeviceSecurity Parse(byte[] aData)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        return new DeviceSecurity(br);
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        private byte[] ToBytes(DeviceSecurity aDeviceSecurity)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    aDeviceSecurity.Write(bw);
                    return ms.ToArray();
                }
            }
        }
    }
}
