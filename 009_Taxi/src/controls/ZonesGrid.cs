using System;
using System.Drawing;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Data;
using Zaltelio.UI.Theming;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.UI.Controls
{
  /// <summary>
  /// Scrollable grid of zones, filled row by row with ColumnCount cells per row. Each cell shows
  /// number and name above and GetGridData below. Scrolling, paging and ScrollToItem need
  /// DataSource to be set.
  /// </summary>
  public class ZonesGrid : Panel, IDataSourceDisplay
  {
    // Data source displayed by the list box.
    private ZoneDataSource iDataSource;

    // The object responsible for drawing the text in each item.
    private Font iFont;

    // The spacing (in screen pixels) to pad the lefts and rights of text.
    private int iPadding;

    // Number of columns in grid of zone data.
    private int iColumnCount;

    // Y-offset of the visible area within the overall grid, in pixels.
    private int iScrollOffset;

    // Height of an item in pixels.
    private int iItemHeight;

    #region Properties
    /// <summary>
    /// Gets or sets the data source that will feed items to this list box.
    /// </summary>
    public ZoneDataSource DataSource
    {
      get { return iDataSource; }
      set { iDataSource = value; }
    }

    /// <summary>
    /// Gets or sets the font to use for drawing the text of each item.
    /// </summary>
    public Font Font
    {
      get { return iFont; }
      set
      {
        iFont = value;
        CalculateItemHeight();
      }
    }

    /// <summary>
    /// Gets or sets the white space padding added to each item.
    /// </summary>
    public int Padding
    {
      get { return iPadding; }
      set
      {
        iPadding = value;
        CalculateItemHeight();
      }
    }

    /// <summary>
    /// Gets or sets the number of columns of data to show.
    /// </summary>
    public int ColumnCount
    {
      get { return iColumnCount; }
      set { iColumnCount = value; }
    }

    /// <summary>
    /// Height of each row of data, in pixels.
    /// </summary>
    public int RowHeight
    {
      get { return iItemHeight; }
    }

    public int ColumnWidth
    {
      // Integer division: 320 pixels over 3 columns gives 106, leaving 2 pixels unused at the
      // right. ColumnCount must not be zero.
      get { return Width / iColumnCount; }
    }
    #endregion Properties

    #region Construction
    public ZonesGrid()
    {
      iTheme = "ZonesGrid";

      iDataSource = null;

      iFont = FontFactory.CreateFont(16, FontStyle.Regular);
      iPadding = 3;
      iColumnCount = 3;
      iScrollOffset = 0;

      // RowHeight depends on font and padding, so it is computed after both are set.
      CalculateItemHeight();
    }

    #endregion Construction

    #region Public Methods

    /// <summary>
    /// Move down, scroll upwards if more items exist.
    /// </summary>
    /// <param name="aItemCount"></param>
    /// <returns>True, if down is actioned succesfully.</returns>
    public bool ScrollDown(int aItemCount)
    {
      // At the bottom this wraps back to the top, so it returns true whenever the content is
      // taller than the control.
      int maxScrollOffset = GetMaxScrollOffset();

      if (maxScrollOffset > 0)
      {
        if (iScrollOffset < maxScrollOffset)
        {
          // Moves by whole rows, clamped at the bottom.
          iScrollOffset += aItemCount * RowHeight;
          if (iScrollOffset > maxScrollOffset)
          {
            iScrollOffset = maxScrollOffset;
          }

          Invalidate();
          return true;
        }
        else
        {
          ScrollStart(); 
          return true; 
        }
      }

      return false;
    }

    /// <summary>
    /// Move up, scroll downwards as far as data list, then return to top.
    /// </summary>
    /// <param name="aItemCount"></param>
    /// <returns>True, if up is actioned succesfully.</returns>
    public bool ScrollUp(int aItemCount)
    {
      // At the top this wraps to the bottom. It returns true even when the content fits and
      // nothing moves.
      if (iScrollOffset > 0)
      {
        // Clamped at the top.
        iScrollOffset -= aItemCount * RowHeight;
        if (iScrollOffset < 0)
        {
          iScrollOffset = 0;
        }

        Invalidate();
        return true; 
      }
      else
      {
        // Go back to bottom of list
        ScrollEnd(); 
      }

      return true;
    }

    /// <summary>
    /// Scroll data to the start of the zones grid
    /// </summary>
    public void ScrollStart()
    {
      // Count rows is at least the number of grid rows, so any offset above zero reaches the top.
      int totalItemsCount = iDataSource.Count;
      // Scroll up in order to move to the top of the list.
      ScrollUp(totalItemsCount);
    }

    /// <summary>
    /// Scroll data to the end of the zones grid
    /// </summary>
    public void ScrollEnd()
    {
      // Count rows always reaches the bottom, where the offset is clamped.
      int totalItemsCount = iDataSource.Count;
      // Scroll down in order to move to the end of the data.
      ScrollDown(totalItemsCount);
    }

    /// <summary>
    /// Page up through the available zones, filling the grid.
    /// </summary>
    public void PageUp()
    {
      // Pages by whole visible rows; a partly visible row is not counted.
      int pagingItems = GetFullVisibleRowCount();
      ScrollUp(pagingItems);
    }

    /// <summary>  
    /// Page down through the available zones, filling the grid. </summary>
    public void PageDown()
    {
      int pagingItems = GetFullVisibleRowCount();
      ScrollDown(pagingItems);
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// Max scroll down offset.
    /// </summary>
    /// <returns></returns>
    private int GetMaxScrollOffset()
    {
      // Rows are rounded up: 10 zones in 3 columns need 4 rows. With RowHeight 44 and Height 150
      // that gives 176 - 150 = 26. Zero or less means everything fits.
      int rowsRequired = (iDataSource.Count + iColumnCount - 1) / iColumnCount;
      int maxScrollOffset = rowsRequired * RowHeight;
      // Subtract height of visible client area.
      return maxScrollOffset - Height;
    }

    /// <summary>
    /// Based on the current row unit height and combined height of the ZonesGrid determine the
    /// number of fully visible rows that can be displayed
    /// </summary>
    /// <returns>Number of fully visible rows</returns>
    private int GetFullVisibleRowCount()
    {
      // RowHeight must not be zero.
      return Height / RowHeight;
    }

    /// <summary>
    /// Set ItemHeight property based on current settings of Font and Padding properties.
    /// </summary>
    private void CalculateItemHeight()
    {
      // Skipped while layout is suspended; OnLayoutResumed recomputes it.
      if (!LayoutSuspended)
      {
        int textHeight = Painting.CalculateMaximumTextHeight(iFont);
        // Two text lines plus four paddings: text 16 high with padding 3 gives 44.
        iItemHeight = textHeight * 2 + iPadding * 4;
      }
    }

    /// <summary>
    /// Get area of client area occupied by an item.
    /// </summary>
    /// <param name="aZone">Zero-based index of item to query.</param>
    /// <returns>Area occupied by item.</returns>
    private Rectangle GetZoneArea(int aZone)
    {
      // Calculate item vertical position.
      int itemPos = aZone / iColumnCount;
      int itemColumnPos = aZone % iColumnCount;

      return new Rectangle()
      {
        X = itemColumnPos * ColumnWidth,
        Y = (itemPos * RowHeight) - iScrollOffset,
        Width = ColumnWidth,
        Height = RowHeight
      };
    }

    /// <summary>
    /// Draw grid lines to frame Zone items.
    /// </summary>
    /// <param name="aGraphics">Graphics object to draw onto.</param>
    private void DrawGridLines(Graphics aGraphics)
    {
      // Draw grid lines between the columns and rows.
      using (Pen borderPen = new Pen(BorderColour, FrameThickness))
      {
        int linePos;

        for (int i = 1; i < iColumnCount; i++)
        {
          linePos = i * ColumnWidth;
          aGraphics.DrawLine(borderPen, linePos, 0, linePos, Height); 
        }

        int maxScrollRows = GetFullVisibleRowCount();
        // Position of the first horizontal line in the view. RowHeight 44 and offset 50 give 38.
        // Offset 0 gives 44, so no line is drawn at the top edge. Row lines move with the scroll;
        // column lines do not.
        int firstLine = RowHeight - ((iScrollOffset + RowHeight) % RowHeight);

        for (int row = 0; row < maxScrollRows; row++)
        {
          int linePosY = firstLine + (row * RowHeight);
          aGraphics.DrawLine(borderPen, 0, linePosY, Width, linePosY); 
        }
      }
    }

    /// <summary>
    /// Paint the area of each zone like a cab, with two squares; upper square contains zone
    /// number and name, the lower square contains zone spaces information.
    /// </summary>
    /// <param name="aGraphics">Graphics object to paint data onto</param>
    /// <param name="aRect">Rectangle describing area available for painting</param>
    /// <param name="aSelected">if true; the zone is marked as selected (different painting)</param>
    /// <param name="aZone">Zone row</param>
    private void PaintZone(Graphics aGraphics, Rectangle aRect, bool aSelected, ZoneDataRow aZone)
    {
      // Colours are read from the theme again for every cell painted.
      GridItemColours itemColours = GetGridItemColours(aSelected);

      // Occupy first half
      Rectangle infoRect = new Rectangle()
      {
        X = aRect.X,
        Y = aRect.Y,
        Width = aRect.Width,
        Height = aRect.Height / 2,
      };

      Painting.GradientFill(aGraphics, infoRect, itemColours.ZoneBackgroundColours, FillDirection.Vertical);

      // Occupy second half
      Rectangle infoSpacesRect = new Rectangle()
      {
        X = aRect.X,
        Y = aRect.Y + (aRect.Height / 2),
        Width = aRect.Width,
        Height = aRect.Height / 2,
      };

      Painting.GradientFill(aGraphics, infoSpacesRect, itemColours.InfoBackgroundColours, FillDirection.Vertical);

      // Need to find appropriate height for last two rows (first & last)
      int rowTextHeight = (RowHeight - (iPadding * 3)) / 2;

      // Overall available width --> width padding (2)
      int overallTextWidth = aRect.Width - (iPadding * 2);

      // Zone number and name..
      string zoneNameText = string.Format("{0:000} {1}", aZone.Number, aZone.Name);
     
      // Each text row is (RowHeight - 3 paddings) / 2 high: RowHeight 44 and padding 3 give 17.
      // The number is zero-padded to three digits, so zone 7 shows as 007.
      RectangleF texRect = new RectangleF()
      {
        X = aRect.X + iPadding,
        Y = aRect.Y + iPadding,
        Width = overallTextWidth,
        Height = rowTextHeight,
      };

      Painting.DrawText(aGraphics, zoneNameText, ref texRect, iFont, itemColours.ZoneTextColour, Alignment.Left, true, Wrapping.EllipsisWord);

      // Zone info
      RectangleF texSpacesRect = new RectangleF()
      {
        X = aRect.X + iPadding,
        Y = aRect.Y + (iPadding * 2) + rowTextHeight,
        Width = overallTextWidth,
        Height = rowTextHeight,
      };

      // The lower text row starts one more padding below the upper one.
      Painting.DrawText(aGraphics, aZone.GetGridData(), ref texSpacesRect, iFont, itemColours.InfoTextColour, Alignment.Centre, true, Wrapping.EllipsisWord);
    }
 
    /// <summary>
    /// Make sure a item at a given row position is invalidated (eg: repainted)
    /// </summary>
    /// <param name="aUpdateRowPos"></param>
    private void InvalidateItem(int aUpdateRowPos)
    {
      Rectangle itemArea = GetZoneArea(aUpdateRowPos);
      InvalidateRect(itemArea);
    }

    /// <summary>
    /// Based on current theme name, return a initialised GridItemColours object.
    /// </summary>
    /// <param name="aSelected"></param>
    /// <returns></returns>
    private GridItemColours GetGridItemColours(bool aSelected)
    {
      if (aSelected)
      {
        return new GridItemColours(iTheme + ".Item.Selected");
      }
      else
      {
        return new GridItemColours(iTheme + ".Item.Normal");
      }
    }

    /// <summary>
    /// Returns index of item that occupies given co-ordinates.
    /// </summary>
    /// <param name="aX">X co-ordinate, relative to top-left of whole screen.</param>
    /// <param name="aY">Y co-ordinate.</param>
    /// <returns>Zero-based index of item at specified ordinates, or -1 if no item at co-ordinates.</returns>
    private int ItemHitTest(int aX, int aY)
    {
      // Points above the grid are rejected. Adding the scroll offset turns a view position into a
      // grid position.
      if ((iDataSource != null) && (aY >= 0))
      {
        aY += iScrollOffset;
        int itemY = aY / RowHeight;
        int itemX = aX / ColumnWidth;
        int hitTestPos = itemY * iColumnCount + itemX;

        // Also rejects empty cells after the last zone in the final row.
        if (hitTestPos >= 0 && hitTestPos < iDataSource.Count)
        {
          return hitTestPos;
        }
      }

      return -1;
    }

    /// <summary>
    /// Set item at specified index as the selected item.
    /// </summary>
    /// <param name="aItem">Zero-based index of item to select.</param>
    private void SelectItem(int aItem)
    {
      // The previous selection is cleared first so its cell paints as unselected.
      int lastSelectedItemPos = iDataSource.SelectedItemPos;

      if (lastSelectedItemPos >= 0)
      {
        iDataSource.SelectItem(lastSelectedItemPos, false);
      }

      iDataSource.SelectItem(aItem, true);

      // A scroll repaints the whole grid; otherwise only the old and new cells are repainted.
      if (!ScrollForSelectedItem(aItem))
      {
        InvalidateItem(lastSelectedItemPos);
        InvalidateItem(aItem);
      }
    }

    /// <summary>
    /// Scroll a single down/up in order to ensure a given item is always fully visible 
    /// on the ZonesGrid control.
    /// </summary>
    private bool ScrollForSelectedItem(int aItemPos)
    {
      // Moves at most one row per call, so an item further out of view needs repeated calls.
      Rectangle itemArea = GetZoneArea(aItemPos);

      // updating our scroll offset if this height is not currently viewable
      if (itemArea.Top < 0)
      {
        // force a single up
        return ScrollUp(1);
      }
      else if (itemArea.Bottom > Height)
      {
        // force a single down
        return ScrollDown(1);
      }

      return false;
    }
    #endregion Private Methods

    #region Overrides
    /// <summary>
    /// Called when layout suspended state is cleared by container control.
    /// </summary>
    protected override void OnLayoutResumed()
    {
      base.OnLayoutResumed();
      CalculateItemHeight();
    }

    /// <summary>
    /// Called to draw the visual representation of the control.
    /// </summary>
    /// <param name="graphics">Graphics object for control.</param>
    /// <param name="x">X co-ordinate of control top-left on screen.</param>
    /// <param name="y">Y co-ordinate of control top-left on screen.</param>
    protected override void OnPaint(Graphics graphics, int x, int y)
    {
      // Drawn off screen and copied in one step, so the rounded frame clips both zones and grid
      // lines.
      using (Bitmap offScreen = new Bitmap(Width, Height))
      {
        using (Graphics offScreenGraphics = Graphics.FromImage(offScreen))
        {
          // Background.
          Rectangle clientRect = new Rectangle(0, 0, Width, Height);
          Painting.GradientFill(offScreenGraphics, clientRect, BackgroundColours, FillDirection.Diagonal);

          if (iDataSource != null)
          {
            for (int i = 0; i < iDataSource.Count; i++)
            {
              // Check whether item is within update area..
              Rectangle itemArea = GetZoneArea(i);

              // Early out if row outside of client area
              if (itemArea.Y > Height)
              {
                // Zones are ordered by row, so once one starts below the view all later ones do
                // too.
                break;
              }

              // IsInUpdateArea takes screen co-ordinates, hence the x and y offsets. Cells fully
              // above the view are skipped.
              if (itemArea.Bottom > 0 && IsInUpdateArea(itemArea.X + x, itemArea.Y + y, itemArea.Width, itemArea.Height))
              {
                ZoneDataRow row = iDataSource[i];

                if (row != null)
                {
                  PaintZone(offScreenGraphics, itemArea, row.Selected, row);
                }
              }
            }
          }
          // Grid lines are drawn after the zones so they lie on top of the fills.
          DrawGridLines(offScreenGraphics);

          // Now copy from offscreen to on-screen.
          Rectangle destRect = new Rectangle(x, y, Width, Height);
          Painting.CopyIntoRoundedRectangle(graphics, destRect, offScreen, offScreenGraphics, 
            CornerArcSize, FrameThickness, BorderColour);
        }
      }
    }

    /// <summary>
    /// Called when left mouse button pressed.
    /// </summary>
    /// <param name="x">X co-ordinate for mouse down, relative to top-left of whole screen.</param>
    /// <param name="y">Y co-ordinate for mouse down, relative to top-left of whole screen.</param>
    protected override void OnLeftMouseDown(int x, int y)
    {
      base.OnLeftMouseDown(x, y);

      // Check whether on item..

      int itemPos = ItemHitTest(x, y);

      if (itemPos >= 0)
      {
        PlayClickSound();
        SelectItem(itemPos);
      }
    }
    #endregion Overrides

    #region IDataSourceDisplay

    /// <summary>
    /// Called by a client to update row at a specified vertical position, where the row in question
    /// is no longer current.
    /// </summary>
    /// <param name="updateRowPos">Index of row to update in data table.</param>
    /// <param name="updateRow">New data row to display at given row index.</param>
    public void UpdateDisplay(int updateRowPos, TableDataRow updateRow)
    {
      // A null row repaints the whole grid. A row at position -1 repaints nothing.
      if (updateRow != null)
      {
        if (updateRowPos != -1)
        {
          InvalidateItem(updateRowPos);
        }
      }
      else
      {
        Invalidate();
      }
    }
    #endregion IDataSourceDisplay

    /// <summary>
    /// Scrolls the least distance that brings the item fully into view, aligning it with the top or
    /// bottom edge. Returns false for an out-of-range position or an item already in view.
    /// </summary>
    public bool ScrollToItem(int aRowPos)
    {
      bool actionedScroll = false; 

      // Only scroll along if a valid zone..
      if (aRowPos >= 0 && aRowPos < iDataSource.Count)
      {
        Rectangle itemArea = GetZoneArea(aRowPos);
        // updating our scroll offset if this height is not currently viewable
        if (itemArea.Top < 0)
        {
          // Scroll up to bring this selected item back into view
          iScrollOffset += itemArea.Top;
          Refresh();
          actionedScroll = true;
        }
        else if (itemArea.Bottom > Height)
        {
          // Scroll down to bring this selected item back into view
          iScrollOffset += (itemArea.Bottom - Height);
          Refresh();
          actionedScroll = true;
        }
      }

      return actionedScroll; 
    }

    public void CheckScrollOffset()
    {
    }
  }

  /// <summary>
  /// Creates a group of colours to aid the painting of each grid item.
  /// </summary>
  public class GridItemColours
  {
    /// <summary>
    /// Colours for one grid cell, read from the theme when constructed. With the base name
    /// ZonesGrid.Item.Selected the keys include ZonesGrid.Item.Selected.Zone.Text and
    /// ZonesGrid.Item.Selected.Info.Background.Start.
    /// </summary>
    private GradientColours iZoneBackgroundColours;
    private System.Drawing.Color iZoneTextColour;

    private GradientColours iInfoBackgroundColours;
    private System.Drawing.Color iInfoTextColour;

    public GradientColours ZoneBackgroundColours
    {
      get { return iZoneBackgroundColours; }
    }
    
    public System.Drawing.Color ZoneTextColour
    {
      get { return iZoneTextColour; }
    }

    public GradientColours InfoBackgroundColours
    {
      get { return iInfoBackgroundColours; }
    }
    
    public System.Drawing.Color InfoTextColour
    {
      get { return iInfoTextColour; }
    } 

    /// <summary>
    /// Based on a supplied key names passed, initialise the painting colours.
    /// </summary>
    /// <param name="themeName">The base name for the theme colour key names</param>
    public GridItemColours(string themeName)
    {
      // Zone colours
      string zoneTextKeyName = themeName + ".Zone.Text";
      // The upper (zone) half is filled with a gradient from the Start colour to the End colour.
      string zoneBackgroundStartKeyName = themeName + ".Zone.Background.Start";
      string zoneBackgroundEndKeyName = themeName + ".Zone.Background.End";

      System.Drawing.Color zoneBackgroundStart = Theme.Current.GetColour(zoneBackgroundStartKeyName);
      System.Drawing.Color zoneBackgroundEnd = Theme.Current.GetColour(zoneBackgroundEndKeyName);

      iZoneTextColour = Theme.Current.GetColour(zoneTextKeyName);
      iZoneBackgroundColours = new Zaltelio.UI.Drawing.GradientColours(zoneBackgroundStart, zoneBackgroundEnd);

      // Info colours
      string infoTextKeyName = themeName + ".Info.Text";
      // The lower (info) half uses its own Start and End keys the same way.
      string infoBackgroundStartKeyName = themeName + ".Info.Background.Start";
      string infoBackgroundEndKeyName = themeName + ".Info.Background.End";

      System.Drawing.Color infoBackgroundStart = Theme.Current.GetColour(infoBackgroundStartKeyName);
      System.Drawing.Color infoBackgroundEnd = Theme.Current.GetColour(infoBackgroundEndKeyName);

      iInfoTextColour = Theme.Current.GetColour(infoTextKeyName);
      iInfoBackgroundColours = new Zaltelio.UI.Drawing.GradientColours(infoBackgroundStart, infoBackgroundEnd);
    }
  }
}
