/*
 * Builds byte messages for an external meter from an ExternalMeterFare. ToFareMessage reads fare,
 * distance, extras and docket from the held fare and passes them to BuildFareMessage.
 * BuildFareMessage writes fixed-width fields in this order: fare, distance, waiting time, docket,
 * extras, then an optional tariff block. Numbers are written as decimal text when they fit their
 * field and in a binary form when they do not.
 */
namespace Zaltelio.Taxi.Data.Meter {
  using System.IO;
  using Zaltelio.Locales;

  public class ExternalMeterCommand
  {
    private const int FareLength = 5;
    private const int DistanceLength = 4;
    private const int WaitingTimeLength = 4;
    private const int DocketLength = 5;
    private const int ExtrasLength = 5;

    private ExternalMeterCommands iId;
    private ExternalMeterFare iFare;
    private bool iIncludesTariff;
    private bool iRemoveExtrasFromFare;

    public ExternalMeterCommands Id {
      get { return iId; }
      set { iId = value; }
    }

    public ExternalMeterFare Fare {
      get { return iFare; }
      set { iFare = value; }
    }

    public bool IncludesTariff {
      get { return iIncludesTariff; }
      set { iIncludesTariff = value; }
    }

    public ExternalMeterCommand(bool aRemoveExtrasFromFare) {
      iId = ExternalMeterCommands.None;
      iFare = new ExternalMeterFare();
      iRemoveExtrasFromFare = aRemoveExtrasFromFare;
      iIncludesTariff = false;
    }

    public byte[] Tariff() {
      using (MemoryStream lStream = new MemoryStream())
      {
        using (BinaryWriter lWriter = new BinaryWriter(lStream))
        {
          // Only the first five docket bytes are written, so the trailing zero byte of the
          // six-byte docket is dropped.
          lWriter.Write(iFare.DocketNo, 0, DocketLength);
          return lStream.ToArray();
        }
      }
    }

    public byte[] ToFareMessage() {
      int lFare = iFare.GetFareValue(iRemoveExtrasFromFare);
      int lDistance = iFare.DistanceValue;
      int lExtras = iFare.ExtrasValue;
      byte[] lDocketNo = iFare.DocketNo;

      // Waiting time is always sent as 0, and no tariff block is appended.
      return BuildFareMessage(lFare, lDistance, 0, lExtras, lDocketNo, null);
    }

    /// <summary>
    /// Without a tariff the message is 5+4+4+5+5 = 23 bytes, and aDocket must hold at least five
    /// bytes.
    /// </summary>
    public static byte[] BuildFareMessage(int aFare, int aDistance, int aWaitingTime, int aExtras, byte[] aDocket, byte[] aTariff) {
      using (MemoryStream lStream = new MemoryStream())
      {
        using (BinaryWriter lWriter = new BinaryWriter(lStream))
        {
          WriteValueAsBytes(lWriter, FareLength, aFare);
          WriteValueAsBytes(lWriter, DistanceLength, aDistance);
          WriteValueAsBytes(lWriter, WaitingTimeLength, aWaitingTime);
          lWriter.Write(aDocket, 0, DocketLength);
          WriteValueAsBytes(lWriter, ExtrasLength, aExtras);

          if (aTariff != null)
            lWriter.Write(aTariff);

          return lStream.ToArray();
        }
      }
    }

    private static void WriteValueAsBytes(BinaryWriter aWriter, int aFieldLength, int aValue) {
      byte[] lBytes = Locale.Current.Encoding.GetBytes(aValue.ToString());

      // Text that fits is padded on the right with zero bytes. For example, 123 in the five-byte
      // fare field gives the three digit bytes and then two zeros, if the encoding uses one byte
      // per digit.
      if (lBytes.Length <= aFieldLength) {
        aWriter.Write(lBytes);

        for (int k = lBytes.Length; k < aFieldLength; k++) {
          aWriter.Write((byte)0);
        }
      } else {
        // When the text is too long, the field holds a 0xFF marker and then the value's low bytes
        // first. For example, 123456 (0x1E240) in the fare field gives FF 40 E2 01 00.
        aWriter.Write((byte)0xFF);

        for (int i = 1; i < aFieldLength; i++) {
          aWriter.Write((byte)aValue);
          aValue >>= 8;
        }
      }

    }
  }
}
