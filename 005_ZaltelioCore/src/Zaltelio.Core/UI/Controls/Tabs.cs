/*
 * Draws a row of equal-width tabs across the control and switches between them on a tap. Tabs live
 * in a TabCollection whose order fixes both where each tab is painted and which index a tap maps
 * to. Both painting and hit testing use the same width, the control width divided by the tab
 * count. Selecting a tab hides the previous tab's associated control, shows the new one and flips
 * each tab's Selected flag, which moves that tab to the owner's .Selected or .Normal theme. It
 * then repaints only the two tab rectangles and raises TabChanged. SelectNextTab steps through the
 * collection and wraps back to the first tab.
 */
using System;
using System.Drawing;

using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// Basic tabbed UI element with basic control acting as the Tab button overlayed with additional button controls.
    /// </summary>
    public class Tabs : Control
    {
        // Attributes.
        private Action<Tab> iEventTabChanged;
        /// <summary>
        /// Inset of the text rectangle from each tab edge: the horizontal margin applies on left
        /// and right, the vertical one on top and bottom.
        /// </summary>
        private Int32 iHorizontalMargin;
        private Int32 iVerticalMargin;
        private Int32 iCornerArcSize;
        private Int32 iFrameThickness;
        private Painting.Wrapping iWrappingMode;
        private Font iFont;
        /// <summary>
        /// Each Tab takes its theme from the Tabs instance given to this collection's constructor.
        /// </summary>
        private TabCollection iItems;

        /// <summary>
        /// The specified tab has been set.
        /// </summary>
        public event Action<Tab> TabChanged
        {
            // Handlers are kept in a private delegate field, which SelectTab invokes after a new
            // tab has become selected.
            add { iEventTabChanged += value; }
            remove { iEventTabChanged -= value; }
        }

        /// <summary>
        /// [Common] Horizontal margin for text.
        /// </summary>
        public Int32 HorizontalMargin
        {
            get
            {
                return iHorizontalMargin;
            }
            set
            {
                iHorizontalMargin = value;
            }
        }

        /// <summary>
        /// [Common] Vertical margin for text.
        /// </summary>
        public Int32 VerticalMargin
        {
            get
            {
                return iVerticalMargin;
            }
            set
            {
                iVerticalMargin = value;
            }
        }

        /// <summary>
        /// [Common] Corner Arc Size.
        /// </summary>
        public Int32 CornerArcSize
        {
            get
            {
                return iCornerArcSize;
            }
            set
            {
                iCornerArcSize = value;
            }
        }

        /// <summary>
        /// [Common] Border thickness in pixels.
        /// </summary>
        public Int32 FrameThickness
        {
            get
            {
                return iFrameThickness;
            }
            set
            {
                iFrameThickness = value;
            }
        }

        /// <summary>
        /// [Common] The text wrapping mode for the tab text.
        /// </summary>
        public Painting.Wrapping WrappingMode
        {
            get
            {
                return iWrappingMode;
            }
            set
            {
                iWrappingMode = value;
            }
        }

        /// <summary>
        /// [Common] Font for tabs.
        /// </summary>
        public Font Font
        {
            get
            {
                return iFont;
            }
            set
            {
                iFont = value;
            }
        }

        /// <summary>
        /// [Common] Tab collection.
        /// </summary>
        public TabCollection Items
        {
            get
            {
                return iItems;
            }
            set
            {
                // A replacement collection is used as is; its tabs keep the owner they were built
                // with, and that owner sets their theme names.
                iItems = value;
            }
        }

        /// <summary>
        /// Contructor.
        /// </summary>
        public Tabs()
        {
            // Default Visual Values.
            iTheme = "Tabs";
            iHorizontalMargin = 5;
            iVerticalMargin = 5;
            iCornerArcSize = 0;
            iFrameThickness = 0;
            iWrappingMode = Painting.Wrapping.Shrink;
            iFont = FontFactory.DefaultFont;

            // The collection is tied to this control so new tabs read their theme from it, e.g.
            // Tabs.Selected or Tabs.Normal with the default theme.
            iItems = new TabCollection(this);
        }

        public void SelectNextTab()
        {
            // GetNextItemPos wraps from the last tab to the first, picks tab 0 when none is
            // selected, and returns -1 only for an empty collection, in which case nothing
            // happens.
            int newTabPos = iItems.GetNextItemPos();
            if (newTabPos >= 0)
                this.SelectTab(newTabPos);
        }

        /// <summary>
        /// Calculates the required height for a single tab.
        /// </summary>
        /// <returns>The total height for a tab.</returns>
        public int CalculateRequiredHeight()
        {
            // One line of the tallest text in the font plus margins above and below; e.g. a text
            // height of 20 with the default margin of 5 gives 30.
            return (Painting.CalculateMaximumTextHeight(this.iFont) + (this.iVerticalMargin * 2));
        }

        private Int32 TabsHitTest(Int32 x, Int32 y)
        {
            // Can work out which item was pressed.
            Int32 tabWidth = GetTabWidth();
            // With no tabs the width is 0, and this check avoids dividing by it.
            if (tabWidth > 0)
            {
                // Only x matters. Integer division can leave unclaimed pixels at the right; e.g.
                // 500 wide with 3 tabs gives a width of 166, and a tap at x = 499 gives 3, which
                // is out of range and counts as no hit.
                int clickedPos = x / tabWidth;
                if (clickedPos >= 0 && clickedPos < iItems.Count)
                    return clickedPos;
            }

            // No hit.
            return -1;
        }

        private void SelectTab(Int32 index)
        {
            // Deselect current tab.
            Int32 selectedPos = iItems.GetSelectedItemPos();
            // Choosing the already selected tab changes nothing and raises no event.
            if (index != selectedPos)
            {
                // The old tab is cleared before the new one is set, so the collection keeps a
                // single selected tab for GetSelectedItemPos to find.
                if (selectedPos != -1)
                {
                    Tab selectedTab = iItems[selectedPos];
                    if (selectedTab != null)
                    {
                        // Hide associated panel.
                        if(selectedTab.TabControl != null)
                        {
                            selectedTab.TabControl.Visible = false;
                            selectedTab.TabControl.Invalidate();
                        }

                        // Deselect tab.
                        selectedTab.Selected = false;
                        // Selected is changed before this call so that the repaint of this
                        // rectangle reads the new theme colours.
                        InvalidateTab(selectedPos);
                    }
                }

                // Select new tab.
                Tab tab = iItems[index];
                if (tab != null)
                {
                    // Show associated panel.
                    if(tab.TabControl != null)
                    {
                        tab.TabControl.Visible = true;
                        tab.TabControl.Invalidate();
                    }

                    // Select tab.
                    tab.Selected = true;
                    InvalidateTab(index);

                    // Raise event.
                    if (iEventTabChanged != null)
                        iEventTabChanged(tab);
                }
            }
        }

        private int GetTabWidth()
        {
            if (iItems.Count > 0)
                return (Int32)((Width / iItems.Count));

            return 0;
        }

        private Rectangle GetTabRect(Int32 index)
        {
            Int32 tabWidth = GetTabWidth();
            Rectangle rect = new Rectangle();
            // Must match the positions OnPaint uses, which also step by one tab width from the
            // left edge.
            rect.X = index * tabWidth;
            rect.Y = 0;
            rect.Width = tabWidth;
            rect.Height = Height;
            return rect;
        }

        private void InvalidateTab(Int32 index)
        {
            Rectangle tabRect = GetTabRect(index);
            InvalidateRect(tabRect);
        }

        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            base.OnPaint(graphics, x, y);

            Int32 tabWidth = GetTabWidth();
            // Advances for every slot, null or not, so painted positions stay aligned with
            // GetTabRect and the hit test.
            Int32 currentX = x; // Start at left.
            for (int i = 0; i < iItems.Count; i++)
            {
                // Get tab.
                Tab tab = iItems[i];
                if (tab != null)
                {
                    // Paint tab.
                    Rectangle tabRect = new Rectangle();
                    tabRect.X = currentX;
                    tabRect.Y = y;
                    tabRect.Width = tabWidth;
                    tabRect.Height = Height;
                    // Colours come from the tab's own theme, so selected and normal tabs look
                    // different; corner size and frame thickness are shared by all tabs.
                    Painting.DrawRoundedRectangle(graphics, tabRect, iCornerArcSize, iFrameThickness, tab.BorderColour, true,
                                                    tab.BackgroundColours, Painting.FillDirection.TopToBottom,
                                                    false, Painting.TransparentColour);

                    // Draw text.
                    RectangleF textRect = new RectangleF();
                    textRect.X = (float)(currentX + iHorizontalMargin);
                    textRect.Y = (float)(y + iVerticalMargin);
                    // Text is inset by the margin on both sides; e.g. a tab 166 wide with a margin
                    // of 5 leaves 156 for text.
                    textRect.Width = (float)(tabWidth - iHorizontalMargin * 2);
                    textRect.Height = (float)(Height - iVerticalMargin * 2);
                    Painting.DrawText(graphics, tab.Text, ref textRect, iFont, tab.TextColour, tab.TextAlignment, true, iWrappingMode);
                }

                // Move across to the horizontal position required for the next tab.
                currentX += tabWidth;
            }
        }

        protected override void OnLeftMouseDown(int x, int y)
        {
            base.OnLeftMouseDown(x, y);

            // Has a tab been pressed?
            int clickedPos = TabsHitTest(x, y);
            if (clickedPos != -1)
            {
                // The click sound plays for any hit, including a tap on the already selected tab.
                PlayClickSound();
                SelectTab(clickedPos);
            }
        }
    }
}
