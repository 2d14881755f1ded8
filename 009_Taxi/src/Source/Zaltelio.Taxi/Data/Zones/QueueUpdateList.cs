/*
 * Parses a queue update message, a message id byte then a zone count byte followed by that many
 * QueueUpdateItem records, and finds which zone queue holds a given id.
 */
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Taxi.Data.Zones
{
    public class QueueUpdateList
    {
        private List<QueueUpdateItem> iUpdates;
        
        public QueueUpdateList(byte[] aMessage)
        {
            using (MemoryStream aMemStream = new MemoryStream(aMessage))
            {
                using (BinaryReader aReader = new BinaryReader(aMemStream))
                {
                    byte aMessageId = aReader.ReadByte();
                    byte aZoneCount = aReader.ReadByte();
                    iUpdates = new List<QueueUpdateItem>(aZoneCount);
                    for (int aZoneNumber = 0; aZoneNumber < aZoneCount; aZoneNumber++)
                    {
                        iUpdates.Add(new QueueUpdateItem(aReader));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first zone whose queue holds the id. When none does, the out values are
        /// those left by the last item checked, so aZone is that item's zone, or 0 if the message
        /// had no zones.
        /// </summary>
        public bool GetInformation(ushort aMdtId, out byte aZone, out bool aBusy, out byte aPosition)
        {
            aBusy = false;
            aPosition = 0;
            aZone = 0;

            foreach(QueueUpdateItem aQueueItem in iUpdates)
            {
                if (aQueueItem.GetInformation(aMdtId, out aZone, out aBusy, out aPosition))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
