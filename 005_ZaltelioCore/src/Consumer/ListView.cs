using System;
using System.Collections.Generic;
using Zaltelio.Data;
using Zaltelio.UI.Theming;
using Zaltelio.UI.Drawing;
using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.UI.Imaging;
using Zaltelio.Locales;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// Owner-drawn, scrolling list of TableDataSource rows, with an optional header. Rows with a
    /// single field can flow into a grid of ColumnCount columns, filled row by row. The scroll
    /// offset is in pixels of content below the header.
    /// </summary>
    public class ListView : Control, IDataSourceDisplay
    {
        public delegate void SelectionChangedDelegate();
        
        private SelectionChangedDelegate iSelectionChanged;
        
        // the source of the data displayed by this list
        protected TableDataSource iDataSource;

        // x offset (in pixels from left) of where the row data will be drawn, this allows
        // user checkboxes and buttons to be drawn in the gap
        private int iRowDataXOffset;

        // the height of each item, this is usual bigger than each row of data as it includes
        // borders and margins
        private int iItemHeight;

        // the minimum height of each item, if the item height is greater than this it will take precedence
        private int iMinimumRowHeight;

        // header definition
        private ListViewHeader iHeader;

        // font to use when displaying the list data
        private Font iFont;
        // the thickness of the border drawn around the selected (clicked) item and the widget
        private int iFrameThickness;

        // Defines how the the list displays text when a row is too small. By default shrinks the text
        // to fit, but can also truncate the text with ... added
        private Zaltelio.UI.Drawing.Painting.Wrapping iTextWrappingMode;

        // Number of pixels around each item of text in the list to offset the text up/down,
        // can be used to vertically center the text when it is a larger item
        private int iYItemTextMargin;

        // Number of pixels around each item of text in the list to offset the text left/right,
        // can be used to horizontally center the text when it is a wider item
        private int iXItemTextMargin;			

        // radius of the round corner
        private int iCornerArcSize;			
        
        // the number of pixels to scroll vertically
        private int iScrollOffset;
        
        // whether to show the list header
        private bool iShowHeader;

        // allows scrolling beyond one end of the list, continues wathough it actually has reached the end
        private bool iScrollWrapAround;
        
        // how many columns will be displayed by the list
        // this is based on the screen size and how many items are to be displayed by the list
        // e.g. for list is (100) in size and each item (50) wide, this would be two so we would see a grid of
        // items instead of a list
        private int iColumnCount;
        
        public event SelectionChangedDelegate SelectionChanged
        {
            add { iSelectionChanged += value; }
            remove { iSelectionChanged -= value; }
        }
        
        /// <summary>
        /// The source of the data displayed by the list
        /// </summary>
        public TableDataSource DataSource 
        { 
            get { return iDataSource; } 
            // Setting a new source neither resets the scroll offset nor repaints. Callers use
            // ResetScroll or CheckScrollOffset, and Invalidate.
            set { iDataSource = value; } 
        }
        
        /// <summary>
        /// The header (collection of labels) drawn at the top of the list
        /// </summary>
        public ListViewHeader Header { get { return iHeader; } }
        
        /// <summary>
        /// The font to draw the list data in
        /// </summary>
        public Font Font
        {
            get { return iFont; }
            set 
            { 
            	iFont = value;
            	// the row height depends on the font so we should re-calculate it
            	iItemHeight = CalculateItemHeight();
            }
        }
        
        /// <summary>
        /// The thickness of the border drawn around the widget
        /// </summary>
        public int FrameThickness
        {
            get { return iFrameThickness; }
            set { iFrameThickness = value; }
        }
        
		public Zaltelio.UI.Drawing.Painting.Wrapping TextWrappingMode
		{
			get { return iTextWrappingMode; }
			set { iTextWrappingMode = value; }
		}
		
		public int XItemTextMargin
		{
			get { return iXItemTextMargin; }
			set { iXItemTextMargin = value; }
		}
		
		public int YItemTextMargin
		{
			get { return iYItemTextMargin; }
			set 
			{ 
				// The margin sits above and below the text, so it counts twice in the item height.
				iYItemTextMargin = value;
				iItemHeight = CalculateItemHeight();
			}
		}
		
		public int CornerArcSize 
		{
			get { return iCornerArcSize; }
			set { iCornerArcSize = value; }
		}
		
		public bool ShowHeader
		{
			get { return iShowHeader; }
			set { iShowHeader = value; }
		}
		
		public GradientColours HeaderBackgroundColours
		{
			get
			{
				Color col1 = GetThemeColour("Header.Background.Start");
				Color col2 = GetThemeColour("Header.Background.End");
				
				return new GradientColours(col1, col2);
			}
		}
		
		public Color HeaderTextColour
		{
			get
			{
				return GetThemeColour("Header.Text");
			}
		}
		
		public int MinimumRowHeight
		{
			get { return iMinimumRowHeight; }
			// No recalculation is needed here, because RowHeight reads the minimum on every
			// access.
			set { iMinimumRowHeight = value; }
		}
		
		public int RowHeight
		{
			get 
			{
				// RowHeight is the larger of the font-based item height and the minimum. For
				// example, an item height of 18 with a minimum of 24 gives 24.
				if (iItemHeight < iMinimumRowHeight)
				{
					return iMinimumRowHeight;
				}					
				else
				{
					return iItemHeight;
				}				
			}
		}
		
		public int ColumnCount
		{
			get 
			{ 
				// The stored count only applies while the first row has exactly one field;
				// otherwise the layout is a single column. The grid can therefore change when the
				// data source's contents change.
				if (CanShowMultipleColumns() == true)
				{
					return iColumnCount;
				}
				else
				{
					return 1;
				}
			}
			set 
			{ 
				iColumnCount = value;
			}
		}
		
		public bool ScrollWrapAround
		{
			get { return iScrollWrapAround; }
			set { iScrollWrapAround = value; } 
		}
		
		public int FullVisibleRowCount
		{
			get 
			{
				// Integer division leaves a partly visible last row out of the count. For example,
				// a 200 px list with a 20 px header and 24 px rows gives 180 / 24 = 7.
				return GetFullVisibleHeight() / RowHeight;
			}
		}
		
		/// <summary>
		/// Defines number of non-data pixels at left side of each line
		/// </summary>
		protected int RowDataXOffset
		{
			get { return iRowDataXOffset; }
			set { iRowDataXOffset = value; }
		}
		
		/// <summary>
		/// Height of the list header
		/// </summary>
		private int HeaderHeight
		{
			get
			{
				if (iShowHeader)
				{
					return iHeader.HeaderHeight;
				}
				else
				{
					return 0;
				}
			}
		}
		
		/// <summary>
		/// Width of an individual column (assumes equal widths for each column)
		/// </summary>
		private int ColumnWidth
		{
			get
			{
				// Integer division: a 100 px list in 3 columns gives 33 px columns, and the
				// remaining pixel at the right edge belongs to no item rectangle.
				return Width / ColumnCount;
			}
		}
		
		private int ListRowCount
		{
			get
			{
				int listRowCount = 0;
				
				if (iDataSource != null)
				{
					// we want to draw as many full rows as possible, but the last row may be incomplete
					int colCount = ColumnCount;
					// Ceiling division, so a partly filled last grid row still counts. For
					// example, 7 items in 3 columns gives 3 rows.
					listRowCount = (iDataSource.Count + colCount - 1) / colCount;
				}
				
				return listRowCount;				
			}
		}

        public ListView()
        {
			Zaltelio.Devices.ScreenLogistics screenLogistics = Zaltelio.Devices.Device.Current.ScreenLogistics;
			
			// font size should depend on the resolution and display orientation
			float fontSize = 12.0f;
			// if the screen is landscape then we have more vertical space to leave gaps between rows
			int displayMargin = (screenLogistics.IsPortrait == true) ? 0 : 4;
			// fontSize only sizes the header font; the list data uses FontFactory.DefaultFont.
			// Portrait gives Height / 32, so 320 px gives 10. Landscape gives Height * 7 / 240
			// with a floor of 12, so 480 px gives 14, and any height up to 411 px gives 12.
			if (screenLogistics.IsPortrait)
			{
				// display is a square or portrait, the screen is smaller so decrease font size
				fontSize = (screenLogistics.Height / 32f);
			}
			else
			{
				// scale the screen height of 240 down to 12 and up to 25 at 475 screen height
				// which is the UCM5 screen height
				fontSize = Math.Max((float)12, (screenLogistics.Height * 7) / 240f);
			}

			// Subclasses overwrite this theme name in their own constructors, after this one has
			// run.
			iTheme = "ListView";
			
            // set the default values for the header          
            iHeader = new ListViewHeader(fontSize);
			iFont = Zaltelio.UI.Drawing.FontFactory.DefaultFont;
			
			// reset all of these to 1 if you don't want to see the fancy rounded corners :-)
			iFrameThickness = 1;
			// The corner radius reuses displayMargin: 0 on portrait screens and 4 on landscape.
			iCornerArcSize = displayMargin;
			
			iTextWrappingMode = Zaltelio.UI.Drawing.Painting.Wrapping.Shrink;
						
			// The margins must be set before the item height is calculated below.
			iYItemTextMargin = 1;
			iXItemTextMargin = 5;
			
            // now the font is set item height can be calculated
            iItemHeight = CalculateItemHeight();

			iScrollOffset = 0;
			iRowDataXOffset = 0;
            iShowHeader = true;
            
            iColumnCount = 1;
        }
        
        /// <summary>
        /// Resets the scrolling of the list
        /// </summary>
        public void ResetScroll()
        {
        	iScrollOffset = 0;
        }
        
        /// <summary>
        /// Scrolls the list down by the defined number of pixels
        /// </summary>
        /// <param name="aPixels">number of pixels, value can be higher than the cart list height</param>
        public void ScrollDown(int aPixels)
        {
        	// A maximum of zero or less means every row already fits, so nothing scrolls, not even
        	// a wrap-around. Wrapping to the start happens only when the list was already at the
        	// maximum. A scroll that reaches the maximum is clamped there instead.
        	int maxOffset = GetMaxScrollOffset();
			
        	if (maxOffset > 0)
        	{
                if (iScrollOffset < maxOffset)
                {
        		    iScrollOffset += aPixels;
        		    if (iScrollOffset > maxOffset)
        		    {
        			    iScrollOffset = maxOffset;
        		    }
        		
        		    Invalidate();
                }
                else if (iScrollWrapAround == true)
                {
                    ScrollStart();
                }
        	}
        }
        
        /// <summary>
        /// Scrolls the list up by the defined number of pixels
        /// </summary>
        /// <param name="aPixels">number of pixels, value can be higher than the cart list height</param>
        public void ScrollUp(int aPixels)
        {
        	// The offset is clamped at 0. Wrapping to the end happens only when the list was
        	// already at the top.
        	if (iScrollOffset > 0)
        	{
        		iScrollOffset -= aPixels;
        		if (iScrollOffset < 0)
        		{
        			iScrollOffset = 0;
        		}
				
        		Invalidate();
        	}
            else if (iScrollWrapAround == true)
            {
                ScrollEnd();
            }
        }
        
        /// <summary>
        /// Scrolls the list down by a full visible screen of rows
        /// Only makes the full rows visible, so may cover half of a previous row.
        /// </summary>
        public void PageDown()
        {
        	int rHeight = RowHeight;
			// The list scrolls by whole rows only. For example, 180 px of visible body with 24 px
			// rows scrolls 168 px.
			ScrollDown((GetFullVisibleHeight() / rHeight) * rHeight);
        }
        
        /// <summary>
        /// Scrolls the list up by a full visible screen of rows
        /// Only makes the full rows visible, so may cover half of a previous row.
        /// </summary>
        public void PageUp()
        {
       		int rHeight = RowHeight;
			ScrollUp((GetFullVisibleHeight() / rHeight) * rHeight);
        }
        
        /// <summary>
        /// Scrolls to the first item in the list
        /// </summary>
        public void ScrollStart()
        {
        	// The whole current offset is passed, so ScrollUp lands exactly on 0.
        	if (iScrollOffset > 0)
        		ScrollUp(iScrollOffset);       	
        }
        
        /// <summary>
        /// Scrolls to the last item in the list
        /// </summary>
        public void ScrollEnd()
        {
        	// The full content height always covers the remaining distance, and ScrollDown clamps
        	// the result to the maximum offset.
        	if (iScrollOffset < GetMaxScrollOffset())
        		ScrollDown(ListRowCount * RowHeight);
        }
		
        /// <summary>
        /// Converts a pixel width, plus both text margins, into a column percentage of the list
        /// width, rounded up. For example, 40 px with a 5 px margin on a 240 px list gives (5000 +
        /// 239) / 240 = 21.
        /// </summary>
        public int CalculateColumWidth(int aPixels)
        {
            int width = aPixels + (2 * iXItemTextMargin);
            // turn the width into a percentage suitable for the Zaltelio UI Colum Width (%)
            return ((width * 100) + Width - 1) / Width;
        }
        
        /// <summary>
        /// The data source is dereferenced without a check. OnLeftMouseDown only calls this after
        /// ItemHitTest has found a row, which requires a source. The selection is single: the old
        /// item is deselected before the new one is selected.
        /// </summary>
        protected virtual void SelectItem(int itemPos)
        {
            // get the old selection
            int oldItem = iDataSource.SelectedItemPos;
            if (oldItem >= 0)
            {
                // if there is an old selection, deselect it
                iDataSource.SelectItem(oldItem, false);
            }
            
            // select the new item
            iDataSource.SelectItem(itemPos, true);
            
            // another method of indicating where an item is is by scrolling the list to the selected item
            // this does invalidate on its own but if no scrolling is required we are responsible for redrawing
            if (ScrollForSelectedItem(itemPos) == false)
            {
            	InvalidateItem(oldItem);
            	InvalidateItem(itemPos);
            }
            
            // The event fires even when the tapped item was already selected.
            if (iSelectionChanged != null)
            {
                // a selection change event occurred as the user has changed the item selected
                iSelectionChanged();
            }
        }
        
        /// <summary>
        /// This moves at most one row, so an item further off screen is still partly hidden
        /// afterwards. The caller redraws only when this returns false.
        /// </summary>
        protected bool ScrollForSelectedItem(int aItemPos)
        {
        	Rectangle itemRect = GetItemRect(aItemPos);
        
        	// determine if the item is partly or fully off screen and scroll to the visible in items
        	if (itemRect.Top < HeaderHeight)
        	{
        		// item is previous to the visible items, so scroll back one row
        		ScrollUp(RowHeight);
        		return true;
        	}
        	else
        	{
        		if (itemRect.Bottom > Height)
        		{
        			// item is later than visible items, so scroll forward one row
        			ScrollDown(RowHeight);
        			return true;
        		}
        	}

        	return false;
        }
		
        /// <summary>
        /// Draws the background of a list row
        /// Can be overridden by sub-classes to provide different background styles (like button)
        /// </summary>
        protected void PaintListRowBackground(Graphics aGraphics, Rectangle aItemRect, ListViewItemColours aColours)
        {
            Painting.GradientFill(aGraphics, aItemRect, aColours.BackgroundColours, Painting.FillDirection.LeftToRight);
        }

		/// <summary>
		/// Adds the table row data to the graphics context with each column archored at the left
		/// </summary>
		protected void PaintListRowData(Graphics aGraphics, Rectangle aItemRect, ListViewItemColours aColours, TableDataRow aRow)
		{
			// This value is in pixels, not a percentage: the row width left after the check box
			// indent. PercentageWidth values are shares of it. For example, a 240 px row with a 32
			// px indent leaves 208 px, so a 50% column is 104 px, and its text rectangle is 94 px
			// with a 5 px margin.
			int totalWidthPercentage = aItemRect.Width - iRowDataXOffset;
			
			int xItemPos = aItemRect.X + iRowDataXOffset;
			
			TableDataRowColumnCollection tableData = aRow.GetTableData();
			if (tableData != null)
			{
				for (int c = 0; c < tableData.Count; c++)
				{
                    // Data fields beyond the header's column count get no header, so they are not
                    // drawn and do not advance xItemPos.
                    ColumnHeader columnHeader = GetColumn(c);	
					if (columnHeader != null)
					{
						// calculate the rounded width for each columnagainst the available space
						double columnWidth = ((totalWidthPercentage / (double)100) * columnHeader.PercentageWidth);

						RectangleF itemTextRect = new RectangleF();
						itemTextRect.X = xItemPos + iXItemTextMargin;
						itemTextRect.Y = aItemRect.Y;
						itemTextRect.Width = (int)columnWidth - (iXItemTextMargin * 2);
						itemTextRect.Height = aItemRect.Height;
						
						TableDataRowColumn data = tableData[c];
						if (data != null)
						{
							if (data.Type == TableDataRowColumn.TableDataType.Text)
							{
								// Empty text is skipped, so nothing is drawn for it.
								if (data.Value.Length > 0)
								{
									// there is some data here to display
									Painting.DrawText(aGraphics, data.Value, ref itemTextRect, iFont, aColours.TextColour, columnHeader.TextAlign, true, iTextWrappingMode);
								}
							}
							else if (data.Type == TableDataRowColumn.TableDataType.Image)
							{
								// there is some data here to display as an image
								Bitmap image = Imaging.ImageLoader.Images.GetImage(data.Value, (int)itemTextRect.Width, (int)itemTextRect.Height);
								// the image may not have loaded so null is plausible
								if (image != null)
								{
									// The image keeps its own size and starts at the column's text
									// margin, centred on the row.
									Rectangle imageRect = new Rectangle();
									// align the image to the left of the data column
									imageRect.X = (int)itemTextRect.X;
									// center the image vertically in the row
									imageRect.Y = (aItemRect.Y + (RowHeight/2)) - (image.Height/2);
									imageRect.Width = image.Width;
									imageRect.Height = image.Height;
									Painting.TransparentBlt(aGraphics, image, imageRect, Painting.TransparentColour);
								}
							}
						}

						// Each column width is truncated, so a few pixels can stay unused at the
						// right. PaintHeader uses the same arithmetic, which keeps the labels
						// aligned with the data.
						xItemPos += (int)columnWidth;
					}
				}
			}
		}
		
		/// <summary>
		/// Puts a single list item into the graphics context. Override to provide special list painting
		/// </summary>
		protected virtual void PaintListRow(Graphics aGraphics, Rectangle aItemRect, bool aSelected, bool aAlternate, TableDataRow aRow, int aListPos)
		{
			// we can have selected or alt colours, depending on the status of the item
			ListViewItemColours colours = GetListViewItemColours(aSelected, aAlternate, aListPos);
			PaintListRowBackground(aGraphics, aItemRect, colours);
			PaintListRowData(aGraphics, aItemRect, colours, aRow);
		}
		
		protected ListViewItemColours GetListViewItemColours(bool aSelected, bool aAlternate, int aListPos)
		{
			bool reverse = false;
			// check if the item is displayed in odd columns, it will need to 
			// have its colours reversed to swap the colours smoothly
			int colPos = aListPos % ColumnCount;
			// In a grid, odd columns get reversed left-to-right gradients, so neighbouring cells
			// meet on the same end colour.
			if ((colPos % 2) > 0)
			{
				reverse = true;
			}
			
			if (aSelected == true)
			{
				return new ListViewItemColours(iTheme + ".Item.Selected", reverse);
			}
			else if (aAlternate == true)
			{
				return new ListViewItemColours(iTheme + ".Item.Alternate", reverse);
			}
			else
			{
				return new ListViewItemColours(iTheme + ".Item.Normal", reverse);
			}			
		}

        /// <summary>
        /// Forces a partial repaint of the list item
        /// </summary>
        protected void InvalidateItem(int itemPos)
        {
            // The repaint is skipped only when the item lies entirely under the header or entirely
            // below the control. An item partly under the header is still invalidated.
            Rectangle itemRect = GetItemRect(itemPos);
            // the header plus 1 margin border pixel define the top of the list and we can't draw on it
            // so check that this updated rect is fully off the header before informing the paint system about it
            if (itemRect.Bottom > HeaderHeight && itemRect.Top < Height)
            {
            	InvalidateRect(itemRect);
            }
        }
        
        /// <summary>
        /// Calculates the height of each row including margins
        /// </summary>
        private int CalculateItemHeight()
        {
            int textHeight = Zaltelio.UI.Drawing.Painting.CalculateMaximumTextHeight(iFont);
            // For example, 16 px of text with a 1 px margin gives an 18 px item.
            return textHeight + (iYItemTextMargin * 2);
        }

        /// <summary>
        /// Returns the position of the item that hit
        /// x and y are relative to the full list, not the cutdown visible part
        /// </summary>
        private int ItemHitTest(int x, int y)
        {
            // if the header is drawn on-screen, remove its height from the items we look at
            if (iDataSource != null)
            {
            	// Converts a control y into a content y. For example, with a 20 px header, an
            	// offset of 48 and 24 px rows, a tap at y = 30 becomes 10 + 48 = 58, which is row
            	// 2. Taps on the header or past the last item return -1.
            	y -= HeaderHeight;
            	if (y >= 0)
            	{
                    y += iScrollOffset;
                    
                    // calculate the item the hit is on
                    int rowPos = y / RowHeight;
                    int colPos = x / ColumnWidth;
                    // the final position is the row and the multiple of the number of items on each row
                    int itemPos = (rowPos * ColumnCount) + colPos;
                    if (itemPos >= 0 && itemPos < iDataSource.Count)
                    {
                        return itemPos;
                    }                    
            	}
            }
            
            return -1;
        }
		
		/// <summary>
		/// Returns the header column under the point, or -1. Column edges accumulate truncated
		/// widths measured across the full control width.
		/// </summary>
		private int HeaderHitTest(int aX, int aY)
		{
			// is the hit on the header?
			if (aY < HeaderHeight)
			{
				int totalWidthPercentage = 0;
				
				for (int c = 0; c < iHeader.Columns.Count; c++)
				{
                    ColumnHeader columnHeader = GetColumn(c);	
					if (columnHeader != null)
					{
						// calculate the rounded width for each columnagainst the available space
						double columnWidth = ((Width / (double)100) * columnHeader.PercentageWidth);
						
						// is the hit position contained in this column?
						if (aX >= totalWidthPercentage && aX < totalWidthPercentage + columnWidth)
						{
							return c;
						}
						
						totalWidthPercentage += (int)columnWidth; 
					}
				}
			}
			
			return -1;
		}
        
        /// <summary>
        /// Returns the rectangle representing the list item at position
        /// </summary>
        private Rectangle GetItemRect(int itemPos)
        {
        	// Items fill row by row. For example, with 3 columns, index 7 is row 2, column 1. Y is
        	// in control coordinates, so a scrolled item can sit under the header or have a
        	// negative Y.
        	int rowPos = itemPos / ColumnCount;
        	int colPos = itemPos % ColumnCount;
        	
        	Rectangle r = new Rectangle();
        	r.X = colPos * ColumnWidth;
        	r.Y = HeaderHeight + (RowHeight * rowPos) - iScrollOffset;
        	r.Width = ColumnWidth;
        	r.Height = RowHeight;
        	return r;
        }

		/// <summary>
		/// List can be scrolled down so that the last item is the last completely visible item, return this offset
		/// </summary>        
        private int GetMaxScrollOffset()
        {
            // The result is negative when the content is shorter than the body. Callers treat zero
            // or below as "no scrolling". For example, 10 rows of 24 px with a 200 px control and
            // a 20 px header gives 240 - 180 = 60.
            int totalHeight = ListRowCount * RowHeight;
            // the list is scrolled by top pixels, we only want the visible height, so remove the header height
            return totalHeight - (Height - HeaderHeight);
        }

        private void PaintHeader(Graphics graphics, Rectangle headerRect)
        {
        	// the header is a gradient across the width of the list
			Painting.GradientFill(graphics, headerRect, HeaderBackgroundColours, Painting.FillDirection.TopToBottom);
			
			// fill the header labels in
			int totalWidthPercentage = Width - iRowDataXOffset;
			
			// Labels start after the same indent that PaintListRowData applies, so they sit above
			// their data.
			int xItemPos = headerRect.X + iRowDataXOffset;
			
			for (int c = 0; c < iHeader.Columns.Count; c++)
			{
                ColumnHeader columnHeader = GetColumn(c);	
				if (columnHeader != null)
				{
					// calculate the rounded width for each columnagainst the available space
					double columnWidth = ((totalWidthPercentage / (double)100) * columnHeader.PercentageWidth);

					RectangleF columnHeaderRect = new RectangleF();
					columnHeaderRect.X = xItemPos + iXItemTextMargin;
					columnHeaderRect.Y = headerRect.Y;
					columnHeaderRect.Width = (int)columnWidth - (iXItemTextMargin * 2);
					columnHeaderRect.Height = headerRect.Height;
					
					Painting.DrawText(graphics, columnHeader.Text, ref columnHeaderRect, iHeader.Font, HeaderTextColour, columnHeader.TextAlign, true, iHeader.TextWrappingMode);

					xItemPos += (int)columnWidth;
				}
			}
        }
        
        private ColumnHeader GetColumn(int pos)
        {
        	if (pos >= 0 && pos < iHeader.Columns.Count)
        	{          		
            	return iHeader.Columns[pos];
            }
            
            return null;
        }
        
        /// <summary>
        /// Gets the height of the full visible list area in pixels
        /// </summary>
        private int GetFullVisibleHeight()
        {
        	return Height - HeaderHeight;
        }
        
		/// <summary>
		/// Only numeric and logical lists can be shown in more than one column.
		/// If a list contains multiple audit fields or table cell data then it can 
		/// only be displayed in one column
		/// </summary>        
        private bool CanShowMultipleColumns()
        {
            // Only the first row is inspected. An empty source always lays out as a single column.
            if (iDataSource != null)
            {
                if (iDataSource.Count > 0)
                {
                    // check how many fields are in the row
                    TableDataRow row = iDataSource[0];
                    if (row != null)
                    {
                        TableDataRowColumnCollection rowColumns = row.GetTableData();
                        if (rowColumns != null)
                        {
                            if (rowColumns.Count == 1)
                            {
                                // allow multiple columns if we only have one field
                                return true;
                            }
                        }                        
                    }
                }
            }
            
            return false;
        }
        
        private bool IsAlternate(int aItemPos)
        {
        	int rowPos = aItemPos / ColumnCount;
        	int colPos = aItemPos % ColumnCount;
        	
        	// Checkerboard pattern: an item is alternate when its row and column sum is odd. In
        	// one column this simply alternates rows. With 2 columns, indexes 1 and 2 are
        	// alternate and index 3 is not.
        	return ((rowPos + colPos) & 1) > 0;
        }
		
		/// <summary>
		/// Changes the font of the list data
		/// </summary>
		public override void SetListViewFonts(System.Drawing.Font aFont)
		{
			// The Font setter recomputes the row height, and the maximum offset depends on it.
			// CheckScrollOffset must therefore run after that and before Refresh paints.
			Font = aFont;
			CheckScrollOffset();
			Refresh();
			
            // cascade the font change to children
            base.SetListViewFonts(aFont);
		}

        /// <summary>
        /// x and y are the control's position in the target graphics. The back buffer uses local
        /// coordinates, so update-area checks add x and y back.
        /// </summary>
        protected override void OnPaint(System.Drawing.Graphics graphics, int x, int y)
        {
            // draw the items in an off-screen bitmap then overwrite the required part on-screen
            // this avoids bad visual artefacts caused by drawing text directly on the screen
            using (Bitmap backBuffer = new Bitmap(Width, Height))
            {
                using (Graphics backBufferDC = Graphics.FromImage(backBuffer))
                {
                	// clear the background first
                	Rectangle backgroundRect = new Rectangle(0, 0, Width, Height);
                    Zaltelio.UI.Drawing.Painting.GradientFill(backBufferDC, backgroundRect, BackgroundColours, Painting.FillDirection.LeftToRight);
                    
                    // draw the items, replacing the graphics context with the back buffer
                    if (iDataSource != null)
                    {
                        // Items are laid out top-down, so the loop stops at the first one below
                        // the control. Items scrolled wholly above the body are passed over.
                        for (int i = 0; i < iDataSource.Count; i++)
                        {
                            Rectangle itemRect = GetItemRect(i);
                            
                            // item is off the bottom of the screen, so don't draw it
                            if (itemRect.Y > Height)
                        	{
                        		break;
                        	}
                            // item is partially visible near the header
                        	if (itemRect.Bottom > HeaderHeight)
                        	{
	                            if (IsInUpdateArea(itemRect.X + x, itemRect.Y + y, itemRect.Width, itemRect.Height) == true)
	                            {
		                            // Null rows are skipped, leaving the background visible.
		                            TableDataRow row = iDataSource[i];
		                            if (row != null)
		                            {
		                                PaintListRow(backBufferDC, itemRect, row.Selected, IsAlternate(i), row, i);
		                            }
	                            }
	                        }
                        }
                    }
                    
                    // draw the header
                    Rectangle headerRect = new Rectangle(0, 0, Width, HeaderHeight);
                    // only paint the header when it has some height
                    if (headerRect.Height > 0)
                    {
                    	// The header is drawn after the items, so it overwrites rows scrolled
                    	// partly beneath it.
                    	if (IsInUpdateArea(headerRect.X + x, headerRect.Y + y, headerRect.Width, headerRect.Height) == true)
                    	{
                    		PaintHeader(backBufferDC, headerRect);
                    	}
                    }
                                
                    // update the on-screen graphics with the back buffer only for the updated area
                    Rectangle widgetRect = new Rectangle(x, y, Width, Height);
                    // Only here does the back buffer reach the screen, with the rounded corners
                    // and border applied.
                    Painting.CopyIntoRoundedRectangle(graphics, widgetRect, backBuffer, backBufferDC, iCornerArcSize, iFrameThickness, BorderColour);
                }
            }
        }

        protected override void OnLeftMouseDown(int x, int y)
        {
            // The base handler runs before the hit test and selection.
            base.OnLeftMouseDown(x, y);
            
            // did the user click on an item?
            int itemPos = ItemHitTest(x, y);
            if (itemPos >= 0)
            {              
            	PlayClickSound();
            	
                SelectItem(itemPos);
            }
        }

        /// <summary>
        /// A null row means the whole list changed, so everything is repainted. A non-null row with
        /// position -1 triggers no repaint.
        /// </summary>
        public void UpdateDisplay(int updateRowPos, TableDataRow updateRow)
        {
            if (updateRow != null)
            {
                if (updateRowPos != -1)
                {
					// we want to over-paint the changed line, so we only have to redraw that line
					InvalidateItem(updateRowPos);
                }
            }
            else
            {
            	// paint the whole list
				Invalidate();
            }
        }
        
        /// <summary>
        /// Checks if an item is visible on the screen and makes it visible if it isn't already. Returns true
        /// if the list has been scrolled. False if the item is already visible.
        /// </summary>
        public bool ScrollToItem(int aRowPos)
        {
            // The data source must be set. An index out of range returns false. Unlike
            // ScrollForSelectedItem, this scrolls by the exact overhang. For example, an item
            // whose top is at 10 below a 20 px header reduces the offset by 10.
            bool scrolled = false;
            
            if (aRowPos >= 0 && aRowPos < iDataSource.Count)
            {
                Rectangle itemRect = GetItemRect(aRowPos);

                // item is off the top of the screen
                if (itemRect.Top < HeaderHeight)
                {
                    // scroll to display the entire item the rect is rendered at the header height
                    iScrollOffset -= (HeaderHeight - itemRect.Top);
                    Refresh();
                    scrolled = true;
                }
                // item is off the bottom of the screen
                else if (itemRect.Bottom > Height)
                {
                    // scroll to display the entire item the rect is rendered at the header height
                    iScrollOffset += (itemRect.Bottom - Height);
                    Refresh();
                    scrolled = true;
                }
            }
            
            return scrolled;
        }
        
        public void CheckScrollOffset()
        {
            // Pulls the offset back into the range 0 to the maximum, for example after rows were
            // removed or the row height shrank. An offset already in range is left unchanged and
            // nothing is repainted.
            if (iScrollOffset > GetMaxScrollOffset())
            {
                iScrollOffset = 0 < GetMaxScrollOffset() ? GetMaxScrollOffset() : 0;
                Invalidate();
            }
        }
    }
}
