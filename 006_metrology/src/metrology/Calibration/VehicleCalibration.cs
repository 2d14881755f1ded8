/*
 * Pairs the calibration record stored in the cradle with the one stored in the head, along with
 * the cradle ID and the agent name and address, and decides whether the vehicle counts as
 * calibrated. Only the head record and the extra fields are serialized; the cradle record is
 * supplied separately when deserializing. IsValid picks one of two rules depending on the cradle's
 * interchangeable-heads flag.
 */
using System.IO;

namespace Zaltelio.Metrology.Calibration
{
    /// <summary>
    /// Vehicle calibration data.
    /// </summary>
    public class VehicleCalibration
    {
        #region Construction
        public VehicleCalibration(CalibrationData aCalibrationData, ulong aCradleId, string aAgentName, string aAgentAddress)
        {
            // Both slots refer to the same record, so a calibration built this way passes either
            // IsValid rule when the cradle ID condition holds.
            iCradleData = aCalibrationData;
            iHeadData = aCalibrationData;
            iCradleId = aCradleId;
            iAgentName = aAgentName;
            iAgentAddress = aAgentAddress;
        }

        public VehicleCalibration(VehicleCalibration aCalibration)
        {
            // Only the references are copied, so both objects share the same CalibrationData
            // instances, which expose no setters.
            iCradleData = aCalibration.iCradleData;
            iHeadData = aCalibration.iHeadData;
            iCradleId = aCalibration.iCradleId;
            iAgentName = aCalibration.iAgentName;
            iAgentAddress = aCalibration.iAgentAddress;
        }

        /// <summary>
        /// Construct from serialized record.
        /// </summary>
        /// <param name="aCradleData">Cradle calibration data.</param>
        /// <param name="aRecord">Serialized head record, or null.</param>
        public VehicleCalibration(CalibrationData aCradleData, byte[] aRecord)
        {
            iCradleData = aCradleData;
            // With a null record the head data stays null, the cradle ID stays 0 and the agent
            // fields stay null, so IsValid returns false.
            if (aRecord != null)
            {
                using (MemoryStream stream = new MemoryStream(aRecord))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // The head record occupies exactly the first KDataSize bytes because
                        // ToBytes writes it without a length prefix; the strings after it carry
                        // the length prefix of BinaryWriter.Write(string).
                        iHeadData = new CalibrationData(reader.ReadBytes(CalibrationData.KDataSize));
                        iCradleId = reader.ReadUInt64();
                        iAgentName = reader.ReadString();
                        iAgentAddress = reader.ReadString();
                    }
                }
            }
        }
        #endregion
        #region API
        /// <summary>
        /// Serialize calibration data.
        /// </summary>
        /// <returns>Serialized data.</returns>
        public byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(iHeadData.ToBytes());
                    writer.Write(iCradleId);
                    writer.Write(iAgentName);
                    writer.Write(iAgentAddress);
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Is vehicle calibrated?
        /// </summary>
        /// <param name="aCradleId">Optional cradle ID. Ignored if cradle is
        /// interchangeable.</param>
        /// <returns>True iif calibrated.</returns>
        public bool IsValid(ulong aCradleId)
        {
            // In the interchangeable case aCradleId is ignored: a nonzero stored cradle ID, a head
            // also flagged interchangeable and equal seal IDs are enough, even if the pulse rates
            // differ. Otherwise the stored cradle ID must equal aCradleId and every field must
            // match; for example a stored ID of 7 with aCradleId 8 fails.
            if (iCradleData != null && iHeadData != null)
            {
                if (iCradleData.InterchangeableHeads)
                {
                    return
                        iCradleId != 0 &&
                        iHeadData.InterchangeableHeads &&
                        iCradleData.SealId == iHeadData.SealId;
                }
                else
                {
                    return
                        iCradleId == aCradleId &&
                        CalibrationData.Match(iCradleData, iHeadData);
                }
            }
            return false;
        }
        #endregion
        #region Member access
        public CalibrationData CradleData
        {
            get { return iCradleData; }
        }

        public CalibrationData HeadData
        {
            get { return iHeadData; }
        }

        public ulong CradleId
        {
            get { return iCradleId; }
        }

        public string AgentName
        {
            get { return iAgentName; }
        }

        public string AgentAddress
        {
            get { return iAgentAddress; }
        }
        #endregion
        #region Members
        private CalibrationData iCradleData;
        private CalibrationData iHeadData;
        private ulong iCradleId;
        private string iAgentName;
        private string iAgentAddress;
        #endregion
    }
}
