/*
 * Holds the state of one free-text entry field: title, current value, an optional length limit and
 * the keyboard layout to show. When TranslateTitle is set, Title reads through the current locale
 * just as NumericEntryValue does. ValidateTextEntry lets the keyboard reject an append that would
 * exceed the limit.
 */
using Zaltelio.UI.Controls;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using static Zaltelio.UI.Controls.Keyboard;

namespace Zaltelio.Taxi.Data
{
    public class TextEntryValue
    {
        private string iTitle;
        private bool iTranslateTitle;
        private string iValue;
        private int iMaximumLength;
        private KeyLayout iKeyLayout;
        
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
        
        public int MaximumLength
        {
            get
            {
                return iMaximumLength;
            }
            
            set
            {
                iMaximumLength = value;
            }
        }      
        
        /// <summary>
        /// The layout comes from the locale once, at construction, so a later locale change only
        /// reaches this object if KeyLayout is set again.
        /// </summary>
        public KeyLayout KeyLayout
        {
            get
            {
                return iKeyLayout;
            }
            
            set
            {
                iKeyLayout = value;
            }
        }

        /// <summary>
        /// A maximum length of -1 means no limit, because ValidateTextEntry only enforces positive
        /// limits.
        /// </summary>
        public TextEntryValue() : this(string.Empty, true, string.Empty, -1)
        {
        }
        
        public TextEntryValue(string aTitle, string aValue, int aMaximumLength) : this(aTitle, true, aValue, aMaximumLength)
        {
        }
        
        public TextEntryValue(string aTitle, bool aTranslateTitle, string aValue, int aMaximumLength)
        {
            iTitle = aTitle;
            iTranslateTitle = aTranslateTitle;
            iValue = aValue;
            iMaximumLength = aMaximumLength;
            iKeyLayout = Locale.Current.KeyboardLayout;
        }
        
        /// <summary>
        /// Rejects only when a positive limit would be exceeded by the combined length; zero or a
        /// negative limit means unlimited. Example with limit 8: 7 characters plus 1 is allowed,
        /// but 7 plus 2 gives 9 and is rejected.
        /// </summary>
        public bool ValidateTextEntry(string aText, string aAppend)
        {
            if(iMaximumLength > 0
                && aText.Length + aAppend.Length > iMaximumLength)
            {
                return false;
            }

            return true;
        }
    }
}
