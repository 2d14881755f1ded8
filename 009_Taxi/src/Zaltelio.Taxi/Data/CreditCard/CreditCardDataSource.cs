/*
 * Collects a card number, expiry date, optional security code and amount as editable rows, and
 * turns them into binary messages for a card payment exchange. The constructor fixes the row order
 * and stores each row's index, and every property reads or writes through those indexes.
 * BuildCardInformationMessage or BuildLoyaltyCardMessage advances the shared connection number and
 * sends card data. BuildMoneyMessage reuses that number without advancing it, so it must follow
 * the card message of the same exchange. SwipeDataType chooses the sub-id byte that starts each
 * message.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using Zaltelio.Taxi.Data.GenericList;
using Zaltelio.Metrology;
using Zaltelio.Data;
using Zaltelio.Core.Text;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Comms;

namespace Zaltelio.Taxi.Data.CreditCard
{
    public class CreditCardDataSource : GenericDataSource
    {
        /// <summary>
        /// Each value pairs how the card was entered with the kind of transaction; SubIdCardInfo,
        /// SubIdMoney and SubIdMoneyWithCV2 map it to sub-id bytes.
        /// </summary>
        public enum SwipeType
        {
            SwipeCredit = 0,
            ManualCredit,
            SwipePay,
            ManualPay,
            SwipeWithdraw,
            ManualWithdraw
        }

        #region Data members

        /// <summary>
        /// Track 2 pieces joined by BuildTrack2Data; which end suffix is used depends on
        /// Configuration.Current.Swipe.UsingOmegaFormat.
        /// </summary>
        private const string iTrack2Start = ";";
        private const string iTrack2Seperator = "=";
        private const string iTrack2End = "101??";
        private const string iTrack2EndOmega = "2017840000000000?";
        /// <summary>
        /// Defaults to ManualCredit, so messages use the manual credit sub-ids until a caller sets
        /// SwipeDataType.
        /// </summary>
        private SwipeType iSwipeDataType = SwipeType.ManualCredit;
        /// <summary>
        /// Row indexes set by the constructor. -1 means the row was not added, and the field
        /// helpers then read empty text and ignore writes. The security code index stays -1 when
        /// CV2 is not required.
        /// </summary>
        private int iFieldOrder_CardNumber = -1;
        private int iFieldOrder_ExpiryDate = -1;
        private int iFieldOrder_SecurityCode = -1;
        private int iFieldOrder_Amount = -1;
        /// <summary>
        /// Reference byte shared by a card message and the money message that follows it. It starts
        /// at 0, and each card or loyalty message advances it, wrapping from 255 back to 1, so 0 is
        /// not sent again after the first message.
        /// </summary>
        private Byte iCreditCardConnectionNumber;

        /// <summary>
        /// First byte of every outgoing message. The sub-id properties choose among these by
        /// SwipeDataType, and fall back to this validate value for a type outside the six enum
        /// members.
        /// </summary>
        private const byte iLoyaltyCardMsgSubId_Validate = 0x00;

        private const byte iCreditCardMsgSubId_Swipe = 0x01;

        private const byte iCreditCardMsgSubId_Money = 0x02;

        private const byte iCreditCardMsgSubId_MoneyWithCV2 = 0x03;

        private const byte iCreditCardMsgSubId_SwipePay = 0x04;

        private const byte iCreditCardMsgSubId_MoneyPay = 0x05;

        private const byte iCreditCardMsgSubId_MoneyAndCV2Pay = 0x06;

        private const byte iCreditCardMsgSubId_SwipeWithdraw = 0x07;

        private const byte iCreditCardMsgSubId_MoneyWithdraw = 0x08;

        private const byte iCreditCardMsgSubId_MoneyAndCV2Withdraw = 0x09;

        private const byte iCreditCardMsgSubId_Manual = 0x10;

        private const byte iCreditCardMsgSubId_ManualPay = 0x11;

        private const byte iCreditCardMsgSubId_ManualWithdraw = 0x12;

        /// <summary>
        /// Number of digits kept at each end by MakeCardNumberPrivate, and the text put in place of
        /// each hidden digit.
        /// </summary>
        private const int iMaxStartEndPrivateCardNumberDigits = 4;
        private const string iPrivateCardNumberDigitReplace = "*";

        #endregion

        public CreditCardDataSource()
            : base()
        {
            // Counts rows as they are added, so each stored index matches the row's position; when
            // CV2 is off the amount row gets index 2 instead of 3.
            int fieldOrder = 0;

            Add(new CardNumberDataRow("CreditCardTitle.EditCardNumber", string.Empty, string.Empty,
                NumericFormatting.Create(FormatType.None, 16)));
            iFieldOrder_CardNumber = fieldOrder++;

            Add(new GenericDataRow("CreditCardTitle.EditExpiryDate", string.Empty, string.Empty, NumericFormatting.Create(FormatType.MonthYear)));
            iFieldOrder_ExpiryDate = fieldOrder++;

            // Read only here, so changing the setting later does not add or remove the security
            // code row of an existing instance.
            if (Configuration.Current.Swipe.RequireCreditCardCV2)
            {
                Add(new GenericDataRow("CreditCardTitle.EditSecurityCode", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Integer, 4)));
                iFieldOrder_SecurityCode = fieldOrder++;
            }

            Add(new GenericDataRow("CreditCardTitle.EditAmount", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Money)));
            iFieldOrder_Amount = fieldOrder++;

            // Runs after all indexes are known; being public, it can be called again later to
            // refresh the names.
            TranslateDataStrings();
        }

        public SwipeType SwipeDataType
        {
            get { return iSwipeDataType; }
            set { iSwipeDataType = value; }
        }

        public Byte CreditCardConnectionNumber
        {
            get { return iCreditCardConnectionNumber; }
        }

        public string CardNumber
        {
            // Returns the row's formatted text, while CardNumberValue returns the raw value used
            // for track 2.
            get { return GetFieldFormattedValue(iFieldOrder_CardNumber); }
            set { SetFieldValue(iFieldOrder_CardNumber, value); }
        }

        public string PrivateCardNumber
        {
            get { return MakeCardNumberPrivate(CardNumber); }
        }

        public string ExpiryDate
        {
            get { return GetFieldFormattedValue(iFieldOrder_ExpiryDate); }
            set { SetFieldValue(iFieldOrder_ExpiryDate, value); }
        }

        public string ExpiryDateYYMM
        {
            // The row holds month then year; swapping gives YYMM for track 2. For example, stored
            // 1225 reads as 2512, and setting 2512 stores 1225.
            get { return SwapMonthAndYear(GetFieldValue(iFieldOrder_ExpiryDate)); }
            set { SetFieldValue(iFieldOrder_ExpiryDate, SwapMonthAndYear(value)); }
        }

        private string CardNumberValue
        {
            get { return GetFieldValue(iFieldOrder_CardNumber); }
        }

        private int SecurityCodeValue
        {
            // Parsed from the raw row text; without a CV2 row the index is -1, so the text passed
            // to the parser is empty.
            get { return StringParser.ToInt32(GetFieldValue(iFieldOrder_SecurityCode)); }
        }

        private int AmountValue
        {
            // Raw amount text parsed to an int, which BuildMoneyMessage writes as four bytes.
            get { return StringParser.ToInt32(GetFieldValue(iFieldOrder_Amount)); }
        }

        private byte SubIdCardInfo
        {
            get
            {
                // Swipe and manual entry get distinct sub-ids here, unlike the money sub-ids,
                // which depend only on credit, pay or withdraw.
                switch (iSwipeDataType)
                {
                    case SwipeType.SwipeCredit:
                        return iCreditCardMsgSubId_Swipe;

                    case SwipeType.SwipePay:
                        return iCreditCardMsgSubId_SwipePay;

                    case SwipeType.SwipeWithdraw:
                        return iCreditCardMsgSubId_SwipeWithdraw;

                    case SwipeType.ManualCredit:
                        return iCreditCardMsgSubId_Manual;

                    case SwipeType.ManualPay:
                        return iCreditCardMsgSubId_ManualPay;

                    case SwipeType.ManualWithdraw:
                        return iCreditCardMsgSubId_ManualWithdraw;
                }

                return iLoyaltyCardMsgSubId_Validate;
            }
        }

        private byte SubIdMoney
        {
            get
            {
                // Money sub-ids ignore how the card was entered: swipe and manual share one value
                // for each transaction kind.
                switch (iSwipeDataType)
                {
                    case SwipeType.SwipeCredit:
                    case SwipeType.ManualCredit:
                        return iCreditCardMsgSubId_Money;

                    case SwipeType.SwipePay:
                    case SwipeType.ManualPay:
                        return iCreditCardMsgSubId_MoneyPay;

                    case SwipeType.SwipeWithdraw:
                    case SwipeType.ManualWithdraw:
                        return iCreditCardMsgSubId_MoneyWithdraw;
                }

                return iLoyaltyCardMsgSubId_Validate;
            }
        }

        private byte SubIdMoneyWithCV2
        {
            get
            {
                switch (iSwipeDataType)
                {
                    case SwipeType.SwipeCredit:
                    case SwipeType.ManualCredit:
                        return iCreditCardMsgSubId_MoneyWithCV2;

                    case SwipeType.SwipePay:
                    case SwipeType.ManualPay:
                        return iCreditCardMsgSubId_MoneyAndCV2Pay;

                    case SwipeType.SwipeWithdraw:
                    case SwipeType.ManualWithdraw:
                        return iCreditCardMsgSubId_MoneyAndCV2Withdraw;
                }

                return iLoyaltyCardMsgSubId_Validate;
            }
        }

        /// <summary>
        /// Turn card number into a private one before sending/printing
        /// using the following rule:
        ///     keep the leading 4 and trailing 4 digits and replace
        ///     the digits between them with '*'
        ///     if there are 8 or less digits, then it will be left alone
        /// </summary>
        /// <param name="aCardNumber"></param>
        /// <returns></returns>
        public static string MakeCardNumberPrivate(string aCardNumber)
        {
            // Example: 1234567890123456 has 16 characters, so 8 are removed from index 4, giving
            // 12343456, and then 8 stars are inserted at index 4, giving 1234********3456. A null
            // number throws when Length is read.
            string result = aCardNumber;

            int digitsToRemove = result.Length - iMaxStartEndPrivateCardNumberDigits * 2;

            if (digitsToRemove > 0)
            {
                result = result.Remove(iMaxStartEndPrivateCardNumberDigits, digitsToRemove);

                // Every insert goes to the same index and pushes earlier stars right; since all
                // are the same character, the order does not matter.
                for (int pos = 0; pos < digitsToRemove; pos++)
                {
                    result = result.Insert(iMaxStartEndPrivateCardNumberDigits, iPrivateCardNumberDigitReplace);
                }
            }

            return result;
        }

        public void TranslateDataStrings()
        {
            // SetFieldName skips rows with index -1, so the security code name is dropped when
            // that row was not added.
            SetFieldName(iFieldOrder_CardNumber, Locale.Current.Translations["CreditCardScreen.CardNumber"]);
            SetFieldName(iFieldOrder_ExpiryDate, Locale.Current.Translations["CreditCardScreen.ExpiryDate"]);
            SetFieldName(iFieldOrder_SecurityCode, Locale.Current.Translations["CreditCardScreen.SecurityCode"]);
            SetFieldName(iFieldOrder_Amount, Locale.Current.Translations["CreditCardScreen.Amount"]);
        }

        private string SwapMonthAndYear(string aDate)
        {
            // Pads on the right to at least four characters so both Substring calls stay in range:
            // 12 becomes 1200 and swaps to 0012. Longer input moves its first two characters to
            // the end.
            while (aDate.Length < 4)
            {
                aDate += "0";
            }

            return (aDate.Substring(2) + aDate.Substring(0, 2));
        }

        #region Creating outgoing messages

        public byte[] BuildCardInformationMessage(string aRawTrack2Data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Advances the connection number before writing, so this message and the
                    // following BuildMoneyMessage share it; 255 wraps to 1.
                    if (iCreditCardConnectionNumber == 255)
                    {
                        iCreditCardConnectionNumber = 1;
                    }
                    else
                    {
                        iCreditCardConnectionNumber++;
                    }

                    // Layout: sub-id byte, connection byte, then the track 2 bytes with no length
                    // prefix, since BinaryWriter.Write(byte[]) writes only the array contents.
                    bw.Write(SubIdCardInfo);
                    bw.Write(iCreditCardConnectionNumber);

                    byte[] track2Data = null;

                    // Empty raw data makes track 2 be built from the entered rows; otherwise the
                    // given text is encoded as it is. A null string throws here.
                    if (aRawTrack2Data.Length == 0)
                    {
                        track2Data = BuildTrack2Data();
                    }
                    else
                    {
                        track2Data = Configuration.Current.Identity.LanguageEncoding.GetBytes(aRawTrack2Data);
                    }

                    // The carriage return is appended before encryption, so it becomes part of the
                    // encrypted data.
                    if (Configuration.Current.Swipe.UsingOmegaFormat)
                    {
                        track2Data = AppendCarriageReturn(track2Data);
                    }

                    // Without Omega format, track 2 is always encrypted; with it, only the
                    // SwipeCredit sub-id is encrypted. Encrypt's return value is not used, and the
                    // same array is written next.
                    if (!Configuration.Current.Swipe.UsingOmegaFormat || (SubIdCardInfo == iCreditCardMsgSubId_Swipe))
                    {
                        Encryption.Encrypt(track2Data);
                    }

                    bw.Write(track2Data);

                    return ms.ToArray();
                }
            }
        }

        public byte[] BuildMoneyMessage()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // The CV2 sub-id is used only for a positive security code, which is then
                    // written after the amount; otherwise the message ends after the amount.
                    // BinaryWriter writes each int as four little-endian bytes.
                    byte subId = 0x00;

                    int securityCode = SecurityCodeValue;

                    if (securityCode > 0)
                    {
                        subId = SubIdMoneyWithCV2;
                    }
                    else
                    {
                        subId = SubIdMoney;
                    }

                    // The connection byte written next is not advanced here; it is the value set
                    // by the last card or loyalty message.
                    bw.Write(subId);

                    // Write out connection reference number
                    bw.Write(iCreditCardConnectionNumber);

                    // Write out money amount
                    bw.Write(AmountValue);

                    if (securityCode > 0)
                    {
                        bw.Write(securityCode);
                    }

                    return ms.ToArray();
                }
            }
        }

        public byte[] BuildLoyaltyCardMessage(string aPassword)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter bw = new BinaryWriter(ms))
                {
                    // Advanced the same way as in BuildCardInformationMessage, so a loyalty
                    // message also starts a new exchange number.
                    if (iCreditCardConnectionNumber == 255)
                    {
                        iCreditCardConnectionNumber = 1;
                    }
                    else
                    {
                        iCreditCardConnectionNumber++;
                    }

                    // Write out connection reference number
                    bw.Write(iLoyaltyCardMsgSubId_Validate);
                    // Track 2 here is always built from the rows, gets no carriage return and is
                    // not encrypted, though its end suffix still follows the Omega setting.
                    bw.Write(iCreditCardConnectionNumber);

                    // Write out track 2 data
                    bw.Write(BuildTrack2Data());

                    // The password bytes follow track 2 with no separator or length; they are left
                    // out when the password is null or empty.
                    if (!string.IsNullOrEmpty(aPassword))
                    {
                        byte[] passwordBytes = Configuration.Current.Identity.LanguageEncoding.GetBytes(aPassword);
                        bw.Write(passwordBytes);
                    }

                    return ms.ToArray();
                }
            }
        }

        private byte[] BuildTrack2Data()
        {
            // Example with card 1234567890123456, stored expiry 1225 and non-Omega format:
            // ;1234567890123456=2512101??
            string track2Data = iTrack2Start;

            /*************************/
            /* Semi colon = field start sentinel */
            /* XXXXXXXXXXXXXXXX = card number */
            /* = = separator */
            /* YYYY = expiry date (YYMM) */
            /* 101 = service code */
            /* ? = field end sentinel */
            /*************************/

            // Write in card number
            track2Data += CardNumberValue;

            // Write in separator
            track2Data += iTrack2Seperator;

            // Write in expiry date
            track2Data += ExpiryDateYYMM;

            if (Configuration.Current.Swipe.UsingOmegaFormat)
            {
                track2Data += iTrack2EndOmega;
            }
            else
            {
                track2Data += iTrack2End;
            }

            // Uses the configured language encoding, the same one BuildCardInformationMessage uses
            // for raw track 2 text.
            byte[] track2Bytes = Configuration.Current.Identity.LanguageEncoding.GetBytes(track2Data);

            return track2Bytes;
        }

        private byte[] AppendCarriageReturn(byte[] aData)
        {
            // Copies into a new array one byte longer; the input array is left unchanged.
            int oldLength = aData.Length;
            byte[] result = new byte[oldLength + 1];

            aData.CopyTo(result, 0);

            result[oldLength] = (byte)'\r';

            return result;
        }

        #endregion

        #region Misc functions

        private string GetFieldFormattedValue(int aFieldPos)
        {
            // A negative index means the row was not added, so callers get empty text instead of
            // an exception.
            if (aFieldPos >= 0)
            {
                return this[aFieldPos].FormattedValue;
            }
            
            return string.Empty;
        }

        private string GetFieldValue(int aFieldPos)
        {
            if (aFieldPos >= 0)
            {
                return this[aFieldPos].Value;
            }
            
            return string.Empty;
        }

        /// <summary>
        /// Writes to rows that were not added are ignored.
        /// </summary>
        private void SetFieldValue(int aFieldPos, string aValue)
        {
            if (aFieldPos >= 0)
            {
                this[aFieldPos].Value = aValue;
            }
        }

        private void SetFieldName(int aFieldPos, string aName)
        {
            if (aFieldPos >= 0)
            {
                this[aFieldPos].Name = aName;
            }
        }

        #endregion
    }
}
