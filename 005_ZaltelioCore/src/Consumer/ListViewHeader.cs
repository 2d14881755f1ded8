using System.Drawing;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// The header font is sized from the constructor argument, independently of the list font. The
    /// header height is cached and follows that font and the text margin.
    /// </summary>
    public class ListViewHeader
    {
        private ColumnHeaderCollection iColumns;

        // header uses a separate font from the list data because it may need to show many columns
        // in a smaller space
        private Font iFont;
        // number of pixels around each item of text in the header
        private int iTextMargin;
        // the height of the header in pixes
        private int iHeaderHeight;
        // Defines how the the list displays text when a row is too small. By default shrinks the text
        // to fit, but can also truncate the text with ... added
        private Painting.Wrapping iTextWrappingMode;
        
        public ColumnHeaderCollection Columns { get { return iColumns; } }
        
        public Font Font
        {
            get { return iFont; }
            set
            {
            	iFont = value;
            	// The height is cached, so every setter that affects it must recalculate it, as
            	// these two do.
            	iHeaderHeight = CalculateHeaderHeight();            	
            }
        }
        
        public int TextMargin
        {
            get { return iTextMargin; }
            set
            {
            	iTextMargin = value;
            	iHeaderHeight = CalculateHeaderHeight();
            }
        }
		
		public int HeaderHeight { get { return iHeaderHeight; } }
		
		public Painting.Wrapping TextWrappingMode
		{
			get { return iTextWrappingMode; }
			set { iTextWrappingMode = value; }
		}
        
        public ListViewHeader(float aFontSize)
        {
            // the header of the list dispalys the particular audit fields of the item, e.g. 
            // name, id, telephone number, etc
            iColumns = new ColumnHeaderCollection();
            
            iFont = FontFactory.CreateFont(aFontSize, FontStyle.Regular);
            // With a zero margin, the header height equals the font's maximum text height.
            iTextMargin = 0;

			iTextWrappingMode = Painting.Wrapping.Shrink;
            
            iHeaderHeight = CalculateHeaderHeight();
        }

        public ColumnHeader GetColumn(int pos)
        {
            // An out-of-range position returns null rather than throwing.
            return iColumns[pos];
        }
        
        private int CalculateHeaderHeight()
        {
            int textHeight = Painting.CalculateMaximumTextHeight(iFont);
            return textHeight + (iTextMargin * 2);
        }
    }
}
