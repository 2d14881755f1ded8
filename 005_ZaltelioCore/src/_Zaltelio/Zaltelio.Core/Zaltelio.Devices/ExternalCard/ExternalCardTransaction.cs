/*
 * Holds one card payment's amounts, card details, references and progress flags, and turns them
 * into a compact binary record and back. Every record starts with a subtype byte, which ToBytes
 * and the byte-array constructor both use to decide which optional fields follow: an IIN, a
 * booking ID, a card-issuer byte, and whether the reference is an auth code. ToBytes picks the
 * subtype from the current state and trims the three strings to fit a fixed size budget. The
 * byte-array constructor reads the same layout back. The other members build display text, and
 * compare two transactions to decide whether one updates another or can be dropped.
 */
using System;
using System.IO;
using Zaltelio.Core.Data;
using Zaltelio.Data;

#nullable enable

namespace Zaltelio.Devices
{
   /// <summary>
   /// Data collected for each credit card transaction.
   /// <para />Amounts are stored in pennies (or base unit for currency equivalents)
   /// </summary>
   public class ExternalCardTransaction : TableDataRow
   {
      /// <summary>
      /// Chosen by the caller of the new-transaction constructor. Test fixes the surcharge at 1 and
      /// skips the amount checks. Training only sets the Training flag. DriverPayment is passed to
      /// the surcharge calculation and marks the record as a driver payment.
      /// </summary>
      public enum Mode : byte
      {
         Normal,
         Test,
         Training,
         DriverPayment
      }

      /// <summary>
      /// Starts as Incomplete, so Completed is false and ShouldSend is true until a handler or the
      /// passive copy constructor sets another status.
      /// </summary>
      private ExternalCardHandler.CardStatus iStatus = ExternalCardHandler.CardStatus.Incomplete;

      private DateTime iTime;
      private string iReceiptNumber = string.Empty;
      private UInt32 iFare;
      private UInt32 iSurcharge;
      private UInt32 iGratuity;
      private string iDriverCallsign = string.Empty;
      private string iPartialPan = string.Empty;
      private Int64 iBookingID;
      private byte iCardIssuer;
      private string iIin = string.Empty;
      private string iGatewayRef = string.Empty;
      private bool iDriverPayment;
      /// <summary>
      /// Decides whether iGatewayRef is labelled and encoded as an auth code or as a gateway
      /// reference. The AuthCode and GatewayReference setters both write iGatewayRef and set this
      /// flag to match.
      /// </summary>
      private bool iGatewayRefIsAuthCode = true;
      private bool iPrivateCard;
      private bool iIsValid;
      private bool iTraining;
      /// <summary>
      /// ToBytes writes this flag only into a full record. Together with ShouldSend it decides
      /// IsNotRelevant.
      /// </summary>
      private bool iSentToBase;
      private bool iInProgress;

      public DateTime Time
      {
         get { return iTime; }
      }

      public ExternalCardHandler.CardStatus Status
      {
         get { return iStatus; }
         set { iStatus = value; }
      }

      public bool Completed
      {
         get { return ExternalCardHandler.CardStatus.Incomplete != iStatus; }
      }

      /// <summary>
      /// Three-way status that a short record from ToBytes carries in place of the full status and
      /// the sent flag. It is 0 for incomplete, 2 for authorised and 1 for any other status, such
      /// as declined or error.
      /// </summary>
      public byte SimpleStatus
      {
         get
         {
            switch (iStatus)
            {
               case ExternalCardHandler.CardStatus.Authorised: return 2;
               case ExternalCardHandler.CardStatus.Incomplete: return 0;
               default: return 1;
            }
         }
      }

      public UInt32 Fare
      {
         get { return iFare; }
      }

      public UInt32 Surcharge
      {
         get { return iSurcharge; }
      }

      public UInt32 Gratuity
      {
         get { return iGratuity; }
         set { iGratuity = value; }
      }

      /// <summary>
      /// Fare plus surcharge, without gratuity. This is the amount validated in the new-transaction
      /// constructor and the amount the card handler requests in a sale.
      /// </summary>
      public UInt32 Subtotal
      {
         get { return iFare + iSurcharge; }
      }

      public UInt32 Total
      {
         get { return iFare + iSurcharge + iGratuity; }
      }

      public string ReceiptNumber
      {
         get { return iReceiptNumber; }
         set { iReceiptNumber = value; }
      }

      public string DriverCallsign
      {
         get { return iDriverCallsign; }
      }

      public string PartialPan
      {
         get { return iPartialPan; }
         set { iPartialPan = value; }
      }

      /// <summary>
      /// Write-only. The IIN is also filled by SetCardNumber, and it leaves the object only through
      /// Copy and ToBytes.
      /// </summary>
      public string Iin
      {
         set { iIin = value; }
      }

      public string AuthCode
      {
         set
         {
            iGatewayRef = value;
            iGatewayRefIsAuthCode = true;
         }
      }

      public string GatewayReference
      {
         set
         {
            iGatewayRef = value;
            iGatewayRefIsAuthCode = false;
         }
      }

      public Int64 BookingID
      {
         get { return iBookingID; }
         set { iBookingID = value; }
      }

      public byte CardIssuer
      {
         get { return iCardIssuer; }
         set { iCardIssuer = value; }
      }

      public bool IsValid
      {
         get { return iIsValid; }
      }

      public bool DriverPayment
      {
         get { return iDriverPayment; }
      }

      public bool PrivateCard
      {
         get { return iPrivateCard; }
         set { iPrivateCard = value; }
      }

      public bool Training
      {
         get { return iTraining; }
      }

      public bool SentToBase
      {
         get { return iSentToBase; }
         set { iSentToBase = value; }
      }

      public bool InProgress
      {
         get { return iInProgress; }
         set { iInProgress = value; }
      }

      /// <summary>
      /// Size budget for a record from ToBytes. What remains after the common part and any IIN,
      /// card-issuer byte and booking bytes is shared by the gateway reference, the driver callsign
      /// and the receipt number, in that order.
      /// </summary>
      const int KMaxRecordSize = 81;
      const int KIinLength = 6;
      /// <summary>
      /// BCD packs two digits per byte, rounding up: the 6-digit IIN takes 3 bytes and the 4-digit
      /// partial PAN takes 2.
      /// </summary>
      const int KIinBytes = (KIinLength + 1) / 2;
      const int KPartialPanLength = 4;
      const int KPartialPanBytes = (KPartialPanLength + 1) / 2;
      const int KCommonSize = 27;

      /// <summary>
      /// Record subtypes, written as the first byte. Subtype 0 marks a record with no card fields,
      /// and ToBytes only produces 1 and 3 to 9. The helper methods at the end of the class map
      /// each value to the fields it carries.
      /// </summary>
      const byte kGatewayRefSubtype = 1;
      const byte kOldAuthCodeSubtype = 2;
      const byte kAuthCodeSubtype = 3;
      const byte kDriverPaymentSubtype = 4;
      const byte kDriverPaymentAuthCodeSubtype = 5;
      const byte kGatewayRefBookingSubtype = 6;
      const byte kAuthCodeBookingSubtype = 7;
      const byte kCardIssuerSubtype = 8;
      const byte kDriverPaymentCardIssuerSubtype = 9;

      /// <summary>
      /// Constructor for new transaction
      /// </summary>
      /// <param name="aMode"></param>
      /// <param name="aFare"></param>
      /// <param name="aDriverCallsign"></param>
      /// <param name="aParameters"></param>
      public ExternalCardTransaction(Mode aMode, UInt32 aFare, string aDriverCallsign, ExternalCardParameters aParameters)
      {
         iTime = Zaltelio.OperatingSystems.OpSystem.Current.GetSystemTime();
         iFare = aFare;
         iGratuity = 0;
         iDriverCallsign = aDriverCallsign;
         // Test mode always uses a surcharge of 1, is always valid and is never a driver payment.
         // The other modes take the surcharge from the parameters and are valid only with a
         // non-zero fare whose subtotal the parameters accept.
         if (aMode == Mode.Test)
         {
            iSurcharge = 1;
            iIsValid = true;
         }
         else
         {
            iDriverPayment = aMode == Mode.DriverPayment;
            iSurcharge = aParameters.CalculateSurcharge(aFare, iDriverPayment);
            iIsValid = iFare > 0 && aParameters.IsValidAmount(Subtotal);
         }
         iPrivateCard = false;
         iTraining = aMode == Mode.Training;
      }

      /// <summary>
      /// Constructor as a copy of the passive transaction details
      /// </summary>
      /// <param name="aTransaction"></param>
      /// <param name="aDriverCallsign"></param>
      public ExternalCardTransaction(PassiveCardTransaction aTransaction, string aDriverCallsign)
      {
         iTime = Zaltelio.OperatingSystems.OpSystem.Current.GetSystemTime();
         iDriverPayment = false;
         iDriverCallsign = aDriverCallsign;
         // The fare comes from PassiveCardTransaction.Fare, which is clamped to zero. A total no
         // larger than the surcharge plus gratuity therefore gives an invalid transaction.
         iFare = aTransaction.Fare;
         iSurcharge = aTransaction.Surcharge;
         iGratuity = aTransaction.Gratuity;
         iPrivateCard = aTransaction.PrivateCard;
         iIsValid = iFare != 0;
         AuthCode = aTransaction.AuthCode;
         // Fills the IIN and the partial PAN from the full number the handler reported.
         SetCardNumber(aTransaction.CardNumber);
         Status = ExternalCardHandler.CardStatus.Authorised;
      }

      public ExternalCardTransaction(ExternalCardTransaction aTransaction)
      {
         Copy(aTransaction);
      }

      public ExternalCardTransaction(Byte[] aData)
      {
         using (MemoryStream stream = new MemoryStream(aData))
         using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8))
         {
            // The subtype decides which optional fields follow, so it must be read first. The
            // order of reads here must stay in step with the writes in ToBytes.
            Byte subtype = reader.ReadByte();
            iDriverPayment = IsDriverPayment(subtype);
            iGatewayRefIsAuthCode = GatewayRefIsAuthCode(subtype);
            // Stored as a UTC file time, matching ToFileTimeUtc in ToBytes.
            iTime = DateTime.FromFileTimeUtc(reader.ReadInt64());
            iFare = reader.ReadUInt32();
            iSurcharge = reader.ReadUInt32();
            iGratuity = reader.ReadUInt32();
            iReceiptNumber = reader.ReadString();
            iDriverCallsign = reader.ReadString();

            // Subtype 0 records carry no PAN, reference or status after the callsign, so they are
            // treated as authorised.
            if (0 < subtype)
            {
               iPartialPan = DecodeBcd(reader, KPartialPanBytes);
               iGatewayRef = reader.ReadString();
               if (ContainsIIN(subtype))
               {
                  iIin = DecodeBcd(reader, KIinBytes);
               }
               iStatus = (ExternalCardHandler.CardStatus)reader.ReadByte();
            }
            else
            {
               iStatus = ExternalCardHandler.CardStatus.Authorised;
            }

            iSentToBase = reader.ReadBoolean();
            if (ContainsBookingID(subtype))
            {
               iBookingID = StreamUtils.ReadCompressedInt64(reader);
            }
            if (ContainsCardIssuer(subtype))
            {
               iCardIssuer = reader.ReadByte();
            }
         }
      }

      /// <summary>
      /// Copies the stored fields one by one, including status and the sent flag. iInProgress is
      /// not copied.
      /// </summary>
      public void Copy(ExternalCardTransaction aTransaction)
      {
         iTime = aTransaction.iTime;
         iStatus = aTransaction.iStatus;
         iFare = aTransaction.iFare;
         iSurcharge = aTransaction.iSurcharge;
         iGratuity = aTransaction.iGratuity;
         iReceiptNumber = aTransaction.iReceiptNumber;
         iDriverCallsign = aTransaction.iDriverCallsign;
         iPartialPan = aTransaction.iPartialPan;
         iIin = aTransaction.iIin;
         iDriverPayment = aTransaction.iDriverPayment;
         iPrivateCard = aTransaction.iPrivateCard;
         iGatewayRef = aTransaction.iGatewayRef;
         iGatewayRefIsAuthCode = aTransaction.iGatewayRefIsAuthCode;
         iIsValid = aTransaction.iIsValid;
         iTraining = aTransaction.iTraining;
         iSentToBase = aTransaction.iSentToBase;
         iBookingID = aTransaction.iBookingID;
         iCardIssuer = aTransaction.iCardIssuer;
      }

      /// <summary>
      /// The IIN (the first six characters) is taken only from numbers of at least ten characters,
      /// and the partial PAN (the last four) from numbers of at least four. Shorter input leaves
      /// the old values. Example: "1234567890123456" gives IIN "123456" and partial PAN "3456".
      /// </summary>
      public void SetCardNumber(string aCardNumber)
      {
         if (aCardNumber.Length >= 10)
         {
            iIin = aCardNumber.Substring(0, KIinLength);
         }
         if (aCardNumber.Length >= KPartialPanLength)
         {
            iPartialPan = aCardNumber.Substring(aCardNumber.Length - KPartialPanLength);
         }
      }

      /// <summary>
      /// Determine if this transaction is no longer needed for starting a new transaction
      /// </summary>
      /// <param name="aOldest">Transactions older than this are considered unimportant</param>
      /// <returns>True if transaction is no longer needed</returns>
      public bool IsNotRelevant(DateTime aOldest)
      {
         // Both conditions must hold. The transaction must be older than aOldest, and it must
         // either be already sent to base or have a status ShouldSend rejects, that is, neither
         // authorised nor incomplete.
         return iTime < aOldest && (iSentToBase || !ShouldSend());
      }

      /// <summary>
      /// The transaction's title for its details view: time and status.
      /// </summary>
      public string BuildTitleString()
      {
         Zaltelio.Locales.Locale lLocale = Zaltelio.Locales.Locale.Current;
         // The status enum's name is appended to the translation key, so each CardStatus value
         // needs a matching translation entry.
         return iTime.ToString("g") + " " + lLocale.Translations["ExternalCardTransaction." + iStatus];
      }

      /// <summary>
      /// The transaction's details, one per line: amounts, card and references.
      /// </summary>
      public string BuildInfoString()
      {
         Zaltelio.Locales.Locale lLocale = Zaltelio.Locales.Locale.Current;
         System.Text.StringBuilder lInfo = new System.Text.StringBuilder();
         lInfo.AppendLine(lLocale.Translations["ExternalCardTransaction.Fare"] + " " + lLocale.ToMoneyString(iFare.ToString()));
         lInfo.AppendLine(lLocale.Translations["ExternalCardTransaction.Surcharge"] + " " + lLocale.ToMoneyString(iSurcharge.ToString()));
         lInfo.AppendLine(lLocale.Translations["ExternalCardTransaction.Gratuity"] + " " + lLocale.ToMoneyString(iGratuity.ToString()));
         lInfo.AppendLine(lLocale.Translations["ExternalCardTransaction.Total"] + " " + lLocale.ToMoneyString(Total.ToString()));
         lInfo.AppendLine(lLocale.Translations["ExternalCardTransaction.Card"] + " " + iPartialPan);
         // The label follows whichever setter last wrote the reference: AuthCode or
         // GatewayReference.
         lInfo.AppendLine(lLocale.Translations[iGatewayRefIsAuthCode ? "ExternalCardTransaction.AuthCode" : "ExternalCardTransaction.GatewayReference"] + " " + iGatewayRef);
         lInfo.Append(lLocale.Translations["ExternalCardTransaction.Receipt"] + " " + iReceiptNumber);
         return lInfo.ToString();
      }

      /// <summary>
      /// The transactions list's columns: date and amount.
      /// </summary>
      public override TableDataRowColumnCollection GetTableData()
      {
         Zaltelio.Locales.Locale lLocale = Zaltelio.Locales.Locale.Current;
         TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
         // The time is converted to local time only for display.
         lColumns.Add(new TableDataRowColumn(lLocale.ToDateTimeString(iTime.ToLocalTime()), TableDataRowColumn.TableDataType.String));
         lColumns.Add(new TableDataRowColumn(lLocale.ToMoneyString(Total.ToString()), TableDataRowColumn.TableDataType.String));
         return lColumns;
      }

      /// <summary>
      /// Authorised transactions and still-incomplete ones are sent. Every other status is not.
      /// </summary>
      public bool ShouldSend()
      {
         switch (iStatus)
         {
            case ExternalCardHandler.CardStatus.Authorised:
            case ExternalCardHandler.CardStatus.Incomplete:
               return true;

            default:
               return false;
         }
      }

      /// <summary>
      /// True when aTransaction is not yet sent and matches this one on callsign, fare, surcharge
      /// and status. An incomplete transaction matches without comparing times; any other status
      /// also needs the exact same time.
      /// </summary>
      public bool IsSentUpdateOf(ExternalCardTransaction aTransaction)
      {
         if (!aTransaction.SentToBase &&
             iDriverCallsign == aTransaction.iDriverCallsign && iFare == aTransaction.iFare && iSurcharge == aTransaction.iSurcharge &&
             iStatus == aTransaction.iStatus)
         {
            if (aTransaction.iStatus == ExternalCardHandler.CardStatus.Incomplete) return true;
            return iTime == aTransaction.iTime;
         }
         return false;
      }

      /// <summary>
      /// True when aTransaction is still incomplete and has the same callsign, fare and surcharge.
      /// Status, time and gratuity are not compared.
      /// </summary>
      public bool IsCompletedUpdateOf(ExternalCardTransaction aTransaction)
      {
         if (!aTransaction.Completed &&
             iDriverCallsign == aTransaction.iDriverCallsign && iFare == aTransaction.iFare && iSurcharge == aTransaction.iSurcharge)
         {
            return true;
         }
         return false;
      }

      /// <summary>
      /// Unless a full record is required (for persisting to binary files) the record doesn't contain the receipt number.
      /// This approach is used to save bandwidth when sending data to the base unit.
      /// </summary>
      public byte[] ToBytes(bool aFullRecord)
      {
         using (MemoryStream stream = new MemoryStream())
         using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8))
         {
            byte subtype;
            // Card issuer takes precedence, then driver payment, then whether a booking ID is set.
            // A card-issuer subtype (8 or 9) also carries booking bytes, even when the booking ID
            // is 0. Example: no issuer, not a driver payment, booking ID 42 and an auth code gives
            // subtype 7, which carries an IIN and booking bytes but no issuer byte.
            if (iCardIssuer > 0)
            {
               subtype = iDriverPayment ? kDriverPaymentCardIssuerSubtype : kCardIssuerSubtype;
            }
            else if (iDriverPayment)
            {
               subtype = iGatewayRefIsAuthCode ? kDriverPaymentAuthCodeSubtype : kDriverPaymentSubtype;
            }
            else if (0 == iBookingID)
            {
               subtype = iGatewayRefIsAuthCode ? kAuthCodeSubtype : kGatewayRefSubtype;
            }
            else
            {
               subtype = iGatewayRefIsAuthCode ? kAuthCodeBookingSubtype : kGatewayRefBookingSubtype;
            }

            bool bContainsIIN = ContainsIIN(subtype);
            bool bContainsCardIssuer = ContainsCardIssuer(subtype);
            byte[]? bookingBytes = ContainsBookingID(subtype) ? StreamUtils.CompressInt64(iBookingID) : null;
            // gap is what remains of KMaxRecordSize for the three strings. For subtype 3 it is 81
            // - 27 - 3 = 51. Subtype 8 also subtracts the booking bytes and one issuer byte, so
            // less remains.
            int gap = KMaxRecordSize - KCommonSize - (bContainsIIN ? KIinBytes : 0) - (bContainsCardIssuer ? 1 : 0) - (bookingBytes != null ? bookingBytes.Length : 0);
            // Each string gets the budget the earlier ones left. TruncateString keeps the end of a
            // string and returns an empty string once the budget reaches zero. Example: with 51
            // left, a 40-character reference and a 5-character callsign leave the last 6
            // characters of the receipt number.
            string gatewayRef = TruncateString(iGatewayRef, gap);
            string driverCallsign = TruncateString(iDriverCallsign, gap - gatewayRef.Length);
            string receipt = TruncateString(iReceiptNumber, gap - gatewayRef.Length - driverCallsign.Length);

            // The field order must match the byte-array constructor. Strings are written with
            // BinaryWriter's length prefix in UTF-8.
            writer.Write(subtype);
            writer.Write(iTime.ToFileTimeUtc());
            writer.Write(iFare);
            writer.Write(iSurcharge);
            writer.Write(iGratuity);
            writer.Write(receipt);
            writer.Write(driverCallsign);
            EncodeBcd(writer, iPartialPan, KPartialPanBytes);
            writer.Write(gatewayRef);
            if (bContainsIIN)
            {
               EncodeBcd(writer, iIin, KIinBytes);
            }
            // A full record keeps the exact status and the sent flag. A short record carries only
            // SimpleStatus.
            if (aFullRecord)
            {
               writer.Write((byte)iStatus);
               writer.Write(iSentToBase);
            }
            else
            {
               writer.Write(SimpleStatus);
            }
            if (null != bookingBytes)
            {
               writer.Write(bookingBytes);
            }
            if (bContainsCardIssuer)
            {
               writer.Write(iCardIssuer);
            }

            return stream.ToArray();
         }
      }

      /// <summary>
      /// Packs digits in pairs taken from the end of the string, writing the last pair first.
      /// Example: "1234" in 2 bytes gives 0x34, then 0x12. A pair that would start before the
      /// string becomes 0xFF, so a null or empty value gives all 0xFF and "123" gives 0x23, 0xFF. A
      /// non-digit becomes nibble F.
      /// </summary>
      private void EncodeBcd(BinaryWriter aWriter, string aValue, int aBytes)
      {
         int start = aValue != null ? aValue.Length : 0;

         for (int i = 1; i <= aBytes; i++)
         {
            byte nybbles = 0xFF;
            int index = start - (i * 2);
            if (index >= 0)
            {
               nybbles = (byte)((BcdDigit(aValue![index + 0]) << 4) + BcdDigit(aValue[index + 1]));
            }
            aWriter.Write(nybbles);
         }
      }

      /// <summary>
      /// Reverses EncodeBcd by prepending each byte's low nibble and then its high nibble, so 0x34,
      /// 0x12 gives "1234". Nibbles above 9 become 'X', so an 0xFF pad reads as "XX".
      /// </summary>
      private string DecodeBcd(BinaryReader aReader, int aBytes)
      {
         string result = string.Empty;
         for (int i = 0; i < aBytes; i++)
         {
            byte nybbles = aReader.ReadByte();
            result = BcdChar(nybbles & 0x0F) + result;
            result = BcdChar(nybbles >> 4) + result;
         }
         return result;
      }

      private byte BcdDigit(char aChar)
      {
         if ('0' <= aChar && aChar <= '9')
         {
            return (byte)(aChar - '0');
         }
         return 0x0F;
      }

      private char BcdChar(int aDigit)
      {
         return aDigit < 10 ? (char)('0' + aDigit) : 'X';
      }

      private bool IsDriverPayment(byte aSubtype)
      {
         return aSubtype == kDriverPaymentSubtype || aSubtype == kDriverPaymentAuthCodeSubtype || aSubtype == kDriverPaymentCardIssuerSubtype;
      }

      /// <summary>
      /// True for subtypes 3, 5, 6, 7, 8 and 9.
      /// </summary>
      private bool ContainsIIN(byte aSubtype)
      {
         return aSubtype > kOldAuthCodeSubtype && aSubtype != kDriverPaymentSubtype;
      }

      /// <summary>
      /// True for subtypes 6 to 9, which includes both card-issuer subtypes.
      /// </summary>
      private bool ContainsBookingID(byte aSubtype)
      {
         return aSubtype >= kGatewayRefBookingSubtype;
      }

      private bool ContainsCardIssuer(byte aSubtype)
      {
         return aSubtype == kDriverPaymentCardIssuerSubtype || aSubtype == kCardIssuerSubtype;
      }

      private bool GatewayRefIsAuthCode(byte aSubtype)
      {
         // True for subtypes 2, 3, 5, 7, 8 and 9. Subtypes 1, 4 and 6 mean a gateway reference,
         // and 0 also gives false.
         return aSubtype > kGatewayRefSubtype && aSubtype != kDriverPaymentSubtype && aSubtype != kGatewayRefBookingSubtype;
      }

      /// <summary>
      /// Drops characters from the front so that the last aMaxLength remain. A null string or a
      /// non-positive limit gives an empty string. Example: "ABCDEFG" with limit 3 gives "EFG".
      /// </summary>
      private string TruncateString(string aString, int aMaxLength)
      {
         if (aString != null && aMaxLength > 0)
         {
            int len = aString.Length - aMaxLength;
            return len > 0 ? aString.Substring(len) : aString;
         }
         return string.Empty;
      }
   }
}
