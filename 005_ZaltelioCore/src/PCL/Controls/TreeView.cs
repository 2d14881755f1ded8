using System;
using System.Drawing;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Events;
using Zaltelio.Data;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// Draws a scrollable tree of TreeDataItem rows, all of the same height. Rows are counted
	/// depth-first through visible items, descending only into expanded ones. Drawing, hit testing,
	/// selection lookup and scroll sizing all count rows the same way.
	/// </summary>
	public class TreeView : Panel
	{
		#region Public Member Variables

		public TreeDataCollection TreeItems
		{
			get { return iTreeItems; }
			set { iTreeItems = value; }
		}

		public Size IconSize
		{
			get { return iIconSize; }
			set
			{
				iIconSize = value;
				// Row height depends on icon size, so changing this recalculates the height and
				// the scroll limits.
				CalculateTreeItemHeight();
			}
		}

		public int ItemMargin
		{
			get { return iItemMargin; }
			set
			{
				iItemMargin = value;
				CalculateTreeItemHeight();
			}
		}

		public Drawing.Painting.Wrapping TextWrappingMode
		{
			get { return iTextWrappingMode; }
			set { iTextWrappingMode = value; }
		}

		public bool ShowIcons
		{
			get { return iShowIcons; }
			set { iShowIcons = value; }			
		}

		#endregion

		#region Public Member Functions

		/// <summary>
		/// TreeView Constructor.
		/// </summary>
		/// <param name="aScreen">Screen logistics used to find the size of icons used in the TreeView.</param>
		public TreeView(Devices.ScreenLogistics aScreen)
		{
			int iconSize = aScreen.ListIconSize;
			// Portrait screens start rows 3 pixels in, other orientations 5.
			int textStartLeft = aScreen.IsPortrait ? 3 : 5;
			int exCoToIconGap = 6;
			int iconToTextGap = 8;
            // Screens narrower than 480 pixels use tighter gaps between the expand/collapse image,
            // the icon and the text.
            if (aScreen.Width < 480)
            {
                exCoToIconGap = 3;
                iconToTextGap = 3;
            }

			iTheme				    = "TreeView";
			iScrollInfo			    = new ScrollInfo();
			iIconSize			    = new Size(iconSize, iconSize);	
			iTreeItems			    = new TreeDataCollection();
			iFont				    = FontFactory.DefaultFont;
			iItemMargin			    = 2;
			iTextWrappingMode	    = Drawing.Painting.Wrapping.Shrink;
			iShowIcons			    = true;

			iLeftStartOffset		= textStartLeft;
			iExpandCollapseToIconGap= exCoToIconGap;
			iIconToTextGap			= iconToTextGap;

			// Must run after the font, icon size and margin are set, because the row height comes
			// from all three.
			CalculateTreeItemHeight();
		}
		
        /// <summary>
        /// Scroll down by the specified number of items.
        /// </summary>
        /// <param name="itemCount"></param>
        public void ScrollDown(int itemCount)
        {
            // Item counts are turned into pixels, since ScrollInfo works in pixels. For example, 3
            // items at height 28 scroll 84.
            int itemHeight = itemCount * iTreeItemHeight;
            iScrollInfo.ScrollDown(itemHeight);
            Invalidate();
        }

        /// <summary>
        /// Scroll up by the specified number of items.
        /// </summary>
        /// <param name="itemCount"></param>
        public void ScrollUp(int itemCount)
        {
            int itemHeight = itemCount * iTreeItemHeight;
            iScrollInfo.ScrollUp(itemHeight);
            Invalidate();
        }

        /// <summary>
        /// Scroll down by a page.
        /// </summary>
        public void PageDown()
        {
            // Only fully visible rows make up a page, so a partly shown row at the bottom stays on
            // screen after PageDown.
            int itemCount = GetFullVisibleRowCount();
            ScrollDown(itemCount);
        }

        /// <summary>
        /// Scroll up by a page.
        /// </summary>
        public void PageUp()
        {
            int itemCount = GetFullVisibleRowCount();
            ScrollUp(itemCount);
        }

        /// <summary>
        /// Scroll to the start of the TreeView
        /// </summary>
        public void ScrollStart()
        {
            iScrollInfo.ScrollStart();
            Invalidate();
        }

        /// <summary>
        /// Scroll to the end of the TreeView.
        /// </summary>
        public void ScrollEnd()
        {
            iScrollInfo.ScrollEnd();
            Invalidate();
        }

        /// <summary>
        /// Refresh the height of the TreeView item list.
        /// </summary>
        public void RefreshScrollSizes()
        {
            CalculateScrollSizes();
        }

        /// <summary>
        /// Centre on the selected item in the TreeView.
        /// </summary>
        public void CentreOnSelected()
        {
            int iSelectedRowPos = 0;
            if(FindSelectedRowPos(iTreeItems, ref iSelectedRowPos))
            {
                // Places the middle of the selected row at the middle of the control. For row 10,
                // height 28 and control height 200, the offset is 280 + 14 - 100 = 194. Rows near
                // the top give a negative offset.
                int offsetY = iSelectedRowPos * iTreeItemHeight + iTreeItemHeight / 2 - Height / 2;
				iScrollInfo.Offset = new Point(0, offsetY);
            }
        }
		#endregion

		#region Private Member Functions
        /// <summary>
        /// Update the amount that we can scroll.
        /// </summary>
        private void CalculateScrollSizes()
        {
            int iItemCount = 0;
            GetVisibleItemCount(iTreeItems, ref iItemCount);
            // Content height minus control height. It is zero or negative when every visible row
            // fits.
            int iScrollYLimit = iItemCount * iTreeItemHeight - Height;
            iScrollInfo.MaxScrollSize = new Size(0, iScrollYLimit);
        }

		/// <summary>
		/// Calculate the height of a signle TreeView item.
		/// </summary>
		private void CalculateTreeItemHeight()
		{
			int maxTextHeight = Drawing.Painting.CalculateMaximumTextHeight(iFont);
			// The taller of the text and the icon, plus the margin above and below. With text 18,
			// icon 24 and margin 2, the height is 28.
			iTreeItemHeight = Math.Max(maxTextHeight, iIconSize.Height) + iItemMargin * 2;
			// Both of these use iTreeItemHeight, so they have to come after it is updated.
			iExpandCollapseImageSize = GetExpandCollapseImageSize();
            CalculateScrollSizes();
		}

		/// <summary>
		/// Get the size of the images displayed in the expand/collapse area.
		/// </summary>
		/// <returns></returns>
		private Size GetExpandCollapseImageSize()
		{
			TreeViewItemTheme iTvTheme			= new TreeViewItemTheme(iTheme, false);
			Size iImageSize						= new Size(0, 0);
			// Queried at the full control width and the row height. The result is the larger of
			// whatever the theme returns for each image.
			Bitmap iExpandedImage				= iTvTheme.GetExpandedImage(Width, iTreeItemHeight);
			Bitmap iCollapsedImage				= iTvTheme.GetCollapsedImage(Width, iTreeItemHeight);
			
			if( iExpandedImage != null )
			{
				if( iCollapsedImage != null )
				{	//  Get the larger of the two images.
					iImageSize.Width				= Math.Max(iExpandedImage.Width, iCollapsedImage.Width);
					iImageSize.Height				= Math.Max(iExpandedImage.Height, iCollapsedImage.Height);
				}
				else
				{	//  Expanded image only.
					iImageSize.Width				= iExpandedImage.Width;
					iImageSize.Height				= iExpandedImage.Height;
				}
			}
			else if( iCollapsedImage != null )
			{	//  Collapsed image only.
				iImageSize.Width				= iCollapsedImage.Width;
				iImageSize.Height				= iCollapsedImage.Height;
			}
			
			return iImageSize;
		}

		/// <summary>
		/// Draws the set of tree items at the specified offset.
		/// </summary>
		/// <param name="graphics">The graphics buffer in which to draw the tree items.</param>
		/// <param name="x">X offset at which to begin drawing the first item.</param>
		/// <param name="y">Y offset at which to begin drawing the first item.</param>
		private void DrawTreeItems(Graphics graphics, int x, int y)
		{
			bool lastItem					= false;
			int iItemsDrawn					= 0;
			for(int i = 0; i < iTreeItems.Count; i++)
			{
				if( i == iTreeItems.Count - 1 )
				{
					lastItem				= true;
				}
				TreeDataItem data			= (TreeDataItem)iTreeItems[i];
				if( data != null )
				{
					// The scroll offset is applied once here. Each row is then placed from the
					// shared itemsDrawn counter, so rows scrolled above the top get negative Y.
					DrawTreeItem(graphics, x, y - iScrollInfo.Offset.Y, 0, data, true, lastItem, ref iItemsDrawn);
				}
			}
		}

		/// <summary>
		/// Draw a single tree item in the specified area of the graphics buffer. 
		/// </summary>
		/// <param name="graphics">The graphics buffer in which to draw the tree item.</param>
		/// <param name="x">X offset of the tree item.</param>
		/// <param name="y">Y offset of the tree item.</param>
		/// <param name="subLevel">The sub-level of the tree item.</param>
		/// <param name="item">The tree data item containing the information about the tree item to be displayed.</param>
		/// <param name="topLevel">Set to true if this tree item is a top-level item.</param>
		/// <param name="bottomOfGroup">Set to true if this tree item is the last item in its group.</param>
		/// <param name="itemsDrawn">The total number of top-level tree items drawn.</param>
		private void DrawTreeItem(Graphics graphics, int x, int y, int subLevel, TreeDataItem item, bool topLevel, bool bottomOfGroup, ref int itemsDrawn)
		{
			// Hidden items take no row, and their sub-items are never drawn.
			if (item.Visible)
			{
				TreeViewItemTheme iTreeTheme		= new TreeViewItemTheme(iTheme, item.Selected);
				
				Rectangle itemRect;
				itemRect							= new Rectangle();
				// Each sub-level indents by one expand/collapse column plus its gap. At level 2
				// with image width 16, gap 6 and start offset 3, X is 2*22 + 3 = 47.
				itemRect.X							= x + (subLevel * (iExpandCollapseImageSize.Width + iExpandCollapseToIconGap)) + iLeftStartOffset;
				itemRect.Y							= y + (itemsDrawn * iTreeItemHeight);
				itemRect.Width						= Width - ((subLevel * (iExpandCollapseImageSize.Width + iExpandCollapseToIconGap)) + iLeftStartOffset);
				itemRect.Height						= iTreeItemHeight;
				// Rectangle to fill the full width of the control for the background.
				Rectangle bgFillRect						= new Rectangle(x, itemRect.Y, Width, itemRect.Height);

				UI.Drawing.Painting.GradientFill(graphics, bgFillRect, iTreeTheme.BackgroundColours, Drawing.Painting.FillDirection.LeftToRight);

				if( item.Expandable )
				{
					DrawTreeItemExpandCollapseImage(graphics, itemRect, item.Expanded, iTreeTheme);
				}

				if( iShowIcons )
				{
					DrawTreeItemIcon(graphics, itemRect, item.GetIcon(iIconSize.Width, iIconSize.Height));
				}

				DrawTreeItemText(graphics, itemRect, item.DisplayText, iTreeTheme);
				// itemsDrawn is passed by reference through the recursion, so sub-items are
				// stacked directly under their parent.
				itemsDrawn						= itemsDrawn + 1;
				// Children are only drawn when the item is both expandable and expanded.
				if( item.Expandable && item.Expanded )
				{
					DrawTreeItemSubItems(graphics, x, y, ++subLevel, item, ref itemsDrawn);
				}
			}
		}

		/// <summary>
		/// Draw the expand or collapse image for a tree item.
		/// </summary>
		/// <param name="graphics">The graphics buffer in which to draw the expand or collapse image.</param>
		/// <param name="itemRect">Location of the tree item.</param>
		/// <param name="expanded">True if the tree item has been expanded.</param>
		/// <param name="itemTheme">The theme data for this tree item.</param>
		private void DrawTreeItemExpandCollapseImage(Graphics graphics, Rectangle itemRect, bool expanded, TreeViewItemTheme itemTheme)
		{
			Bitmap expandCollapseImage			= null;
			if( expanded )
			{
				expandCollapseImage				= itemTheme.GetExpandedImage(iExpandCollapseImageSize.Width, iExpandCollapseImageSize.Height);
			}
			else
			{
				expandCollapseImage				= itemTheme.GetCollapsedImage(iExpandCollapseImageSize.Width, iExpandCollapseImageSize.Height);
			}
			
			if( expandCollapseImage != null )
			{
				Rectangle ecImageRect;
				ecImageRect						= new Rectangle();
				ecImageRect.X					= itemRect.X;
				// The image is centred vertically in the row using integer halves.
				ecImageRect.Y					= itemRect.Y + (itemRect.Height / 2) - (expandCollapseImage.Height / 2);
				ecImageRect.Width				= expandCollapseImage.Width;
				ecImageRect.Height				= expandCollapseImage.Height;
				
				UI.Drawing.Painting.TransparentBlt(graphics, expandCollapseImage, ecImageRect, UI.Drawing.Painting.TransparentColour);
			}
		}

		/// <summary>
		/// Draw the tree item icon.
		/// </summary>
		/// <param name="graphics">The graphics buffer in which to draw the icon.</param>
		/// <param name="itemRect">Location of the tree item.</param>
		/// <param name="icon">The icon to draw.</param>
		private void DrawTreeItemIcon(Graphics graphics, Rectangle itemRect, Bitmap icon)
		{
			if( icon != null )
			{
				Rectangle iconRect;
				iconRect						= new Rectangle();
				// The expand/collapse column is reserved even for rows that are not expandable, so
				// icons line up among siblings.
				iconRect.X						= itemRect.X + iExpandCollapseImageSize.Width + iExpandCollapseToIconGap;
				iconRect.Y						= itemRect.Y + (itemRect.Height / 2) - (icon.Height / 2);
				iconRect.Width					= icon.Width;
				iconRect.Height					= icon.Height;
				
				UI.Drawing.Painting.TransparentBlt(graphics, icon, iconRect, UI.Drawing.Painting.TransparentColour);
			}
		}

		/// <summary>
		/// Draw the text for the tree item.
		/// </summary>
		/// <param name="graphics">The graphics buffer to draw the text to.</param>
		/// <param name="itemRect">The location of the tree item.</param>
		/// <param name="text">The tree item text to draw.</param>
		/// <param name="itemTheme">The theme data for this tree item.</param>
		private void DrawTreeItemText(Graphics graphics, Rectangle itemRect, string text, TreeViewItemTheme itemTheme)
		{
			// The text must not be null. Empty text draws nothing.
			if( text.Length > 0 )
			{
				RectangleF textRect;
				textRect						= new RectangleF();
				if (iShowIcons)
				{
					// Text sits after the expand/collapse column and its gap, then the icon and
					// the icon-to-text gap. Without icons, only the icon-to-text gap follows the
					// column.
					textRect.X					= itemRect.X + iExpandCollapseImageSize.Width + iExpandCollapseToIconGap + iIconSize.Width + iIconToTextGap;
				}
				else
				{
					textRect.X					= itemRect.X + iExpandCollapseImageSize.Width + iIconToTextGap;
				}
				textRect.Y						= itemRect.Y;
                //  Max X is that of the control
                textRect.Width                  = itemRect.Right - textRect.X;
				textRect.Height					= itemRect.Height;
				
				UI.Drawing.Painting.DrawText(graphics, text, ref textRect, iFont, itemTheme.TextColour, UI.Drawing.Painting.Alignment.Left, true, iTextWrappingMode);
			}
		}

		/// <summary>
		/// Draw a group of tree items.
		/// </summary>
		/// <param name="graphics">The graphics buffer in which to draw the items.</param>
		/// <param name="x">X offset to begin the first tree item at.</param>
		/// <param name="y">Y offset at which to begin the first tree item at.</param>
		/// <param name="subLevel">The sub-level at which the tree items are to be drawn.</param>
		/// <param name="item">The tree item to display the sub-items for.</param>
		/// <param name="itemsDrawn">The number of total visble tree items that will be drawn.</param>
		private void DrawTreeItemSubItems(Graphics graphics, int x, int y, int subLevel, TreeDataItem item, ref int itemsDrawn)
		{
			bool lastItem					= false;
			for(int i = 0; i < item.SubItems.Count; i++)
			{
				if( i == item.SubItems.Count - 1 )
				{
					lastItem				= true;
				}
				TreeDataItem data			= (TreeDataItem)item.SubItems[i];
				if( data != null )
				{
					DrawTreeItem(graphics, x, y, subLevel, data, false, lastItem, ref itemsDrawn);
				}
			}
		}

		/// <summary>
		/// Handle tree item clicks.
		/// </summary>
		/// <param name="x">The X co-ordinate of the mouse on receiving the click.</param>
		/// <param name="y">The Y co-ordinate of the mouse on receiving the click.</param>
		private void LeftMouseButtonDown(int x, int y)
		{
			// Converts the touch Y into an absolute row index. For y 50, offset 30 and height 28,
			// (50+30)/28 = 2, the third row in the list.
			int currentRowPos				= (y + iScrollInfo.Offset.Y) / iTreeItemHeight;
			int subLevel					= 0;
			int rowCounter					= 0;
		    TreeDataItem item               = null;
		    
		    item                            = FindItem(iTreeItems, currentRowPos, ref rowCounter, ref subLevel);
		    		    
			if (item != null)
			{
			    bool containedExpandedItems = false;
			    
				PlayClickSound();
				if (item.Expandable)
				{
				    item.Expanded = !item.Expanded;
                    // The expand state is toggled before recalculating the limits, so the new row
                    // count is used.
                    CalculateScrollSizes();
				    containedExpandedItems = true;
				}
				if (!item.Selected)
				{
				    // Only one item is kept selected: all others are cleared before this one is
				    // set.
				    iTreeItems.DeselectAll();
					item.Selected = true;
					
					//  Check if the selected item is on the screen.
                    int iSelectedItemTop = ((currentRowPos * iTreeItemHeight) - iScrollInfo.Offset.Y);
				    int iSelectedItemBottom = iSelectedItemTop + iTreeItemHeight;
				    
				    if (iSelectedItemTop < 0)
				    {
				        //  Item is above the screen
				        ScrollUp(1);
				        // ScrollUp and ScrollDown invalidate themselves, so no extra Invalidate is
				        // needed on these paths. Each moves only one row.
				        return;
				    }
				    else if (iSelectedItemBottom > Height)
				    {
				        //  Item is below the screen.
				        ScrollDown(1);
				        return;
				    }

				    Invalidate();
				}
				else if (containedExpandedItems)
				{
				    //  Update expanded/collapsed items
				    Invalidate();
				}
			}
		}


		/// <summary>
		/// Finds the tree data item at the specified row position in this tree view.
		/// </summary>
		/// <param name="treeItems">The collection of root level TreeDataItems to be used when finding the tree item at the specified position.</param>
		/// <param name="row">The row number at which to find a tree item.</param>
		/// <param name="currentRowPos">The current row position during the search.</param>
		/// <param name="subLevel">The subl-level that the item is to be found at.</param>
		private TreeDataItem FindItem(TreeDataCollection treeItems, int row, ref int currentRowPos, ref int subLevel)
		{
			for(int i = 0; i < treeItems.Count; i++)
			{
				TreeDataItem item			= (TreeDataItem)treeItems[i];
				if (item != null && item.Visible)
				{
                    if (currentRowPos == row)
                    {
                        //  Found it.
                        return item;
                    }   
                    // Every visible item takes one row before its children are counted. This must
                    // match GetVisibleItemCount and the draw order.
                    currentRowPos++;
                    if (item.Expanded)
                    {
					    //  Must be a node, check if we're in it
						subLevel++;
						TreeDataItem childItem	= FindItem(item.SubItems, row, ref currentRowPos, ref subLevel);
						if( childItem != null )
						{
							return childItem;
						}
						// Undoes the level increase when the row was not found among this item's
						// children.
						subLevel--;
				    }
				}
			}
			return null;
		}

		/// <summary>
		/// Find the row pos of a selected item in the tree item collection.
		/// </summary>
		/// <param name="items">The collection to search for the selected item in.</param>
		/// <param name="rowPos">The row pos to find the selected item at.</param>
		/// <returns>True if the selected item was found, false otherwise.</returns>
		private bool FindSelectedRowPos(TreeDataCollection items, ref int rowPos)
		{
			for(int i = 0; i < items.Count; i++)
			{
				TreeDataItem item			= (TreeDataItem)items[i];
				if (item != null && item.Visible)
				{
					if (item.Selected)
					{
						return true;
					}
					// rowPos ends at the selected item's zero-based row. It counts only rows that
					// come before it.
					rowPos						= rowPos + 1;
					if (item.Expanded)
					{
						if( FindSelectedRowPos(item.SubItems, ref rowPos) )
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Find the number of visible items in the tree.
		/// </summary>
        /// <param name="items">The items to find the number of visible items in.</param>
		/// <param name="count">The current visible item count.</param>
		private void GetVisibleItemCount(TreeDataCollection items, ref int count)
		{
			for (int i = 0; i < items.Count; i++)
			{
				TreeDataItem item			= (TreeDataItem)items[i];
				if (item != null && item.Visible)
				{
				    count++;
					if (item.Expanded)
					{
						GetVisibleItemCount(item.SubItems, ref count);
					}
				}
			}
		}

		/// <summary>
		/// Get the number of tree item rows that can be displayed fully inside this TreeView.
		/// </summary>
		/// <returns>The number of full rows that can be displayed inside this TreeView.</returns>
		private int GetFullVisibleRowCount()
		{
			// Integer division drops a partly visible last row. A height of 200 with 28-pixel rows
			// gives 7.
			return Height / iTreeItemHeight;
		}
		#endregion

		#region Overrides
        /// <summary>
        /// Set the font of the TreeView.
        /// </summary>
        /// <param name="aFont"></param>
        public override void SetListViewFonts(Font aFont)
        {
            iFont = aFont;
            // The font changes the text height, and so the row height and scroll limits.
            CalculateTreeItemHeight();

            base.SetListViewFonts(aFont);
        }

        /// <summary>
		/// Paint the UI onto a buffer.
		/// </summary>
		/// <param name="graphics">The graphics buffer onto which to paint the UI.</param>
		/// <param name="x">The left corner of the buffer into which to paint the UI.</param>
		/// <param name="y">The top corner of the buffer into which to paint the UI.</param>
		protected override void OnPaint(Graphics graphics, int x, int y)
		{
			// Rows are drawn into a buffer the size of the control. Rows scrolled partly out of
			// view are cut at its edges before it is copied into the rounded frame.
			using (Bitmap paintBuffer = new Bitmap(Width, Height))
			{
                using (Graphics paintBufferGraphics = Graphics.FromImage(paintBuffer))
                {
                    Rectangle fillRect = new Rectangle(0, 0, Width, Height);
                    UI.Drawing.Painting.GradientFill(paintBufferGraphics, fillRect, BackgroundColours, Drawing.Painting.FillDirection.LeftToRight);

                    DrawTreeItems(paintBufferGraphics, 0, 0);

                    Rectangle paintBounds = new Rectangle(x, y, Width, Height);
                    UI.Drawing.Painting.CopyIntoRoundedRectangle(graphics, paintBounds, paintBuffer, paintBufferGraphics, CornerArcSize, FrameThickness, BorderColour);
                }
			}
		}
		 
		/// <summary>
        /// Perform actions when our theme changes.
		/// </summary>
		protected override void OnThemeChanged()
		{
			base.OnThemeChanged();

            // The expand/collapse images come from the theme, so their reserved column width is
            // re-read here.
            iExpandCollapseImageSize    = GetExpandCollapseImageSize();
        }

        /// <summary>
        /// Left mouse button down handler.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        protected override void OnLeftMouseDown(int x, int y)
        {
            base.OnLeftMouseDown(x, y);

            LeftMouseButtonDown(x, y);
        }
		#endregion

		#region Private Member Variables
		private TreeDataCollection iTreeItems;
		private ScrollInfo iScrollInfo;
		private Size iIconSize;
		private Size iExpandCollapseImageSize;
		private Font iFont;
		private int iItemMargin;
		private Drawing.Painting.Wrapping iTextWrappingMode;
		private int iTreeItemHeight;
		private bool iShowIcons;
		private int iLeftStartOffset;
		private int iExpandCollapseToIconGap;
		private int iIconToTextGap;
		#endregion
	}
}
