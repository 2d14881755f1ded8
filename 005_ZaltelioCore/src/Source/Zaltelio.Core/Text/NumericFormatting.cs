using System.Text;
using Zaltelio.Locales;

namespace Zaltelio.Core.Text
{
    /// <summary>
    /// How a value typed on the numeric keypad is checked and shown: the value is kept as its digits
    /// (money in pence, mileage in tenths) and shown the current locale's way.
    /// </summary>
    public class NumericFormatting
    {
        private FormatType iType;

        private NumericFormatting(FormatType aType, int aMaximumLength)
        {
            iType = aType;
            MaximumLength = aMaximumLength;
        }

        /// <summary>
        /// The most digits that can be typed; 0 or less: no limit.
        /// </summary>
        public int MaximumLength { get; set; }

        public bool Password { get; set; }

        public int DecimalPlaceCount { get; set; }

        /// <summary>
        /// The largest value that can be typed; 0: no limit.
        /// </summary>
        public ulong MaximumValue { get; set; }

        /// <summary>
        /// Decimal places of a MoneyValue that the meter's money unit lacks (its value is shown times 10^shift).
        /// </summary>
        public int MoneyDecimalShift { get; set; }

        public static NumericFormatting Create(FormatType aType)
        {
            return Create(aType, (aType == FormatType.MonthYear || aType == FormatType.DateMMYY) ? 4 : -1);
        }

        public static NumericFormatting Create(FormatType aType, int aMaximumLength)
        {
            return new NumericFormatting(aType, aMaximumLength);
        }

        /// <summary>
        /// The value as shown; a password shows only its last character, when asked to.
        /// </summary>
        public string Format(string aValue, bool aShowLastCharacter)
        {
            if (aValue == null)
            {
                aValue = string.Empty;
            }

            if (Password)
            {
                if (aValue.Length == 0)
                {
                    return aValue;
                }

                char lPasswordCharacter = Locale.Current.PasswordCharacter[0];
                return aShowLastCharacter
                    ? new string(lPasswordCharacter, aValue.Length - 1) + aValue[aValue.Length - 1]
                    : new string(lPasswordCharacter, aValue.Length);
            }

            switch (iType)
            {
                case FormatType.Money:
                case FormatType.Currency:
                case FormatType.Price:
                    return Locale.Current.ToMoneyString(aValue);

                case FormatType.MoneyValue:
                    return Locale.Current.ToMoneyString(aValue, MoneyDecimalShift);

                case FormatType.Decimal:
                case FormatType.Numeric:
                    return (DecimalPlaceCount > 0) ? Locale.Current.InsertDecimalPoint(aValue, DecimalPlaceCount, false) : aValue;

                case FormatType.Mileage:
                case FormatType.Distance:
                    return Locale.Current.InsertDecimalPoint(aValue, 1, false);

                case FormatType.IntegerWithComma:
                    return InsertThousandsSeparators(aValue);

                case FormatType.Time:
                    return InsertSeparator(aValue, aValue.Length - 2, ":");

                case FormatType.MonthYear:
                case FormatType.DateMMYY:
                    return InsertSeparator(aValue, 2, "/");

                default:
                    return aValue;
            }
        }

        /// <summary>
        /// True when the key (a digit) may be added to the text typed so far.
        /// </summary>
        public bool ValidateKeyPress(string aText, string aKey)
        {
            if (aKey == null || aKey.Length != 1 || !char.IsDigit(aKey[0]))
            {
                return false;
            }

            string lText = (aText ?? string.Empty) + aKey;

            if (MaximumLength > 0 && lText.Length > MaximumLength)
            {
                return false;
            }

            if (MaximumValue > 0 && StringParser.ToUInt64(lText) > MaximumValue)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The digits of the value, without the leading zeros of a number.
        /// </summary>
        public string CleanUpValueString(string aValue)
        {
            StringBuilder lDigits = new StringBuilder();
            foreach (char c in aValue ?? string.Empty)
            {
                if (char.IsDigit(c))
                {
                    lDigits.Append(c);
                }
            }

            string lValue = lDigits.ToString();

            if (IsNumber() && lValue.Length > 0)
            {
                lValue = lValue.TrimStart('0');
                if (lValue.Length == 0)
                {
                    lValue = "0";
                }
            }

            return lValue;
        }

        // Codes such as PINs, card numbers and dates keep their leading zeros.
        private bool IsNumber()
        {
            switch (iType)
            {
                case FormatType.None:
                case FormatType.Default:
                case FormatType.Numeric:
                case FormatType.DateMMYY:
                case FormatType.MonthYear:
                    return false;
                default:
                    return !Password;
            }
        }

        private static string InsertThousandsSeparators(string aValue)
        {
            StringBuilder lResult = new StringBuilder(aValue);
            for (int i = aValue.Length - 3; i > 0; i -= 3)
            {
                lResult.Insert(i, ',');
            }
            return lResult.ToString();
        }

        private static string InsertSeparator(string aValue, int aPosition, string aSeparator)
        {
            if (aPosition <= 0 || aPosition >= aValue.Length)
            {
                return aValue;
            }

            return aValue.Insert(aPosition, aSeparator);
        }
    }
}
