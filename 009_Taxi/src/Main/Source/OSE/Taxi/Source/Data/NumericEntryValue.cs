/*
 * Holds the state of one numeric entry field: a title, a name, the raw value string and a
 * NumericFormatting object that does all formatting, key validation and clean-up. When
 * TranslateTitle is set, Title is looked up in the current locale on every read, so the stored
 * title acts as a translation key; UntranslatedTitle returns the key itself. The formatting
 * methods pass straight through to the format object, and MaximumLength reads and writes that
 * object's limit.
 */
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Core.Text;
using static Zaltelio.UI.Controls.Keyboard;

namespace Zaltelio.Taxi.Data
{
    public class NumericEntryValue
    {
        private string iName;
        private string iTitle;
        private bool iTranslateTitle;
        private string iValue;
        private NumericFormatting iFormat;
        
        /// <summary>
        /// Translation happens at read time, so a locale change shows on the next read without
        /// resetting the title.
        /// </summary>
        public string Title
        {
            get
            {
                if (iTranslateTitle == true)
                {
                    return Locale.Current.Translations[iTitle];
                }
                else
                {
                    return iTitle;
                }
            }

            set
            {
                iTitle = value;
            }
        }
        
        public bool TranslateTitle
        {
            get
            {
                return iTranslateTitle;
            }
            
            set
            {
                iTranslateTitle = value;
            }
        }
        
        public string UntranslatedTitle
        {
            get
            {
                return iTitle;
            }
        }

        public string Name
        {
            get
            {
                return iName;
            }

            set
            {
                iName = value;
            }
        }
        
        public string Value
        {
            get
            {
                return iValue;
            }
            
            set
            {
                iValue = value;
            }
        }
                
        /// <summary>
        /// Formats with aShowLastCharacter false and leaves the raw Value untouched.
        /// </summary>
        public string FormattedValue
        {
            get
            {
                return FormatString(iValue, false);
            }
        }

        public NumericFormatting Format
        {
            get
            {
                return iFormat;
            }
            
            set
            {
                iFormat = value;
            }
        }

        /// <summary>
        /// Forwards to the format object, so it needs Format to be non-null.
        /// </summary>
        public int MaximumLength
        {
            get
            {
                return iFormat.MaximumLength;
            }
            
            set
            {
                iFormat.MaximumLength = value;
            }
        }

        /// <summary>
        /// The default has empty strings, a translated title and the Default format with maximum
        /// length -1.
        /// </summary>
        public NumericEntryValue() : this(string.Empty, string.Empty, string.Empty, NumericFormatting.Create(FormatType.Default, -1))
        {
        }

        /// <summary>
        /// Titles passed here are treated as translation keys; use the five-argument constructor to
        /// show literal text.
        /// </summary>
        public NumericEntryValue(string aTitle, string aName, string aValue, NumericFormatting aFormat)
        {
            iTitle = aTitle;
            iName = aName;
            iValue = aValue;
            iFormat = aFormat;
            iTranslateTitle = true;
        }
        
        public NumericEntryValue(string aTitle, bool aTranslateTitle, string aName, string aValue, NumericFormatting aFormat)
        {
            iTitle = aTitle;
            iName = aName;
            iValue = aValue;
            iFormat = aFormat;
            iTranslateTitle = aTranslateTitle;
        }
        
        public string FormatString(string aValue, bool aShowLastCharacter)
        {
            return iFormat.Format(aValue, aShowLastCharacter);
        }
        
        /// <summary>
        /// Converts the pressed digit to its decimal string, then has the format object check it
        /// against the current text.
        /// </summary>
        public bool ValidateNumericEntry(string text, int number)
        {
            return iFormat.ValidateKeyPress(text, number.ToString());
        }

        public string CleanUpValueString(string aValueString)
        {
            return iFormat.CleanUpValueString(aValueString);
        }
    }
}
