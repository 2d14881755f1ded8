/*
 * Holds one tariff fare stage, read as a 16-byte little-endian record through BinaryReader. It
 * holds a next-stage distance, a distance increment, a time increment, an increment cost, a
 * waiting time and a waiting cost. For fixed-price tariffs, the stage values are reshaped so that
 * only stage zero carries the price.
 */
using System;
using System.IO;

using Zaltelio.Metrology.Storage;

namespace Zaltelio.Metrology.Tariffs
{
    class FareStage
    {
        private uint iNextStageDistance;
        private uint iWaitingTime;
        private uint iWaitingCost;
        private uint iIncrementDist;
        private uint iIncrementTime;
        private uint iIncrementCost;

        public uint NextStageDistance { get { return this.iNextStageDistance; } }
        public uint WaitingTime { get { return this.iWaitingTime; } }
        public uint WaitingCost { get { return this.iWaitingCost; } }
        public uint IncrementDist { get { return this.iIncrementDist; } }
        public uint IncrementTime { get { return this.iIncrementTime; } }
        public uint IncrementCost { get { return this.iIncrementCost; } }

        public FareStage()
        {
            this.iNextStageDistance = 0;
            this.iWaitingTime = 0;
            this.iWaitingCost = 0;
            this.iIncrementDist = 0;
            this.iIncrementCost = 0;
            this.iIncrementTime = 0;
        }

        /// <summary>
        /// Reads 4+4+2+2+2+2 bytes, and that field order must match the stored record.
        /// </summary>
        public FareStage(BinaryReader aReader, bool aFixedPrice, int aStage)
        {
            this.iNextStageDistance = aReader.ReadUInt32();
            this.iIncrementDist = aReader.ReadUInt32();
            this.iIncrementTime = aReader.ReadUInt16();
            this.iIncrementCost = aReader.ReadUInt16();
            this.iWaitingTime = aReader.ReadUInt16();
            this.iWaitingCost = aReader.ReadUInt16();

            if (aFixedPrice)
            {
                if (aStage == 0)
                {
                    // For the first stage, the time field becomes the high 16 bits of the price;
                    // for example, time 0x0001 and cost 0x86A0 give 0x186A0, which is 100000.
                    this.iIncrementCost += (this.iIncrementTime <<16);
                }
                else
                {
                    this.iIncrementCost = 0;
                }

                // Both increments are set to their maximum, so no distance or time increment is
                // charged.
                this.iIncrementDist = UInt32.MaxValue;
                this.iIncrementTime = UInt32.MaxValue;
            }
        }
    }
}
