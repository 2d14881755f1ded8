/*
 * Keeps the ordered column headers of a list view; out-of-range positions are tolerated rather
 * than thrown on, and both Add and Insert build the header and hand it back so the caller can
 * adjust it further.
 */
using System.Collections.Generic;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    public class ColumnHeaderCollection
    {
        private List<ColumnHeader> iData;

        public int Count { get { return iData.Count; } }

		/// <summary>
		/// Returns null for any position outside 0..Count-1, e.g. -1 or Count itself.
		/// </summary>
		public ColumnHeader this[int pos]
		{get
			{
				if (pos >= 0 && pos < iData.Count)
				{
					return iData[pos];
				}
				
				return null;
			}
		}

        public ColumnHeaderCollection()
        {
            iData = new List<ColumnHeader>();
        }
        
        public ColumnHeader Add(string aText, int aPercentageWidth, Painting.Alignment aTextAlign)
        {
        	// default to translate text being required
            ColumnHeader columnHeader = new ColumnHeader(aText, aPercentageWidth, aTextAlign, true);
            iData.Add(columnHeader);
            return columnHeader;
        }
        
        public ColumnHeader Add(string aText, int aPercentageWidth, Painting.Alignment aTextAlign, bool aTranslateText)
        {
            ColumnHeader columnHeader = new ColumnHeader(aText, aPercentageWidth, aTextAlign, aTranslateText);
            iData.Add(columnHeader);
            return columnHeader;
        }

        public ColumnHeader Insert(int index, string text, int width, Painting.Alignment textAlign)
        {
            // An index at or past the end appends instead, e.g. with 3 headers an index of 5 lands
            // at position 3; a negative index is clamped to 0. Either way the new header has
            // translation turned on.
            if (index >= iData.Count)
            {
                return this.Add(text, width, textAlign);
            }
            
            if (index < 0)
            {
                index = 0;
            }
            
            // default to all inserted items being freshly translated text, although sub-classes may need to add locale-independent data too.
            ColumnHeader columnHeader = new ColumnHeader(text, width, textAlign, true);
            iData.Insert(index, columnHeader);
            return columnHeader;
        }
        
        public void Clear()
        {
            iData.Clear();
        }

        public void Remove(int index)
        {
            // An out-of-range index is ignored silently.
            if (index >= 0 && index < iData.Count)
            {
                iData.RemoveAt(index);
            }
        }
    }
}
