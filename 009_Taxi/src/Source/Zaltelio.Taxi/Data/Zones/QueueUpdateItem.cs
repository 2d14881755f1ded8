/*
 * Parses one zone's queue from a message: a zone number byte, a count byte and that many UInt16
 * ids, each mapped to its 1-based queue position, so ids 17 then 42 give positions 1 and 2.
 */
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Taxi.Data.Zones
{
    public class QueueUpdateItem
    {
        #region Private Fields

        private byte iZoneNumber;
        private Dictionary<ushort, byte> iQueue;

        #endregion

        #region Constructors

        public QueueUpdateItem(BinaryReader aReader)
        {
            iZoneNumber = aReader.ReadByte();

            byte aBookingCount = aReader.ReadByte();
            iQueue = new Dictionary<ushort, byte>(aBookingCount);
            // A repeated id makes Dictionary.Add throw.
            for (byte i = 0; i < aBookingCount; i++) { iQueue.Add(aReader.ReadUInt16(), (byte)(i + 1)); }
        }


        /// <summary>
        /// Sets aZone to this item's zone even when the id is absent; aBusy is always false.
        /// </summary>
        public bool GetInformation(ushort aMdtId, out byte aZone, out bool aBusy, out byte aPosition)
        {
            aBusy = false;
            aPosition = 0;

            aZone = iZoneNumber;
            byte aIndex = 0;
            if (iQueue.TryGetValue(aMdtId, out aIndex))
            {
                aBusy = false;
                aPosition = aIndex;
                return true;
            }

            return false;
        }

        #endregion
    }
}
