using System.Text;
using Zaltelio.Core.Protocol;
using Zaltelio.Core.Text;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Xunit;

namespace Zaltelio.Tests
{
    /// <summary>
    /// Tests in one collection run one at a time, and Locale.Current is static state that each
    /// constructor sets.
    /// </summary>
    [Collection("Locale.Current")]
    public class CoreTextTests
    {
        public CoreTextTests()
        {
            TestAndroid.Start();
            // The expected strings below assume UK formatting: £, "." for decimals and "," for
            // thousands.
            Locale.Current = Locale.FromCountryCode(CountryCode.UK);
        }

        /// <summary>
        /// Leading zeros go. Money and Currency read the digits as pence, and Mileage reads them as
        /// tenths.
        /// </summary>
        [Theory]
        [InlineData(FormatType.Money, "0756", "£7.56")]
        [InlineData(FormatType.Currency, "5", "£0.05")]
        [InlineData(FormatType.Mileage, "123", "12.3")]
        [InlineData(FormatType.IntegerWithComma, "001234567", "1,234,567")]
        [InlineData(FormatType.Integer, "0042", "42")]
        [InlineData(FormatType.MonthYear, "0427", "04/27")]
        public void NumericFormattingShowsTheCleanedValue(FormatType aType, string aTyped, string aShown)
        {
            NumericFormatting lFormat = NumericFormatting.Create(aType);
            Assert.Equal(aShown, lFormat.Format(lFormat.CleanUpValueString(aTyped), false));
        }

        [Fact]
        public void NumericFormattingRefusesKeysPastItsLimits()
        {
            NumericFormatting lFormat = NumericFormatting.Create(FormatType.Integer, 4);
            Assert.True(lFormat.ValidateKeyPress("123", "4"));
            // A limit of 4 allows a fourth digit but refuses a fifth, and a non-digit is refused.
            Assert.False(lFormat.ValidateKeyPress("1234", "5"));
            Assert.False(lFormat.ValidateKeyPress("12", "x"));

            lFormat = NumericFormatting.Create(FormatType.MoneyValue);
            lFormat.MaximumValue = 500;
            lFormat.MoneyDecimalShift = 1;
            // Typing 1 after 50 would make 501, which is over the maximum of 500.
            Assert.False(lFormat.ValidateKeyPress("50", "1"));
            // A decimal shift of 1 shows 50 with one decimal place.
            Assert.Equal("£5.0", lFormat.Format("50", false));
        }

        [Fact]
        public void PasswordShowsOnlyTheLastCharacter()
        {
            NumericFormatting lFormat = NumericFormatting.Create(FormatType.Numeric, 4);
            lFormat.Password = true;
            // Unlike Integer, Numeric keeps leading zeros, and the password mask hides all but the
            // last character.
            Assert.Equal("***7", lFormat.Format("0127", true));
            Assert.Equal("0127", lFormat.CleanUpValueString("0127"));
        }

        [Theory]
        [InlineData("1250", 1250)]
        [InlineData(" -7 ", -7)]
        [InlineData("12x", 0)]
        [InlineData(null, 0)]
        public void StringParserIsLenient(string aText, int aValue)
        {
            // Spaces are trimmed. Text that is not a whole number, or null, gives 0 rather than an
            // exception.
            Assert.Equal(aValue, StringParser.ToInt32(aText));
        }

        [Fact]
        public void CsvLineKeepsQuotedCommas()
        {
            // Doubled quotes inside quotes become one quote, the quoted comma stays, and the
            // trailing comma gives an empty last field.
            Assert.Equal(new[] { "Vodafone UK", "23415", "a \"b\", c", "" }, StringParser.ReadCsvLine("Vodafone UK,23415,\"a \"\"b\"\", c\","));
        }

        [Fact]
        public void CrcIsXmodemAndFoldsByteByByte()
        {
            byte[] lData = Encoding.ASCII.GetBytes("123456789");
            // 0x31C3 is the CRC-16/XMODEM check value for "123456789".
            Assert.Equal(0x31C3, CRC.CalculateCrc16(lData));
            // Seeding with the CRC of the first byte and folding in the other eight gives the same
            // result.
            Assert.Equal(CRC.CalculateCrc16(lData), CRC.CalculateCrc16(CRC.CalculateCrc16(0, lData[0]), new System.ArraySegment<byte>(lData, 1, 8)));
            // The length argument limits the CRC to the first 9 bytes, so the extra byte is
            // ignored.
            Assert.Equal(CRC.CalculateCrc16(lData), CRC.CalculateCrc16(lData.Concat(new byte[] { 1 }).ToArray(), 9));
        }
    }
}
