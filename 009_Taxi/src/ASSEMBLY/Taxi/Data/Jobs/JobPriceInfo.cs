/*
 * Holds the price details of a job, decoded from a compact binary record whose optional fields are
 * selected by flag bits. ChangeFare derives a new instance from a fare-update message and leaves
 * the original untouched.
 */
using System;
using System.IO;
using Zaltelio.Core.Data;
using Zaltelio.Taxi.Data.Messages;

namespace Zaltelio.Taxi.Data.Jobs
{
    public class JobPriceInfo
    {
        /// <summary>
        /// Bit masks over iFareFlags. KJobNewFlagRoom (0x80) means a second flag byte follows,
        /// which supplies bits 8 to 15.
        /// </summary>
        const UInt32 KJobFareFixedFlag = 0x0001;
        const UInt32 KJobWaitTimeFlag = 0x0002;
        const UInt32 KJobCostFlag = 0x0004;
        const UInt32 KJobDiscountFlag = 0x0008;
        const UInt32 KJobDiscountPercentageFlag = 0x0010;
        const UInt32 KJobNewFlagRoom = 0x0080;
        private UInt32 iFareFlags;
        private UInt32 iFare;
        private UInt32 iCost;
        private UInt32 iDiscount;
        private float iDiscountPercentage;

        public JobPriceInfo()
        {
        }

        public JobPriceInfo(byte[] aData)
        {
            try
            {
                // The fare is a little-endian UInt32 in bytes 0 to 3. With fewer than 4 bytes,
                // everything stays zero.
                if (aData.Length >= 4)
                {
                    using (var stream = new MemoryStream(aData))
                    using (var reader = new BinaryReader(stream))
                    {
                        this.iFare = reader.ReadUInt32();
                        // Have we get the flags as well as the fare?
                        if (aData.Length > 4)
                        {
                            this.iFareFlags = reader.ReadByte();
                            if ((this.iFareFlags & KJobNewFlagRoom) != 0)
                            {
                                // Example: flag bytes 0x85 0x01 give 0x0185, which sets fixed
                                // fare, cost, the extension bit, and bit 8.
                                this.iFareFlags |= (UInt32)reader.ReadByte() << 8;
                            }
                        }

                        // Have now read all flags, rest of the fields are optional and dependant on flags
                        if ((this.iFareFlags & KJobCostFlag) != 0)
                        {
                            // Cost is read only when both the cost and wait-time flags are set.
                            // With the cost flag alone, cost equals the fare. Without the cost
                            // flag, cost stays 0.
                            if ((this.iFareFlags & KJobWaitTimeFlag) != 0)
                            {
                                this.iCost = reader.ReadUInt32();
                            }
                            else
                            {
                                iCost = iFare;
                            }
                        }
                        if ((this.iFareFlags & KJobDiscountFlag) != 0)
                        {
                            this.iDiscount = reader.ReadUInt32();
                        }
                        if ((this.iFareFlags & KJobDiscountPercentageFlag) != 0)
                        {
                            // The percentage is sent as a signed 16-bit count of hundredths, so
                            // 1250 becomes 12.5.
                            this.iDiscountPercentage = reader.ReadInt16() * 0.01f;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Just ignore - keep whatever price info was read so far
                #pragma warning disable 168
                string excepMesg = e.Message;
                #pragma warning restore
            }
        }

        public UInt32 FareFlags
        {
            get
            {
                return iFareFlags;
            }
        }

        public UInt32 Fare
        {
            get
            {
                return iFare;
            }
        }

        public UInt32 Cost
        {
            get
            {
                return iCost;
            }
        }

        public UInt32 Discount
        {
            get
            {
                return iDiscount;
            }
        }

        public float DiscountPercentage
        {
            get
            {
                return iDiscountPercentage;
            }
        }

        /// <summary>
        /// Copies flags, cost and discounts, replaces the fare, and sets cost to the new fare when
        /// the message says the fare is a cost. Only the fixed-fare bit is changed to match
        /// FareFixed; all other flag bits are kept.
        /// </summary>
        public JobPriceInfo ChangeFare(FareUpdateMessage aMessage)
        {
            JobPriceInfo newPriceInfo = new JobPriceInfo();

            // Copy all fields, apart from the fare
            newPriceInfo.iFareFlags = iFareFlags;
            newPriceInfo.iCost = iCost;
            newPriceInfo.iDiscount = iDiscount;
            newPriceInfo.iDiscountPercentage = iDiscountPercentage;

            // Fare info on it's own
            newPriceInfo.iFare = aMessage.Fare;


            // Depending on the type of fare changed, will need to update the price info appropriately
            if (aMessage.FareIsCost)
            {
                newPriceInfo.iCost = aMessage.Fare;
            }

            if (aMessage.FareFixed)
            {
                newPriceInfo.iFareFlags |= KJobFareFixedFlag;
            }
            else
            {
                newPriceInfo.iFareFlags &= ~KJobFareFixedFlag;
            }

            return newPriceInfo;
        }
    }
}
