/*
 * Decodes one zone entry of an update packet. The entry is a zone-number byte plus an offset, then
 * a byte whose high nibble is the car count and low nibble the job count. The long form adds a
 * byte holding jobs in the next 15 minutes (high nibble) and 30 minutes (low nibble); the short
 * form sets both to 0.
 */
using System;
using System.IO;

namespace Zaltelio.Taxi.Data.Zones
{
  public class ZoneUpdateItem
  {
    private short iNumber;
    private byte iCarCount;
    private byte iJobCount;
    private byte iJobsInNext15Mins;
    private byte iJobsInNext30Mins;
    private Boolean iLongFormat;

    public short Number { get { return iNumber; } set { iNumber = value; } }
    public byte CarCount { get { return iCarCount; } set { iCarCount = value; } }
    public byte JobCount { get { return iJobCount; } set { iJobCount = value; } }
    public byte JobsInNext15Mins { get { return iJobsInNext15Mins; } set { iJobsInNext15Mins = value; } }
    public byte JobsInNext30Mins { get { return iJobsInNext30Mins; } set { iJobsInNext30Mins = value; } }
    public Boolean LongFormat { get { return iLongFormat; } }

    public ZoneUpdateItem(BinaryReader aReader, Boolean aLongFormat, short aOffset)
    {
      iLongFormat = aLongFormat;

      iNumber = aReader.ReadByte();
      // An offset of 256 lets a single byte name zones 256 to 511.
      iNumber += aOffset;

      byte carsAndJobs = aReader.ReadByte();
      // For example, 0x52 gives 5 cars and 2 jobs; each count ranges from 0 to 15.
      iCarCount = (byte)(carsAndJobs >> 4);
      iJobCount = (byte)(carsAndJobs & 0x0F);

      if (iLongFormat)
      {
        byte advBooking = aReader.ReadByte();
        iJobsInNext15Mins = (byte)(advBooking >> 4);
        iJobsInNext30Mins = (byte)(advBooking & 0x0F);
      }
      else
      {
        iJobsInNext15Mins = 0;
        iJobsInNext30Mins = 0;
      }
    }
  }
}
