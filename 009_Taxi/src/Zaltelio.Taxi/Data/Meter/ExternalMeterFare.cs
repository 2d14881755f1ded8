/*
 * Holds a meter fare as fixed-size byte buffers of decimal digits that end in a zero byte, plus a
 * six-byte docket. The Set methods write zero-padded digits into these buffers, and the Value
 * properties parse them back into integers, giving 0 when parsing fails. DistanceValue converts to
 * miles when the locale uses miles, except on a driver companion device. GetFareValue returns
 * either the whole fare or the fare less extras.
 */
namespace Zaltelio.Taxi.Data.Meter {
  using System;
  using System.Text;
  using Zaltelio.Devices;
  using Zaltelio.Locales;

  public class ExternalMeterFare
  {
    private byte[] iFare; // total the customer will pay
    private byte[] iExtras; // extras the customer will pay (e.g. tolls and charges)
    private byte[] iDistance;
    private byte[] iDocketNo;

    public byte[] Fare {
      get { return iFare; }
      set { iFare = value; }
    }

    public byte[] Extras {
      get { return iExtras; }
      set { iExtras = value; }
    }

    public byte[] Distance {
      get { return iDistance; }
      set { iDistance = value; }
    }

    public byte[] DocketNo {
      get { return iDocketNo; }
      set { iDocketNo = value; }
    }

    public int FareValue {
      get { return ConvertBytesTextToInteger(iFare); }
    }

    public int DistanceValue {
      get {
        int lDistance = ConvertBytesTextToInteger(iDistance);

        if (Locale.Current.UseMiles && !Device.Current.IsDriverCompanion) {
          // Multiplying by 10000 and dividing by 16093.44 is the same as dividing by 1.609344, the
          // number of kilometres in a mile. For example, 100 becomes 62.
          return  (int)((ulong)(lDistance * 10000d) / 16093.44);
        } else {
          return lDistance;
        }
      }
    }


    public int ExtrasValue {
      get { return ConvertBytesTextToInteger(iExtras); }
    }

    public int FareWithoutExtrasValue {
      get {
        int lFare = ConvertBytesTextToInteger(iFare);
        int lExtras = ConvertBytesTextToInteger(iExtras);

        // The result is negative when the extras are larger than the fare.
        return lFare - lExtras;
      }
    }

    /// <summary>
    /// Fare and extras each hold eight digits plus a zero terminator, and distance holds five
    /// digits plus one. The docket starts as five '0' characters and a zero byte.
    /// </summary>
    public ExternalMeterFare() {
      iFare = new byte[9];
      iExtras = new byte[9];
      iDistance = new byte[6];
      iDocketNo = new byte[] { 0x30, 0x30, 0x30, 0x30, 0x30, 0x00 };
    }

    public void CopyFrom(ExternalMeterFare aOther) {
      // Copies as many bytes as this object's buffers hold, so each of aOther's buffers must be at
      // least that long.
      Buffer.BlockCopy(aOther.iFare, 0, iFare, 0, iFare.Length);
      Buffer.BlockCopy(aOther.iExtras, 0, iExtras, 0, iExtras.Length);
      Buffer.BlockCopy(aOther.iDistance, 0, iDistance, 0, iDistance.Length);
      Buffer.BlockCopy(aOther.iDocketNo, 0, iDocketNo, 0, iDocketNo.Length);
    }

    public void SetFare(uint aFare) {
      string lFareString = String.Format("{0:00000000}", aFare);
      byte[] lBytes = Encoding.UTF8.GetBytes(lFareString);

      for (byte i = 0; i < lBytes.Length; i++) {
        iFare[i] = lBytes[i];
      }

      // With eight digits, positions 0 to 7 take the text and position 8 stays the zero
      // terminator.
      iFare[iFare.Length - 1] = 0x00;
    }

    public void SetExtras(uint aExtras) {
      string lExtrasString = String.Format("{0:00000000}", aExtras);
      byte[] lBytes = Encoding.UTF8.GetBytes(lExtrasString);

      for (byte i = 0; i < lBytes.Length; i++) {
        iExtras[i] = lBytes[i];
      }

      iExtras[iExtras.Length - 1] = 0x00;
    }

    public void SetDistance(uint aDistance) {
      string lDistanceString = String.Format("{0:00000}", aDistance);
      byte[] lBytes = Encoding.UTF8.GetBytes(lDistanceString);

      for (byte i = 0; i < lBytes.Length; i++) {
        iDistance[i] = lBytes[i];
      }

      iDistance[iDistance.Length - 1] = 0x00;
    }

    public void SetDocket(string aDocket) {
      byte[] lTemp = Encoding.UTF8.GetBytes(aDocket);
      byte lPrefix = 0xFE;

      // The characters at positions 4 and 5 of the docket are copied into bytes 1 and 2 as raw
      // bytes.
      for (byte i = 0; i < 2; i++) {
        iDocketNo[i + 1] = lTemp[i + 4];
      }

      // convert to binary rep.
      uint n = uint.Parse(aDocket.Substring(0, 4));
      // The first four characters, read as a number, are stored low byte first. For example,
      // "123456" gives FE 35 36 D2 04 00, since 1234 is 0x04D2.
      iDocketNo[3] = (byte)(n % 0x100);
      iDocketNo[4] = (byte)(n / 0x100);
      iDocketNo[0] = lPrefix;
      iDocketNo[5] = 0x00;
    }

    public int GetFareValue(bool aRemoveExtras) {
      if (aRemoveExtras) {
        return FareWithoutExtrasValue;
      } else {
        return FareValue;
      }
    }

    private int ConvertBytesTextToInteger(byte[] aBytes) {
      string lString = Encoding.UTF8.GetString(aBytes, 0, aBytes.Length);

      // A parse failure returns 0 instead of throwing, and a newly zeroed buffer also reads as 0.
      if (lString.Length > 0) {
        try {
          int lResult = int.Parse(lString);
          return lResult;
        } catch {
        }
      }

      return 0;
    }
  }
}
