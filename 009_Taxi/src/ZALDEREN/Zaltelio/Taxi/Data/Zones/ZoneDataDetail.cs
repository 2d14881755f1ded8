/*
 * Decodes a zone data reply. Bytes 1 and 2 give the zone number through BitConverter, and each
 * whole group of four bytes from offset 3 becomes a page. Replies of two bytes or fewer leave zone
 * 0 and no pages.
 */
using System;
using System.Collections.Generic;


namespace Zaltelio.Taxi.Data.Zones
{
    /// <summary>Zone data detail received as a response to a GetZoneData request</summary>
    public class ZoneDataDetail
    {
        public ZoneDataDetail(byte[] aData)
        {
            if (aData.Length > 2)
            {
                iZoneNumber = BitConverter.ToInt16(aData, 1);
                int pos = 3;
                // Only whole four-byte groups are read: an 11-byte reply gives two pages, while a
                // 10-byte one gives one page and ignores three bytes.
                while (pos + 3 < aData.Length)
                {
                    iPages.Add(new ZoneDataDetailPage()
                    {
                        Active = aData[pos++], Advanced1 = aData[pos++], Advanced2 = aData[pos++], Vehicles = aData[pos++]
                    });
                }
            }
        }

        public short ZoneNumber
        {
            get { return iZoneNumber; }
        }

        public List<ZoneDataDetailPage> Pages
        {
            get { return iPages; }
        }

        private short iZoneNumber = 0;
        private List<ZoneDataDetailPage> iPages = new List<ZoneDataDetailPage>();
    }
}
