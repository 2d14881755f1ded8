/*
 * Holds one list column's label, its percentage share of the list width and its text alignment;
 * with translation on, the label is looked up in the current locale each time it is read.
 */
using Zaltelio.UI.Drawing;
using Zaltelio.Locales;

namespace Zaltelio.UI.Controls
{
    public class ColumnHeader
    {
        private string iText;
        private int iPercentageWidth;
        private Painting.Alignment iTextAlign;
        private bool iTranslateText;
        
        public string Text
        {
        	// Translation happens on read rather than on set, so the stored text acts as the
        	// lookup key and a locale change shows the next time Text is read.
        	get { return iTranslateText ? Locale.Current.Translations[iText] : iText; }
        	set { iText = value; }
        }
        
        public int PercentageWidth
        {
            get { return iPercentageWidth; }
            set { iPercentageWidth = value; }
        }
        
        public Painting.Alignment TextAlign
        {
            get { return iTextAlign; }
            set { iTextAlign = value; }
        }
        
        public ColumnHeader(string aText, int aPercentageWidth, Painting.Alignment aTextAlign, bool aTranslateText)
        {
            iText = aText;
            iPercentageWidth = aPercentageWidth;
            iTextAlign = aTextAlign;
            iTranslateText = aTranslateText;
        }
    }
}
