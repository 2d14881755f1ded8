using System;
using System.IO;
using System.Collections.Generic;

using Zaltelio.Metrology.Storage;

namespace Zaltelio.Metrology.Tariffs
{
    /// <summary>
    /// Parsed layout: id, 3-byte name, stage count, flags, no-GPS speed, then four 16-byte fare
    /// stages. That is 1 + 3 + 1 + 1 + 2 + 64 = 72 bytes, KDataSize.
    /// </summary>
    public class Tariff
    {
        private enum StageFlagBits : byte
        {
            AddWaitingCost = 1,
            ManualWaitingTime = 32,
            TimeInTenthsOfASecond = 64,
            ExtrasEnabled = 128,
        }

        private const int TariffNameLength = 3;

        private const int MaxFareStageCount = 4;

        private const int KFareStageSize = 16;
        public const int KDataSize = 72;

        public const double DefaultChangeoverSpeed = 139.0;
        private const UInt16 DefaultNoGpsSpeed = 550;

        const UInt32 ExtrasConfigMask = 0xc0000000;
        const UInt32 ExtrasConfigEnabled = 0x80000000;
        const UInt32 ExtrasIncrementMask = 0x3fff0000;
        const UInt32 ExtrasMaximumMask = 0x0000ffff;

        const UInt32 ExtendedFormatMask = 0x40000000;
        const UInt32 ExtendedIncrementScalerMask = 0xc000000;
        const UInt32 ExtendedExtrasIncrementMask = 0x03FF0000;
        const UInt32 ExtendedExtrasMaximumMask = 0x0000ff00;
        const UInt32 ExtendedMinimumChargeMask = 0x000000ff;

        const UInt32 ExtendedMultMask_10 = 0x04000000;
        const UInt32 ExtendedMultMask_50 = 0x08000000;
        const UInt32 ExtendedMultMask_100 = 0x0c000000;

        byte iId;
        string iName;
        StageFlagBits iStageFlags;
        List<FareStage> iFareStages;
        int iCurrentFareStage;
        int iFareStageCount;
        double iChangeoverSpeed;
        UInt16 iNoGpsSpeed;

        byte[] iRawData;

        public byte Id { get { return iId; } }
        public string Name { get { return iName; } }
        public bool ManualWaitingTime { get { return (iStageFlags & StageFlagBits.ManualWaitingTime) != 0; } }
        public bool TimeInTenthsOfASecond { get { return (iStageFlags & StageFlagBits.TimeInTenthsOfASecond) != 0; } }
        public bool ExtrasEnabled { get { return (iStageFlags & StageFlagBits.ExtrasEnabled) != 0; } }
        internal FareStage CurrentFareStage { get { return GetFareStage(iCurrentFareStage); } }
        public double ChangeoverSpeed { get { return iChangeoverSpeed; } }
        public UInt16 NoGpsSpeed { get { return iNoGpsSpeed; } }
        public byte[] RawData { get { return iRawData; } }
        public UInt32 Crc { get { return CalulateChecksum(); } }

        public bool IsFixedPrice { get { return iId == 254; } }     // Tariff 254 defines a fixed price tariff

        
        public Tariff() { InitialiseVariables(); }        
        public Tariff(byte[] aData, System.Text.Encoding aEncoding)
        {
            InitialiseVariables();

            iRawData = aData;

            using (MemoryStream s = new MemoryStream(aData))
            {
                using (BinaryReader b = new BinaryReader(s))
                {
                    iId = b.ReadByte();
                    byte[] c = b.ReadBytes(TariffNameLength);

                    string n = aEncoding.GetString(c, 0, c.Length);
                    // The name is NUL padded, and the padding is stripped.
                    n = n.Replace("\0", "");
                    iName = n;

                    // The count is clamped to 4, but all four stages are always read.
                    iFareStageCount = b.ReadByte();
                    if (iFareStageCount > MaxFareStageCount)
                        iFareStageCount = MaxFareStageCount;

                    iStageFlags = (StageFlagBits)b.ReadByte();

                    iNoGpsSpeed = b.ReadUInt16();

                    iFareStages = new List<FareStage>(MaxFareStageCount);
                    for (int x = 0; x < MaxFareStageCount; x++)
                        iFareStages.Add(new FareStage(b, IsFixedPrice, x));
                }
            }
        }


        /// <summary>
        /// Restart at fare stage one
        /// </summary>
        public void Restart()
        {
            iCurrentFareStage = 0;
            UpdateChangeoverSpeed();
        }


        /// <summary>
        /// Advance fare stage, unless already at last stage.
        /// </summary>
        public void MoveToNextFareStage()
        {
            // Bounded by the four parsed stages, not by iFareStageCount.
            if (iCurrentFareStage + 1 < iFareStages.Count)
            {
                iCurrentFareStage++;
                UpdateChangeoverSpeed();
            }
        }


        /// <summary>
        /// Set current fare stage from the fare stage of the given tariff.
        /// </summary>
        public bool SyncFareStage(Tariff aTariff)
        {   
            // Copy fare stage
            iCurrentFareStage = aTariff.iCurrentFareStage;

            // Restart (and return FALSE) if fare stage out of range
            if (this.iCurrentFareStage >= iFareStageCount)
            {
                // With no stages this restarts and returns false. Otherwise the stage is clamped
                // to the last one: a source at stage 3 with a count of 2 gives stage 1.
                if (this.iFareStageCount == 0)
                {
                    Restart();
                    return false;
                }
                else
                {
                    this.iCurrentFareStage = this.iFareStageCount - 1;
                }
            }

            // Otherwise update changeover speed
            UpdateChangeoverSpeed();
            return true;
        }


        /// <summary>
        /// Get the maximum number of extras which may be added to the journey total, as a cost in pennies (or a number of distance units)
        /// </summary>
        public UInt32 GetMaxExtras()
        {
            if (this.iFareStages.Count >= MaxFareStageCount)
            {
                // Extras configuration is defined by distance for 4th tariff stage
                UInt32 extrasConfig = this.iFareStages[3].NextStageDistance;

                // Check that distance is not unlimited in 4th stage, and extras are enabled
                if (extrasConfig != UInt32.MaxValue && (extrasConfig & ExtrasConfigEnabled) == ExtrasConfigEnabled)
                {
                    if ((extrasConfig & ExtendedFormatMask) != ExtendedFormatMask)
                    {
                        // Return standard format mask
                        return (extrasConfig & ExtrasMaximumMask);
                    }
                    else
                    {
                        UInt32 incrementMultiplier = 0x01;
                        switch (extrasConfig & ExtendedIncrementScalerMask)
                        {
                            case ExtendedMultMask_10:
                                incrementMultiplier = 0x0A;
                                break;
                            case ExtendedMultMask_50:
                                incrementMultiplier = 0x32;
                                break;
                            case ExtendedMultMask_100:
                                incrementMultiplier = 0x64;
                                break;
                            default: // Standard restriction applies (cost increments in pennies)
                                break;
                        }

                        // Extended example: 0xC4050A00 gives multiplier 10, increment 5 and
                        // maximum count 10, so 10 * 5 * 10 = 500. The KFareStageSize shift is 16,
                        // which moves the increment bits down.
                        incrementMultiplier *= ((extrasConfig & ExtendedExtrasIncrementMask) >> KFareStageSize);
                        return ((extrasConfig & ExtendedExtrasMaximumMask) >> 8) * incrementMultiplier;
                    }
                }
            }

            // Return maximum value, if cannot determine actual maximum
            return ExtrasMaximumMask;
        }

        /// <summary>
        /// Get the minimum fare for the journey
        /// </summary>
        public uint GetMinimumFare()
        {
            if (this.iFareStages.Count >= MaxFareStageCount)
            {
                // Extras configuration is defined by distance for 4th tariff stage
                uint extrasConfig = this.iFareStages[3].NextStageDistance;
                // The minimum fare needs only the extended format bit, not the extras enable bit.
                // Low byte 0x19 with multiplier 10 gives 250.
                if (extrasConfig != UInt32.MaxValue && (extrasConfig & ExtendedFormatMask) == ExtendedFormatMask)
                {
                    uint incrementMultiplier = 0x01;

                    switch (extrasConfig & ExtendedIncrementScalerMask)
                    {
                        case ExtendedMultMask_10:
                            incrementMultiplier = 0x0A;
                            break;
                        case ExtendedMultMask_50:
                            incrementMultiplier = 0x32;
                            break;
                        case ExtendedMultMask_100:
                            incrementMultiplier = 0x64;
                            break;
                    }

                    return (extrasConfig & ExtendedMinimumChargeMask) * incrementMultiplier;
                }
            }

            return 0; // Default minimum is 0
        }

        public UInt32 TariffTimeToTenths(UInt32 time)
        {
            // Times are whole seconds unless the flag is set, so 3 becomes 30 tenths.
            if (TimeInTenthsOfASecond == true)
            {
                return time;
            }

            return time * 10;
        }

        private void InitialiseVariables()
        {
            iId = 0;
            iName = "";
            iFareStages = new List<FareStage>();
            iCurrentFareStage = 0;
            iChangeoverSpeed = DefaultChangeoverSpeed;
            iNoGpsSpeed = DefaultNoGpsSpeed;
        }


        private FareStage GetFareStage(int stage)
        {
            if (stage >= 0 && stage < iFareStages.Count)
                return iFareStages[stage];
            return null;
        }
       

        /// <summary>
        /// Calculate speed for changeover to next fare stage, using increment cost and time for current fare stage.
        /// </summary>
        private void UpdateChangeoverSpeed()
        {
            FareStage fs = GetFareStage(iCurrentFareStage);
            // Distance per second: increment distance 100 over 20 seconds gives 1000 / 200 = 5. A
            // zero increment falls back to the default.
            if (fs != null && fs.IncrementDist > 0 && fs.IncrementTime > 0)
                iChangeoverSpeed = (double)(10 * fs.IncrementDist) / TariffTimeToTenths(fs.IncrementTime);
            else
                iChangeoverSpeed = DefaultChangeoverSpeed;
        }


        /// <summary>
        /// Calulate checksum.
        /// </summary>
        /// <returns>Integer value</returns>
        private UInt32 CalulateChecksum()
        {
            // Make a copy of the original data, so it isn't changed on calling this method
            Int32 dataLength = iRawData.Length;
            // Crc needs RawData, which only the parsing constructor sets.
            Byte[] calcData = new Byte[dataLength];
            Buffer.BlockCopy(iRawData, 0, calcData, 0, dataLength);

            // Clear the unused stage flags in the copy, so they do not affect checksum
            // Also calculate the fare stage count rather than reading from the input data
            byte fareStageCount = 4;
            // The stage count counts stages up to and including the first with unlimited distance,
            // or 4 if none is unlimited. Unlimited at index 1 gives count 2 and flag mask 0xf3, so
            // byte 5 keeps the top four bits and bits 0–1.
            byte stageFlags = 0xf0;
            for (int i = 0; i < iFareStages.Count; i++)
            {
                stageFlags |= (byte)(1 << i);
                if (iFareStages[i].NextStageDistance == UInt32.MaxValue)
                {
                    fareStageCount = (byte)(i + 1);
                    break;
                }
            }
            calcData[4] &= 0xf8;
            calcData[4] |= fareStageCount;
            calcData[5] &= stageFlags;

            // Calculate the checksum
            return Checksum.Crc32(calcData, dataLength);
        }
    }
}
