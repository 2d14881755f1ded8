/*
 * Reads the body of a zone update packet into ZoneUpdateItem entries and exposes them for indexing
 * and enumeration. The reader must sit just after the message id. Zone numbers in the first set
 * are used as read, and those in the optional second set have 256 added.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Taxi.Data.Zones
{
  public class ZoneUpdateList : IEnumerable<ZoneUpdateItem>
  {
    List<ZoneUpdateItem> iUpdates;

    public ZoneUpdateItem this[int aPos] { get { return iUpdates[aPos]; } }
    public int Count { get { return iUpdates.Count; } }

    public ZoneUpdateList(BinaryReader aReader, Boolean aLongFormat)
    {
      iUpdates = new List<ZoneUpdateItem>(0x44);

      // Byte 1:
      // bit 7  See below
      // bits 6-0  number of message sets
      byte numberAndType = aReader.ReadByte();
      // For example, 0x83 means three entries follow, and then a count byte for the second set.
      int count = numberAndType & 0x7F;
      for (int loop = 0; loop < count; loop++)
      {
        iUpdates.Add(new ZoneUpdateItem(aReader, aLongFormat, 0));
      }

      // If high bit of number set, then we have 2 lots of messages
      if ((numberAndType & 0x80) != 0)
      {
        // This second count uses all eight bits, unlike the first byte.
        count = aReader.ReadByte();
        for (int loop = 0; loop < count; loop++)
        {
          iUpdates.Add(new ZoneUpdateItem(aReader, aLongFormat, 256));
        }
      }
    }

    #region IEnumerable<ZoneUpdateItem> Members

    public IEnumerator<ZoneUpdateItem> GetEnumerator()
    {
      return iUpdates.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion
  }
}
