using System;
using Zaltelio.Locales;

namespace Zaltelio.Data
{
    /// <summary>
    /// Pairs a tag with text and a scroll position. The tag is stored untranslated and looked up in
    /// the current locale on every read. IsIdenticalTo compares the stored tag and the text, but
    /// not the scroll position.
    /// </summary>
    public class TaggedInfoItem
    {
        private string iTag;
        private string iText;
        private int iScrollPos;

        public TaggedInfoItem()
        {
            iTag = string.Empty;
            iText = string.Empty;
            iScrollPos = 0;
        }

        public TaggedInfoItem( string tag, string text )
        {
            iTag = tag;
            iText = text;
            iScrollPos = 0;
        }

        public string Tag
        {
            get
            {
                // The lookup runs on every read, so a locale change shows up at once, and the
                // value read can differ from the key that was set.
                return Locale.Current.Translations[ iTag ];
            }
            set
            {
                iTag = value;
            }
        }

        public string UntranslatedTag
        {
            get { return iTag; }
        }

        public string Text
        {
            get { return iText; }
            set { iText = value; }
        }

        public int ScrollPos
        {
            get { return iScrollPos; }
            set { iScrollPos = value; }
        }

        public bool IsIdenticalTo( TaggedInfoItem aItem )
        {
            // Uses String.CompareTo, a culture-sensitive comparison in which 0 means equal. A null
            // stored tag throws here.
            if ( ( 0 == iTag.CompareTo( aItem.UntranslatedTag ) ) &&
                 ( 0 == iText.CompareTo( aItem.Text ) ) )
            {
                return true;
            }

            return false;
        }
    }
}
