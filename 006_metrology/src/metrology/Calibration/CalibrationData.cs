/*
 * Holds one calibration record and converts it to and from a fixed 32-byte form: a flag byte, a
 * 15-byte zero-padded vehicle ID, a seal ID, pulses per metre and a minute count. ToBytes and the
 * byte-array constructor write and read the fields in the same order, so they must change
 * together. Match compares two records field by field, and IsValid checks the flags and the pulse
 * rate. Only getters are exposed, so a record stays unchanged after construction.
 */
using System;
using System.IO;
using System.Text;

namespace Zaltelio.Metrology.Calibration
{
    public class CalibrationData
    {
        /// <summary>
        /// Construct calibration data record.
        /// </summary>
        /// <param name="aInterchangeableHeads">True iif heads are interchangeable in associated cradle.</param>
        /// <param name="aVehicleId">Vehicle ID. Maximum length is 15 characters.</param>
        /// <param name="aSealId">Calibration seal ID.</param>
        /// <param name="aPulsesPerMetre">Pulses per metre of distance unit.</param>
        /// <param name="aDate">Date/time of calibration.</param>
        public CalibrationData(bool aInterchangeableHeads, string aVehicleId, uint aSealId, double aPulsesPerMetre, DateTime aDate)
        {
            // Only bit 0 is ever set here, so records built through this constructor always have
            // the reserved bits clear and pass the flag half of IsValid.
            iFlags = aInterchangeableHeads ? KFlagInterchangeableHeads : KFlagNone;
            byte[] vehicleIdBytes = Encoding.ASCII.GetBytes(aVehicleId);
            iVehicleId = new byte[KVehicleIdSize];
            // Longer IDs are cut to 15 bytes and shorter ones are left padded with zero bytes; for
            // example "AB12" gives 4 ASCII bytes followed by 11 zeros.
            Buffer.BlockCopy(vehicleIdBytes, 0, iVehicleId, 0, Math.Min(vehicleIdBytes.Length, KVehicleIdSize));
            iSealId = aSealId;
            iPulsesPerMetre = aPulsesPerMetre;
            iMinutes = Storage.TimeConverter.ToMinutes(aDate);
        }

        /// <summary>
        /// Deserialize.
        /// </summary>
        /// <param name="aRecord">Record serialized with ToBytes method.</param>
        public CalibrationData(byte[] aRecord)
        {
            using (MemoryStream stream = new MemoryStream(aRecord))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Field order and widths must mirror ToBytes; a record shorter than KDataSize
                    // makes a later Read call throw EndOfStreamException.
                    iFlags = reader.ReadByte();
                    iVehicleId = reader.ReadBytes(KVehicleIdSize);
                    iSealId = reader.ReadUInt32();
                    iPulsesPerMetre = reader.ReadDouble();
                    iMinutes = reader.ReadUInt32();
                }
            }
        }

        /// <summary>
        /// Serialize calibration data record.
        /// </summary>
        /// <returns>Serialized data.</returns>
        public byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(iFlags);
                    writer.Write(iVehicleId);
                    writer.Write(iSealId);
                    writer.Write(iPulsesPerMetre);
                    writer.Write(iMinutes);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Are these sets of calibration data identical?
        /// </summary>
        /// <param name="aCradleData">First record.</param>
        /// <param name="aHeadData">Second record.</param>
        /// <returns>True iif data matches.</returns>
        public static bool Match(CalibrationData aCradleData, CalibrationData aHeadData)
        {
            // Vehicle IDs are compared as strings with the zero padding trimmed, while the pulse
            // rates use exact double equality, so a NaN rate never matches.
            return
                aCradleData.iFlags == aHeadData.iFlags &&
                aCradleData.VehicleId == aHeadData.VehicleId &&
                aCradleData.iSealId == aHeadData.iSealId &&
                aCradleData.iPulsesPerMetre == aHeadData.iPulsesPerMetre &&
                aCradleData.iMinutes == aHeadData.iMinutes;
        }

        /// <summary>
        /// Check whether this data is valid.
        /// </summary>
        /// <returns>True iff valid.</returns>
        public bool IsValid()
        {
            // Any flag bit other than the interchangeable-heads bit makes the record invalid, as
            // does a pulse rate that is zero, negative or NaN.
            return ((iFlags & KFlagReservedMask) == 0) && (iPulsesPerMetre > 0);
        }

        public bool InterchangeableHeads
        {
            get { return (iFlags & KFlagInterchangeableHeads) != 0;}
        }

        public string VehicleId
        {
            get { return Encoding.ASCII.GetString(iVehicleId, 0, iVehicleId.Length).Trim('\0'); }
        }

        public uint SealId
        {
            get { return iSealId; }
        }

        public double PulsesPerMetre
        {
            get { return iPulsesPerMetre; }
        }

        public DateTime Date
        {
            get
            {
                return Storage.TimeConverter.FromMinutes(iMinutes);
            }
        }
        private byte iFlags;
        private byte[] iVehicleId;
        private UInt32 iSealId;
        private double iPulsesPerMetre;
        private UInt32 iMinutes;
        #region Constants
        const byte KFlagNone = (byte)0;
        const byte KFlagInterchangeableHeads = (byte)0x01;
        const byte KFlagReservedMask = unchecked((byte)~(KFlagInterchangeableHeads));
        const int KVehicleIdSize = 15;
        /// <summary>
        /// 1 flag byte + 15 ID bytes + two 4-byte values (seal ID and minutes) + one 8-byte double
        /// = 32 bytes, the exact length ToBytes produces.
        /// </summary>
        public const int KDataSize = 1 + KVehicleIdSize + 2 * 4 + 8;
        #endregion         
    }
}
