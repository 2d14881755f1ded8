/*
 * Keeps the master list of taxi zones and a filtered, sorted view of it for display, and applies
 * live car and job counts from three binary packet formats. Read, Write, ResetZones and UpdateZone
 * change the master list. FilterZones copies the zones within the configured limit into the
 * inherited display list, and Sort and the packet handlers then reorder that view. Each packet
 * handler updates matching zones in place, re-sorts through PerformSort and refreshes the bids
 * preview from this source. ZonePageValues holds one byte count per page, and negative page
 * numbers stand for totals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zaltelio.Core.Data;
using Zaltelio.Data;
using Zaltelio.Debug;
using Zaltelio.Parameters;
using static Zaltelio.UI.Controls.Window;

using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Taxi.Data.Bids;

namespace Zaltelio.Taxi.Data.Zones
{
  public class ZoneDataSource : TableDataSource
  {
    /// <summary>
    /// Master list of every known zone. The inherited list holds only the filtered, sorted rows
    /// that are shown, so additions here appear only after FilterZones.
    /// </summary>
    private List<ZoneDataRow> iZones = new List<ZoneDataRow>();
    private BidDataSource iBidsData;
    private ZoneSortMethod iSortMethod;
    /// <summary>
    /// Holds zone polygon vertices so that Proximity sorting can order zones by distance. It is
    /// loaded through UpdateZonePolygons.
    /// </summary>
    private ZoneProximityComparer iProximityComparer = new ZoneProximityComparer();
    /// <summary>
    /// Selected page for the count columns: 0 to 7 picks one page, PageAll sums all pages, and
    /// PageStationTaxis is chosen at construction when ZoneDisplayFormat is 1.
    /// </summary>
    private int iCurrentPage;
    private DebugLogger iLogger = new DebugLogger();

    public BidDataSource Bids { get { return iBidsData; } }

    public ZoneDataSource()
    {
      iBidsData = new BidDataSource();
      if (Configuration.Current.Misc.ZoneDisplayFormat == 1) iCurrentPage = ZonePageValues.PageStationTaxis;
    }

    /// <summary>
    /// Replaces the master list from the format Write produces: an Int16 count followed by that
    /// many rows. The display list is not refilled here.
    /// </summary>
    public void Read(BinaryReader aReader)
    {
      short count = aReader.ReadInt16();
      iZones.Clear();
      for (int loop = 0; loop < count; loop++)
      {
        ZoneDataRow dataItem = new ZoneDataRow(aReader);
        iZones.Add(dataItem);
      }
    }

    /// <summary>
    /// Writes an Int16 count and then each row in list order, which is the layout Read expects.
    /// </summary>
    public void Write(BinaryWriter aWriter)
    {
      short count = (short)iZones.Count;
      aWriter.Write(count);
      for (int loop = 0; loop < count; loop++)
      {
        ZoneDataRow zone = iZones[loop];
        zone.Write(aWriter);
      }
    }

    /// <summary>
    /// Searches the displayed list, not the master list, so a zone hidden by FilterZones leaves the
    /// selection unchanged.
    /// </summary>
    public void SetSelectedZone(short aZone)
    {
      int zonePos = GetZoneListPosition(aZone);
      if (zonePos >= 0)
      {
        SetSelectedItemPos(zonePos);
      }
    }

    public void ClearZones()
    {
      iZones.Clear();
    }

    public void ResetZones(IEnumerable<ZoneDataRow> aZones)
    {
      iZones.Clear();
      iZones.AddRange(aZones);
    }

    /// <summary>
    /// Rebuilds the display list without sorting it. A ZonesDisplayed of 0 shows every zone;
    /// otherwise only zone numbers up to the limit are shown, so a limit of 20 keeps zones 1 to 20.
    /// </summary>
    public void FilterZones()
    {
      short zonesToDisplay = Configuration.Current.Misc.ZonesDisplayed;
      Clear();

      foreach (ZoneDataRow zone in iZones)
      {
        if (zonesToDisplay == 0 || zone.Number <= zonesToDisplay)
        {
          Add(zone);
        }
      }
    }

    /// <summary>
    /// Stores the direction in the inherited ascending flag and keeps the method for later
    /// PerformSort and BackgroundSort calls, then sorts immediately.
    /// </summary>
    public void Sort(ZoneSortMethod aMethod, Boolean aAscending)
    {
      iSortAscending = aAscending;
      iSortMethod = aMethod;

      SortDataSource();
    }

    /// <summary>
    /// Each 35-byte block holds one column-type byte and then 34 bytes, each carrying two 4-bit
    /// values for zones 1 to 68. Integer division drops a trailing block shorter than 35 bytes.
    /// Returns true only when a job count column changed some zone's value.
    /// </summary>
    public Boolean ColumnUpdate(byte[] aData)
    {
      Boolean jobCountUpdated = false;

      Int32 packetCount = aData.Length/35;

      int offset = 0;
      for (int zoneCount = 0; zoneCount < packetCount; zoneCount++)
      {
        // First byte:
        byte zoneType = aData[offset++];

        // Each of these next 34 bytes have two zone numbers in them
        for(int loop=0; loop < 34; loop++)
        {
          byte byteToSplitIntoTwoZones = aData[offset++];

          // Loop 0 covers zones 1 and 2: a byte of 0x3A gives zone 1 the value 3 from its high
          // nibble and zone 2 the value 10 from its low nibble.
          UpdateZoneFromColumn(1 + (loop*2), zoneType, (byte)(byteToSplitIntoTwoZones >> 4), ref jobCountUpdated);
          UpdateZoneFromColumn(2 + (loop*2), zoneType, (byte)(byteToSplitIntoTwoZones & 0xf), ref jobCountUpdated);
        }
      }

      // Sorts once after every block is applied, rather than once per zone.
      PerformSort();

      // We must always update the bids preview list.
      iBidsData.UpdateBids(this);

      return jobCountUpdated;
    }

    /// <remarks>
    /// The data can come in either a short or tall form.  The form is indicated by the first
    /// byte of the data packet, and this byte is checked first.
    /// 
    /// The second byte indicates how many zone number sets there are within the packet.
    /// Data is packaged as a zone number followed by counts for cars, jobs, and with tall
    /// packets jobs within 15 and 30 minutes.
    /// </remarks>
    public Boolean Update(byte[] aData)
    {
      Boolean jobCountUpdated = false;
      // If the packet is too short, ZoneUpdateList throws EndOfStreamException before any zone
      // changes. The catch then returns false, and the bids preview is not refreshed.
      try
      {
        using (MemoryStream memStream = new MemoryStream(aData))
        {
          using (BinaryReader binReader = new BinaryReader(memStream))
          {
            // This is an extended zone update message
            byte messageId = binReader.ReadByte();
            // Message id 184 selects the long form, which carries an extra advance-booking byte
            // per zone.
            Boolean longFormat = IsLongFormatUpdate(messageId);

            ZoneUpdateList updates = new ZoneUpdateList(binReader, longFormat);

            // UpdateZones calls PerformSort itself, so no separate sort follows here.
            jobCountUpdated = UpdateZones(updates);

            // We must always update the bids preview list.
            iBidsData.UpdateBids(this);
          }
        }
      }
      catch (EndOfStreamException e)
      {
        String str = e.Message;
      }
      return jobCountUpdated;
    }

    /// <summary>
    /// After the message id, each group is a page-mask byte, a count byte and three-byte entries:
    /// zone number, cars-and-jobs byte, advance-booking byte. Bit 7 of the count byte means a
    /// second count byte follows, and its entries refer to zones from 256 up.
    /// </summary>
    public Boolean PageUpdate(byte[] aData)
    {
      Boolean jobCountUpdated = false;

      using (MemoryStream memStream = new MemoryStream(aData))
      {
        using (BinaryReader binReader = new BinaryReader(memStream))
        {
          byte messageId = binReader.ReadByte();
          // Continues only while more than two bytes remain. A group whose entries run past the
          // end makes ReadByte throw EndOfStreamException, which this method does not catch.
          while (memStream.Position + 2 < memStream.Length)
          {
            byte pageMask = binReader.ReadByte();
            byte bothRanges = binReader.ReadByte();

            // Bits 0-6 give the number of entries below zone 256. For example, 0x85 means 5
            // entries and then a second count byte.
            int countLow = bothRanges &(int) 0x7F;  // counts up to 128
            string line = String.Format("Page {0}:", pageMask);

            DoPageUpdate(binReader, pageMask, countLow, 0, ref jobCountUpdated, ref line);

            if ((bothRanges & 0x80) != 0)
            {
              int countHigh = binReader.ReadByte(); // counts up to 128
              // Zone bytes in this second set get 256 added, so a zone byte of 4 means zone 260.
              DoPageUpdate(binReader, pageMask, countHigh, 256, ref jobCountUpdated, ref line);
            }

            iLogger.Log(line);
          }
        }
      }

      PerformSort();

      iBidsData.UpdateBids(this);

      return jobCountUpdated;
    }

    /// <summary>
    /// Renames an existing zone or appends a new one to the master list. A new zone is shown only
    /// after the next FilterZones.
    /// </summary>
    public void UpdateZone(short aZoneNumber, String aName, byte aNumberOfPoints)
    {
      ZoneDataRow zone = GetZone(aZoneNumber);
      if(zone != null)
      {
        zone.Name = aName;
        zone.NumberOfPoints = aNumberOfPoints;
      }
      else
      {
        iZones.Add(new ZoneDataRow(aZoneNumber, aName, aNumberOfPoints));
      }
    }

    /// <summary>
    /// Linear search of the master list that returns the first zone with the number, or null when
    /// none matches.
    /// </summary>
    public ZoneDataRow GetZone(short aZoneNumber)
    {
      foreach(ZoneDataRow zone in iZones)
      {
        if(zone.Number == aZoneNumber)
          return zone;
      }

      return null;
    }

    public String GetZoneName(short aZoneNumber)
    {
      ZoneDataRow zone = GetZone(aZoneNumber);
      if(zone != null)
        return zone.Name;
      else
        return String.Empty;
    }

    public void UpdateZonePolygons(ZonePolygons aZonePolygons)
    {
      iProximityComparer.InitPoints(aZonePolygons);
    }

    private delegate void OnSortDelegate();

    /// <summary>
    /// Only the Proximity order depends on position, so only that method is re-sorted here; the
    /// other methods re-sort when counts arrive.
    /// </summary>
    public void BackgroundSort()
    {
      if(iSortMethod == ZoneSortMethod.Proximity)
      {
        SortDataSource();
      }
    }

    /// <summary>
    /// ZonePageValues.Format hides counts while busy when this setting is on, so the view and the
    /// bids preview are refreshed to show or hide them.
    /// </summary>
    public void OnMdtStatusChanged()
    {
      if (Configuration.Current.Misc.HideZoneInfoWhenBusy)
      {
        Update();
        iBidsData.UpdateBids(this);
      }
    }

    /// <summary>
    /// Moves onto the synchroniser's thread before touching the list. For Proximity it only
    /// refreshes the view, because that order depends on position rather than counts.
    /// </summary>
    private void PerformSort()
    {
      if (Synchroniser.InvokeRequired)
      {
        Synchroniser.Invoke(new OnSortDelegate(PerformSort));
        return;
      }

      if (iSortMethod != ZoneSortMethod.Proximity)
        SortDataSource();
      else
        Update();
    }

    private Boolean IsLongFormatUpdate(byte aMessageId)
    {
      if (aMessageId == 184)
        return true;
      else
        return false;
    }

    /// <summary>
    /// Writes one 4-bit value into page 0 of the zone, chosen by column type. A zone number with no
    /// row is skipped, and an unmatched type still marks an existing zone as modified.
    /// </summary>
    private void UpdateZoneFromColumn(int aZoneNumber, byte aColumnType, byte aValue, ref Boolean aJobCountUpdated)
    {
      ZoneDataRow zone = GetZone((short)aZoneNumber);
      if(zone != null)
      {
        switch((Zaltelio.Parameters.Globals.BaseToMobileMessage)aColumnType)
        {
          case Zaltelio.Parameters.Globals.BaseToMobileMessage.DriverZonesShortCarCount:
            zone.CarCount.Set(0, aValue);
            break;
          case Zaltelio.Parameters.Globals.BaseToMobileMessage.DriverZonesShortJobCount:
            // Only a changed job count sets the flag, so repeated equal values do not report a
            // redraw.
            if(zone.JobCount.Get(0) != aValue)
            {
              zone.JobCount.Set(0, aValue);
              aJobCountUpdated = true;
            }
            break;
          case Zaltelio.Parameters.Globals.BaseToMobileMessage.DriverZonesShortJobsIn15Mins:
            zone.JobsInNext15Mins.Set(0, aValue);
            break;
          case Zaltelio.Parameters.Globals.BaseToMobileMessage.DriverZonesShortJobsIn30Mins:
            zone.JobsInNext30Mins.Set(0, aValue);
            break;
        }
        zone.Modified = true;
      }
    }


    /// <returns>True if job counts were updated and the screen needs re-drawing</returns>
    private Boolean UpdateZones(ZoneUpdateList aUpdates)
    {
      // Writes each item's counts into page 0 of its zone and skips unknown zone numbers.
      // Advance-booking values are written only for long-form items, so short packets keep the
      // earlier values.
      Boolean anyJobCountsChanged=false;

      foreach(ZoneUpdateItem item in aUpdates)
      {
        ZoneDataRow zone = GetZone(item.Number);
        if(zone != null)
        {
          zone.CarCount.Set(0, item.CarCount);
          if(zone.JobCount.Get(0) != item.JobCount)
          {
            zone.JobCount.Set(0, item.JobCount);
            anyJobCountsChanged = true;
          }
          if(item.LongFormat)
          {
            zone.JobsInNext15Mins.Set(0, item.JobsInNext15Mins);
            zone.JobsInNext30Mins.Set(0, item.JobsInNext30Mins);
          }
          zone.Modified = true;
        }
      }
      PerformSort();
      return anyJobCountsChanged;
    }

    /// <param name="aLine">contains a string to build in, used for logging</param>
    private void DoPageUpdate(BinaryReader aBinReader, byte aPageMask, int aCount, short aOffset, ref Boolean aJobCountUpdated, ref String aLine)
    {
      // Each three-byte entry is read in full even when the zone is unknown, which keeps the
      // stream aligned for the next entry.
      for (int loop = 0; loop < aCount; loop++)
      {
        short zoneNumber = aBinReader.ReadByte();
        zoneNumber += aOffset;

        byte carsAndJobs = aBinReader.ReadByte();
        byte advBooking = aBinReader.ReadByte();

        aLine += String.Format(" {0}", zoneNumber);

        ZoneDataRow zone = GetZone(zoneNumber);
        if(zone != null)
        {
          // Splits each byte into its low and high nibble and passes them with the page mask to
          // the row, which decides which pages change and whether a job count changed.
          zone.UpdatePages(aPageMask, (byte)(carsAndJobs & 0x0F), (byte)(carsAndJobs >> 4), (byte)(advBooking & 0x0F), (byte)(advBooking >> 4), ref aJobCountUpdated);

          zone.Modified = true;
        }
      }
    }

    /// <summary>
    /// Returns the index in the displayed list, or -1 when the zone is not shown.
    /// </summary>
    private int GetZoneListPosition(short aZoneNumber)
    {
      int count = Count;
      for (int loop = 0; loop < count; loop++)
      {
        ZoneDataRow tempZone = base[loop] as ZoneDataRow;
        if (tempZone != null && tempZone.Number == aZoneNumber)
        {
          return loop;
        }
      }

      return -1;
    }

    /// <summary>
    /// Comparers compare row 2 against row 1, which puts high values first, and ascending negates
    /// that. Example for a Cars sort, descending, with zone A at 5 cars and B at 2: compare(A,B) is
    /// 2.CompareTo(5) = -1, so A comes first; ascending flips it to 1.
    /// </summary>
    private int DefaultSort(ZoneDataRow aZone1, ZoneDataRow aZone2, int aResult)
    {
      if (aResult == 0)
      {
        // If the result is the same then sort out by zone number.
        aResult = aZone2.Number.CompareTo(aZone1.Number);
      }

      if (iSortAscending)
        aResult *= -1;

      return aResult;
    }

    private int SortZoneDataSource_ZoneNumber(TableDataRow aRow1, TableDataRow aRow2)
    {
      ZoneDataRow rowData1 = aRow1 as ZoneDataRow;
      ZoneDataRow rowData2 = aRow2 as ZoneDataRow;

      // Zone-number order comes entirely from the tie-break in DefaultSort.
      int result = 0;

      return DefaultSort(rowData1, rowData2, result);
    }

    private int SortZoneDataSource_ZoneName(TableDataRow aRow1, TableDataRow aRow2)
    {
      ZoneDataRow rowData1 = aRow1 as ZoneDataRow;
      ZoneDataRow rowData2 = aRow2 as ZoneDataRow;

      int result = Zaltelio.Core.Text.Utility.CompareAlphaNumeric(rowData2.Name, rowData1.Name);

      return DefaultSort(rowData1, rowData2, result);
    }

    private int SortZoneDataSource_CarCount(TableDataRow aRow1, TableDataRow aRow2)
    {
      ZoneDataRow rowData1 = aRow1 as ZoneDataRow;
      ZoneDataRow rowData2 = aRow2 as ZoneDataRow;

      // Car counts use CurrentCarsPage, which totals all pages unless the station taxis page is
      // selected, while job counts use the selected page itself.
      int result = rowData2.CarCount.Get(CurrentCarsPage).CompareTo(rowData1.CarCount.Get(CurrentCarsPage));

      return DefaultSort(rowData1, rowData2, result);
    }

    private int SortZoneDataSource_JobCount(TableDataRow aRow1, TableDataRow aRow2)
    {
      ZoneDataRow rowData1 = aRow1 as ZoneDataRow;
      ZoneDataRow rowData2 = aRow2 as ZoneDataRow;

      int result = rowData2.JobCount.Get(iCurrentPage).CompareTo(rowData1.JobCount.Get(iCurrentPage));

      return DefaultSort(rowData1, rowData2, result);
    }

    private int SortZoneDataSource_Activity(TableDataRow aRow1, TableDataRow aRow2)
    {
      ZoneDataRow rowData1 = aRow1 as ZoneDataRow;
      ZoneDataRow rowData2 = aRow2 as ZoneDataRow;

      int result = rowData2.CompareActivity(rowData1, CurrentCarsPage, iCurrentPage);

      return DefaultSort(rowData1, rowData2, result);
    }

    private int SortZoneDataSource_AdvancedBookings(TableDataRow aRow1, TableDataRow aRow2)
    {
      ZoneDataRow rowData1 = aRow1 as ZoneDataRow;
      ZoneDataRow rowData2 = aRow2 as ZoneDataRow;

      int result;

      // Jobs in the next 15 minutes decide first, then jobs in the next 30 minutes, then zone
      // number.
      Byte jobsInNext15Mins2 = rowData2.JobsInNext15Mins.Get(iCurrentPage);

      result = jobsInNext15Mins2.CompareTo(rowData1.JobsInNext15Mins.Get(iCurrentPage));
      if (result == 0)
      {
        result = rowData2.JobsInNext30Mins.Get(iCurrentPage).CompareTo(rowData1.JobsInNext30Mins.Get(iCurrentPage));
      }

      return DefaultSort(rowData1, rowData2, result);
    }

    #region Override parent access methods so that they return the proper type

    /// <summary>
    /// Typed versions of the base accessors; each returns null for a row that is not a ZoneDataRow.
    /// </summary>
    public new ZoneDataRow this[int pos] { get { return base[pos] as ZoneDataRow; } }
    public new ZoneDataRow SelectedItem { get { return base.SelectedItem as ZoneDataRow; } }
    public new ZoneDataRow MoveSelectedTop() { return base.MoveSelectedTop() as ZoneDataRow; }
    public new ZoneDataRow MoveSelectedUp() { return base.MoveSelectedUp() as ZoneDataRow; }
    public new ZoneDataRow MoveSelectedDown() { return base.MoveSelectedDown() as ZoneDataRow; }
    public new ZoneDataRow MoveSelectedBottom() { return base.MoveSelectedBottom() as ZoneDataRow; }

    #endregion

    /// <summary>
    /// PageAll (-1), or -2 for both cars in station
    /// </summary>
    public int CurrentCarsPage
    {
      // Cars are summed over all pages except on the station taxis page, where Format shows pages
      // 0 and 1 separately.
      get
      {
        if (iCurrentPage != ZonePageValues.PageStationTaxis)
          return ZonePageValues.PageAll;
        else
          return iCurrentPage;
      }
    }

    public int CurrentJobsPage
    {
      get
      {
        return iCurrentPage;
      }
    }

    /// <summary>
    /// Sorts Zone List using the method set
    /// </summary>
    public override void SortDataSource()
    {
      // Sorts the inherited display list in place by the stored method and then calls Update. An
      // unmatched method leaves the order as it is but still refreshes.
      switch (iSortMethod)
      {
        case ZoneSortMethod.Number:
          iData.Sort(SortZoneDataSource_ZoneNumber);
          break;

        case ZoneSortMethod.Name:
          iData.Sort(SortZoneDataSource_ZoneName);
          break;

        case ZoneSortMethod.Cars:
          iData.Sort(SortZoneDataSource_CarCount);
          break;

        case ZoneSortMethod.Jobs:
          iData.Sort(SortZoneDataSource_JobCount);
          break;

        case ZoneSortMethod.Activity:
          iData.Sort(SortZoneDataSource_Activity);
          break;

        case ZoneSortMethod.Proximity:
          // Primes the comparer with the direction and the current GPS position before sorting,
          // because it ranks zones from that position.
          iProximityComparer.InitCompare(iSortAscending, TaxiDataSource.Current.CurrentGpsPosition);
          iData.Sort(iProximityComparer);
          break;

        case ZoneSortMethod.AdvancedBookings:
          iData.Sort(SortZoneDataSource_AdvancedBookings);
          break;
      }
      Update();
    }
  }

  public class ZonePageValues
  {
    /// <summary>
    /// One count per page; pages are indexed 0 to 7.
    /// </summary>
    private byte[] iValues = new byte[8];

    public const int PageCount = 8;

    public const int PageAll = -1;
    public const int PageStationTaxis = -2;

    /// <summary>
    /// Page numbers 0 to 7 read one slot, and any other number, including PageAll and
    /// PageStationTaxis, returns the sum of all eight. For example, with page 1 at 2, page 3 at 1
    /// and the rest 0, Get(1) is 2 and Get(-1) is 3.
    /// </summary>
    public byte Get(int aPage)
    {
      if (0 <= aPage && aPage < PageCount)
      {
        return iValues[aPage];
      }

      byte total = 0;
      for(int loop=0; loop < PageCount; loop++)
        total += iValues[loop];
      return total;
    }


    /// <summary>
    /// Only pages 0 to 7 are valid here; any other index is outside the array and throws.
    /// </summary>
    public void Set(int aPage, byte aValue)
    {
      iValues[aPage] = aValue;
    }

    /// <summary>
    /// Returns XX when zone info is hidden and the vehicle is busy. The station taxis page shows
    /// pages 0 and 1 as one character each, so 3 and 12 give 3*. Other pages show the value or the
    /// total plainly, or as two digits, so 5 becomes 05.
    /// </summary>
    public string Format(int aPage, bool aFixedWidth)
    {
      if (Configuration.Current.Misc.HideZoneInfoWhenBusy && MdtStatus.Instance.Busy)
        return "XX";

      if (aPage == PageStationTaxis)
        return FormatDigit(this.Get(0)) + FormatDigit(this.Get(1));

      byte v = Get(aPage);
      if (!aFixedWidth)
      {
        return v.ToString();
      }
      else
      {
        return v.ToString("00");
      }
    }

    public byte[] GetValues()
    {
      return GpcBuffer.Copy(iValues, 0, PageCount);
    }

    /// <summary>
    /// Values of 10 or more do not fit in one character and show as *.
    /// </summary>
    private string FormatDigit(byte aValue)
    {
      if (aValue >= 10) return "*";
      return aValue.ToString();
    }
  }
}
