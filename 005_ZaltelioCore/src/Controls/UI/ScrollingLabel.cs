/*
 * A label whose text can be scrolled in both directions inside the control. A ScrollInfo holds the
 * current offset and the largest scroll size. That size is recomputed by measuring the text
 * against the available area whenever the text, font, single-line mode, margin, locale or size
 * changes. Painting shifts the text rectangle by the negative offset. With FillCentre set, the
 * static Draw renders the background and text into an off-screen bitmap and copies it into a
 * rounded frame; otherwise the text is drawn directly. In AutoScroll mode, a tap scrolls toward
 * the side that was tapped.
 */
using System;
using System.Drawing;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    public class ScrollingLabel : Label
    {
        private const int iTextDrawSafetyMargin = 5;

        /// <summary>
        /// The instance state that is passed to the static Draw and GetTextRect, which hold no
        /// scroll state of their own.
        /// </summary>
        private ScrollInfo iScrollInfo;

        private bool iAutoScroll;

        public ScrollingLabel()
            : base()
        {
            iTheme = "ScrollingLabel";
            iScrollInfo = new ScrollInfo();
        }

        /// <summary>
        /// Write-only. It turns on tap scrolling in OnLeftMouseDown.
        /// </summary>
        public bool AutoScroll
        {
            set { iAutoScroll = value; }
        }
        
        /// <summary>
        /// Static, so every piece of styling and the ScrollInfo arrive as parameters rather than
        /// being read from a control.
        /// </summary>
        public static void Draw(Control parent, Graphics graphics, Rectangle rect,
                                bool useRoundedCorners, int cornerArcSize, int frameThickness, Color borderColour,
                                bool fillCentre, GradientColours bkgColours, Painting.FillDirection bkgFillDirection,
                                bool fillOutside, Color outsideColour, Font font, int aHorizontalMargin, int aVerticalMargin, bool singleLine,
                                ScrollInfo scrollInfo, string text, Color textColour, Painting.Alignment textAlignment)
        {
            // Draw off-screen
            using (Bitmap offScreenBitmap = new Bitmap(rect.Width, rect.Height))
            {
                using (Graphics offScreenGraphics = Graphics.FromImage(offScreenBitmap))
                {
                    // Background
                    Rectangle backgroundRect = new Rectangle(0, 0, rect.Width, rect.Height);
                    // Coordinates are relative to the bitmap origin. The control's position is
                    // applied only at the copy step.
                    Painting.GradientFill(offScreenGraphics, backgroundRect, bkgColours, bkgFillDirection);

                    // Text
                    RectangleF textRect = GetTextRect(backgroundRect, aHorizontalMargin, aVerticalMargin, singleLine, scrollInfo);
                    // Always uses NoWrap, whatever WrappingMode the label has.
                    Painting.DrawText(offScreenGraphics, text, ref textRect, font, textColour, textAlignment, singleLine, Painting.Wrapping.NoWrap);
                    
                    // Draw into control
                    Rectangle controlRect = new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
                    // The bitmap and its graphics are disposed by the using blocks after this
                    // copy.
                    Painting.CopyIntoRoundedRectangle(graphics, controlRect, offScreenBitmap, offScreenGraphics, cornerArcSize, frameThickness, borderColour);
                }
            }
        }

        public void ScrollUp(int pixels)
        {
            iScrollInfo.ScrollUp(pixels);
            // Every scroll method invalidates so the new offset is painted.
            Invalidate();
        }

        public void ScrollDown(int pixels)
        {
            iScrollInfo.ScrollDown(pixels);
            Invalidate();
        }

        public void ScrollLeft(int pixels)
        {
            iScrollInfo.ScrollLeft(pixels);
            Invalidate();
        }

        public void ScrollRight(int pixels)
        {
            iScrollInfo.ScrollRight(pixels);
            Invalidate();
        }

        public void ScrollStart()
        {
            iScrollInfo.ScrollStart();
            Invalidate();
        }

        public void ScrollEnd()
        {
            iScrollInfo.ScrollEnd();
            Invalidate();
        }

        public bool PageUp()
        {
            int originalOffset = iScrollInfo.Offset.Y;
            // Returns true only when the Y offset actually decreased, so callers can tell whether
            // the page moved.
            ScrollUp(CalculatePageHeight());
            return (iScrollInfo.Offset.Y < originalOffset);
        }

        public bool PageDown()
        {
            int originalOffset = iScrollInfo.Offset.Y;
            ScrollDown(CalculatePageHeight());
            return (iScrollInfo.Offset.Y > originalOffset);
        }

        private int CalculatePageHeight()
        {
            int textHeight = Painting.CalculateMaximumTextHeight(iFont);
            int pageHeight = Height - textHeight;

            // Scrolls by one screen less one text line, but never less than half the height. For
            // example, a height of 100 and a text height of 20 give 80. A height of 30 with the
            // same text gives 10, which is below 15, so the result is 15.
            return ((pageHeight < Height / 2) ? Height / 2 : pageHeight);
        }

        private void CalculateScrollSizes()
        {
            int w = 0;
            int h = 0;

            if (iSingleLine)
            {
                // A single line is measured with a width argument of 0 and compared with the full
                // control size, ignoring the margin.
                Size extent = Painting.MeasureText(Text, iFont, iSingleLine, 0);
                w = extent.Width - Width;
                h = extent.Height - Height;
            }
            else
            {
                // Multi-line text is measured within the inner width and compared with the inner
                // area. For example, a width of 100, a height of 80, a margin of 5 and a measured
                // height of 200 give h = 200 - 70 = 130.
                Size extent = Painting.MeasureText(Text, iFont, iSingleLine, Width - iMargin * 2);
                w = extent.Width - (Width - iMargin * 2);
                h = extent.Height - (Height - iMargin * 2);
            }

            // Text that fits gives zero, so that direction cannot scroll.
            if (w < 0)
            {
                w = 0;
            }
            if (h < 0)
            {
                h = 0;
            }

            iScrollInfo.MaxScrollSize = new Size(w, h);
        }

        private static RectangleF GetTextRect(Rectangle controlRect, int aHorizontalMargin, int aVerticalMargin, bool singleLine, ScrollInfo scrollInfo)
        {
            RectangleF textRect = new RectangleF();

            // Subtracting the offset moves the text up or left as the offset grows. For example, a
            // margin of 5 and a Y offset of 30 put the top at controlRect.Y - 25.
            textRect.X = controlRect.X + aHorizontalMargin - scrollInfo.Offset.X;
            textRect.Y = controlRect.Y + aVerticalMargin - scrollInfo.Offset.Y;

            if (singleLine)
            {
                // Extend single line rect to accommodate italic letters
                // that go slightly over the end
                textRect.Width = controlRect.Width + scrollInfo.MaxScrollSize.Width + iTextDrawSafetyMargin;
                // Only the single-line case removes both vertical margins from the height.
                textRect.Height = controlRect.Height + scrollInfo.MaxScrollSize.Height - aVerticalMargin * 2;
            }
            else
            {
                textRect.Width = controlRect.Width + scrollInfo.MaxScrollSize.Width;
                textRect.Height = controlRect.Height + scrollInfo.MaxScrollSize.Height;
            }

            return textRect;
        }

        public override void SetListViewFonts(Font aFont)
        {
            // Assigning Font recomputes the scroll sizes before the refresh.
            Font = aFont;
            Refresh();
            base.SetListViewFonts(aFont);
        }

        #region Control Implementation

        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                // The base setter must run first, because CalculateScrollSizes measures the new
                // Text.
                CalculateScrollSizes();
            }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                CalculateScrollSizes();
            }
        }

        public override bool SingleLine
        {
            get
            {
                return base.SingleLine;
            }
            set
            {
                base.SingleLine = value;
                CalculateScrollSizes();
            }
        }

        public override int Margin
        {
            get
            {
                return base.Margin;
            }
            set
            {
                base.Margin = value;
                CalculateScrollSizes();
            }
        }

        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            Rectangle controlRect = new Rectangle(x, y, Width, Height);

            // Neither branch calls base.OnPaint, so this replaces the Label painting entirely.
            if (FillCentre)
            {
                Draw(Parent, graphics, controlRect,
                     UseRoundedCorners, CornerArcSize, FrameThickness, BorderColour,
                     true, BackgroundColours, BackgroundFillDirection,
                     false, Color.White, iFont, iMargin, iMargin, iSingleLine,
                     iScrollInfo, Text, TextColour, iTextAlignment);
            }
            else
            {
                // Without FillCentre no background is drawn, only the offset text.
                RectangleF textRect = GetTextRect(controlRect, iMargin, iMargin, iSingleLine, iScrollInfo);
                Painting.DrawText(graphics, Text, ref textRect, iFont, TextColour, iTextAlignment, iSingleLine, Painting.Wrapping.NoWrap);
            }
        }

        protected override void OnLeftMouseDown(int x, int y)
        {
            base.OnLeftMouseDown(x, y);

            if (iAutoScroll)
            {
                // Offsets from the centre are scaled by the opposite dimension before being
                // compared. For example, with a width of 200 and a height of 100, a tap at (180,
                // 60) gives 80 and 10. Since 80 * 100 > 10 * 200, the label scrolls right by 80.
                int centreX = x - (Width / 2);
                int centreY = y - (Height / 2);

                // Compensate for aspect ratio so that equal circle around centre point is scrolled
                if ((Math.Abs(centreX) * Height) > (Math.Abs(centreY) * Width))
                {
                    ScrollRight(centreX);
                }
                else
                {
                    ScrollDown(centreY);
                }

                // The click sound plays only when a tap actually scrolls.
                PlayClickSound();
            }
        }

        protected override void OnLocaleChanged()
        {
            base.OnLocaleChanged();
            // Translated text can have a different length, so it is measured again.
            CalculateScrollSizes();
        }

        protected override void OnResized(Size newSize, Size oldSize)
        {
            base.OnResized(newSize, oldSize);
            // Measured after the base has applied the new size.
            CalculateScrollSizes();
        }

        #endregion
    }
}
