/*
 * Persists a Configuration as a flat list of parameter id and string value pairs, and computes a
 * running CRC16 over the same pairs on both save and load so callers can compare the two results.
 * Save walks every group's parameters in order, writing each pair and folding it into the CRC.
 * Load reads the pairs back, applies each one with SetParameter and folds the same bytes into the
 * CRC in the same order. When loading fails, aUpdate decides between returning null and returning
 * a fresh default Configuration.
 */
using System.IO;

using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.Parameters;
using Zaltelio.Storage;

namespace Zaltelio.Taxi.Data.Database
{
    public class ParameterStorage : StorageBase
    {
        public ParameterStorage()
            : base("PPP")
        {
        }

        public Configuration Load(out ushort aCrc, bool aUpdate)
        {
            // aCrc stays 0 when no stored data is found.
            aCrc = 0;
    
            Configuration configuration = null;
            byte[] data = LoadDataFromFile(aUpdate);
            if (data != null)
            {
                configuration = Parse(data, out aCrc);
            }

            if (configuration == null)
            {
                if (aUpdate)
                {
                    return null;
                }

                configuration = new Configuration();
            }

            return configuration;
        }

        public bool Save(Configuration aConfiguration, bool aUpdate, out ushort aCrc)
        {
            aCrc = 0;

            byte[] data = ToBytes(aConfiguration, out aCrc);
            return WriteDataToFile(data, aUpdate);
        }

        private Configuration Parse(byte[] aData, out ushort aCrc)
        {
            aCrc = 0;

            try
            {
                Configuration configuration = new Configuration();
                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        // This 16-bit count must equal the number of pairs that follow. ToBytes
                        // writes ParameterCount() here and then one pair for every parameter in
                        // every group.
                        short count = br.ReadInt16();
                        for (int index = 0; index < count; index++)
                        {
                            ushort id = br.ReadUInt16();
                            string value = br.ReadString();
                            configuration.SetParameter(id, value);
                          
                            // UpdateCrc re-encodes the pair exactly as ToBytes wrote it, so a file
                            // that reads back intact gives the same CRC that Save returned.
                            aCrc = UpdateCrc(aCrc, id, value);
                        }
                    }
                }

                return configuration;
            }
            catch
            {
            }

            return null;
        }

        private byte[] ToBytes(Configuration aConfiguration, out ushort aCrc)
        {
            aCrc = 0;

            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter br = new BinaryWriter(ms))
                {
                    // The parameter count is narrowed to a short so that it matches ReadInt16 in
                    // Parse.
                    short count = (short) aConfiguration.ParameterCount();

                    br.Write(count);
                   
                    for (int groupIndex = 0; groupIndex < aConfiguration.Count; groupIndex++)
                    {
                        ParametersDataSource parameters = aConfiguration[groupIndex].Parameters;
                        for (int parameterIndex = 0; parameterIndex < parameters.Count; parameterIndex++)
                        {
                            Parameter parameter = parameters[parameterIndex];
                            ushort id = (ushort)parameter.Id;
                            string value = parameter.GetValueString();

                            br.Write(id);
                            br.Write(value);

                            aCrc = UpdateCrc(aCrc, id, value);
                        }
                    }

                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Encodes the pair with BinaryWriter, as a 2-byte little-endian id followed by a
        /// length-prefixed UTF-8 string, then feeds each byte to CRC.CalculateCrc16 in turn.
        /// Example: id 5 with value "ab" feeds the five bytes 05 00 02 61 62.
        /// </summary>
        private ushort UpdateCrc(ushort aCrc, ushort aId, string aValue)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    bw.Write(aId);
                    bw.Write(aValue);
                    byte[] data = ms.ToArray();

                    for (int index = 0; index < data.Length; index++)
                    {
                        aCrc = CRC.CalculateCrc16(aCrc, data[index]);
                    }
                }
            }
            
            return aCrc;
        }
    }
}
