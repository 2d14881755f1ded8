/*
 * Draws onto the Android canvas held by the Graphics wrapper. Gradient and rounded fills go
 * through GradientDrawable, and text goes through a TextPaint built from the font and colour. Each
 * text method first breaks the text into lines with GetLines. It then adjusts those lines, either
 * by cutting them with an ellipsis or by shrinking the text size until Fits passes, and hands them
 * to DrawLines, which aligns them and clips them to the rectangle. MeasureString uses the same
 * line breaking and the same line height, so for a given width it returns the size that DrawString
 * draws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// The drawing members of the Android OpSystem, on Android.Graphics: fills, frames, bitmaps and text.
    /// </summary>
    public partial class AndroidOS
    {
        /// <summary>
        /// A single ellipsis character. It is measured together with the cut line so that the line
        /// and the ellipsis fit side by side.
        /// </summary>
        private const string KEllipsis = "…";

        public override bool GradientFill(Graphics aGraphics, Rectangle aRect, Color aStart, Color aEnd, FillDirection aDirection)
        {
            // Only TopToBottom gives a vertical gradient; every other FillDirection value is drawn
            // left to right.
            Android.Graphics.Drawables.GradientDrawable.Orientation orientation = (aDirection == FillDirection.TopToBottom)
                ? Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom
                : Android.Graphics.Drawables.GradientDrawable.Orientation.LeftRight;

            using (Android.Graphics.Drawables.GradientDrawable gd = new Android.Graphics.Drawables.GradientDrawable(orientation, new int[] { aStart.ToArgb(), aEnd.ToArgb() }))
            {
                gd.SetBounds(aRect.Left, aRect.Top, aRect.Right, aRect.Bottom);
                gd.Draw(aGraphics.Canvas);
            }
            // The fill always succeeds, so this is always true.
            return true;
        }

        public override void DrawRoundedRectangle(Graphics aGraphics, Rectangle aRect, int aArcSize, int aFrameThickness, Color aFrameColour, bool aFill, Color aFillColour)
        {
            if (aFill)
            {
                // Passing the same colour as both gradient ends gives a solid fill, drawn by a
                // drawable that can round its corners.
                using (Android.Graphics.Drawables.GradientDrawable gd = new Android.Graphics.Drawables.GradientDrawable(
                    Android.Graphics.Drawables.GradientDrawable.Orientation.LeftRight, new int[] { aFillColour.ToArgb(), aFillColour.ToArgb() }))
                {
                    gd.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
                    gd.SetBounds(aRect.Left, aRect.Top, aRect.Right, aRect.Bottom);
                    // The arc size is used as the corner radius, so 0 draws square corners.
                    gd.SetCornerRadius(aArcSize);
                    if (aFrameThickness > 0)
                    {
                        // The frame is stroked by the same drawable, so it follows the rounded
                        // corners. A thickness of 0 leaves the fill with no frame.
                        gd.SetStroke(aFrameThickness, new Android.Graphics.Color(aFrameColour.ToArgb()));
                    }
                    gd.Draw(aGraphics.Canvas);
                }
            }
            else if (aFrameThickness > 0)
            {
                // Without a fill, only a pen frame is drawn, and its corners are square whatever
                // aArcSize is. With no fill and a thickness of 0, nothing is drawn.
                using (Pen pen = new Pen(aFrameColour, aFrameThickness))
                {
                    aGraphics.DrawRectangle(pen, aRect);
                }
            }
        }

        public override Bitmap LoadBitmap(string aFileName)
        {
            // A missing file gives null instead of an exception from the open.
            if (!File.Exists(aFileName))
            {
                return null;
            }
            using (FileStream stream = File.OpenRead(aFileName))
            {
                return new Bitmap(stream);
            }
        }

        public override void DrawString(Graphics aGraphics, Font aFont, Color aColour, string aText, RectangleF aRect, Alignment aAlignment, bool aSingleLine)
        {
            using (Android.Text.TextPaint paint = CreateTextPaint(aFont, aColour))
            {
                // Text that does not fit is neither shortened nor shrunk; DrawLines only clips it
                // to the rectangle.
                DrawLines(aGraphics, paint, GetLines(aText, paint, aRect, aSingleLine), aRect, aAlignment);
            }
        }

        /// <summary>
        /// Draws the text; the last line that fits ends with an ellipsis if the text does not fit.
        /// </summary>
        public override void DrawEndEllipsisString(Graphics aGraphics, Font aFont, Color aColour, string aText, RectangleF aRect, Alignment aAlignment, bool aSingleLine)
        {
            using (Android.Text.TextPaint paint = CreateTextPaint(aFont, aColour))
            {
                List<string> lines = GetLines(aText, paint, aRect, aSingleLine);
                // This counts the whole lines that fit in the height. For example, a height of 50
                // with a line height of 17 gives 2 lines, since 50 / 17 = 2.94 is truncated. The
                // result is at least 1 even when the rectangle is shorter than one line.
                int maxLines = Math.Max(1, (int)(aRect.Height / GetLineHeight(paint)));
                bool cut = false;

                if (lines.Count > maxLines)
                {
                    lines.RemoveRange(maxLines, lines.Count - maxLines);
                    cut = true;
                }

                int last = lines.Count - 1;
                // A line can also be cut without any lines being dropped. This happens when a
                // single-line call gives one line that is wider than the rectangle.
                if (cut || paint.MeasureText(lines[last]) > aRect.Width)
                {
                    string line = lines[last];
                    // Characters are removed one at a time from the end until the line plus the
                    // ellipsis fits the width. If nothing fits, the line ends up as the ellipsis
                    // alone.
                    while (line.Length > 0 && paint.MeasureText(line + KEllipsis) > aRect.Width)
                    {
                        line = line.Substring(0, line.Length - 1);
                    }
                    // Trimming first keeps a space from standing between the last word and the
                    // ellipsis.
                    lines[last] = line.TrimEnd() + KEllipsis;
                }

                DrawLines(aGraphics, paint, lines, aRect, aAlignment);
            }
        }

        /// <summary>
        /// Draws the text in the largest size up to the font's that makes it fit in the rectangle.
        /// </summary>
        public override void DrawStringToFit(Graphics aGraphics, Font aFont, Color aColour, string aText, RectangleF aRect, Alignment aAlignment, bool aSingleLine)
        {
            using (Android.Text.TextPaint paint = CreateTextPaint(aFont, aColour))
            {
                List<string> lines = GetLines(aText, paint, aRect, aSingleLine);
                // The text is laid out again at each size, because the wrapping changes as the
                // size drops. At size 1 the loop stops even if the text still does not fit, and
                // DrawLines clips whatever overflows.
                while (paint.TextSize > 1 && !Fits(paint, lines, aRect))
                {
                    paint.TextSize = paint.TextSize - 1;
                    lines = GetLines(aText, paint, aRect, aSingleLine);
                }
                DrawLines(aGraphics, paint, lines, aRect, aAlignment);
            }
        }

        public override Size MeasureString(Graphics aGraphics, Font aFont, string aText, int aLineWidth, bool aSingleLine)
        {
            using (Android.Text.TextPaint paint = CreateTextPaint(aFont, Color.Black))
            {
                // Only the width matters for wrapping here; the height of 0 is never checked,
                // because Fits is not called.
                List<string> lines = GetLines(aText, paint, new RectangleF(0, 0, aLineWidth, 0), aSingleLine);
                float width = 0;
                foreach (string line in lines)
                {
                    width = Math.Max(width, paint.MeasureText(line));
                }
                // Example: 3 lines with a line height of 17 give a height of 51. The width is the
                // widest line rounded up, so 120.3 becomes 121.
                return new Size((int)Math.Ceiling(width), lines.Count * GetLineHeight(paint));
            }
        }

        private static Android.Text.TextPaint CreateTextPaint(Font aFont, Color aColour)
        {
            Android.Text.TextPaint paint = new Android.Text.TextPaint();
            // The font's size becomes the paint's text size directly, so measured and drawn sizes
            // use the same units.
            paint.TextSize = aFont.Size;
            paint.SetTypeface(aFont.Typeface);
            paint.Color = new Android.Graphics.Color(aColour.ToArgb());
            return paint;
        }

        private static int GetLineHeight(Android.Text.TextPaint aPaint)
        {
            // Ascent is negative, so the line height is the full extent of the font. For example,
            // an ascent of -13.2 and a descent of 3.5 give 16.7, which rounds up to 17.
            return (int)Math.Ceiling(aPaint.Descent() - aPaint.Ascent());
        }

        private static bool Fits(Android.Text.TextPaint aPaint, List<string> aLines, RectangleF aRect)
        {
            foreach (string line in aLines)
            {
                if (aPaint.MeasureText(line) > aRect.Width)
                {
                    return false;
                }
            }
            // The text fits only if every line fits the width and all the lines together fit the
            // height.
            return aLines.Count * GetLineHeight(aPaint) <= aRect.Height;
        }

        // One line, or the text broken into lines of the rectangle's width.
        private static List<string> GetLines(string aText, Android.Text.TextPaint aPaint, RectangleF aRect, bool aSingleLine)
        {
            List<string> lines = new List<string>();
            // A null text is laid out as an empty string instead of throwing.
            aText = aText ?? string.Empty;

            if (aSingleLine)
            {
                // Breaks are flattened into spaces. For example, "a\r\nb" becomes "a b", because
                // the CR is removed and the LF becomes a space.
                lines.Add(aText.Replace("\r", string.Empty).Replace('\n', ' '));
                return lines;
            }

            string text = aText.Replace("\r", string.Empty);
            // The layout width is at least 1, so a zero or negative width, as can come from a
            // rectangle of width 0, does not stop StaticLayout from being built.
            using (Android.Text.StaticLayout layout = new Android.Text.StaticLayout(text, aPaint, Math.Max(1, (int)aRect.Width),
                Android.Text.Layout.Alignment.AlignNormal, 1, 0, false))
            {
                for (int i = 0; i < layout.LineCount; i++)
                {
                    // Each line is cut from the text using the layout's start and end offsets.
                    // Trimming removes the trailing spaces and the newline that the layout keeps
                    // at a line's end, so they are not measured as width.
                    lines.Add(text.Substring(layout.GetLineStart(i), layout.GetLineEnd(i) - layout.GetLineStart(i)).TrimEnd());
                }
            }
            return lines;
        }

        // Draws the lines, aligned in the rectangle and clipped to it; text that is too wide or too high starts at its left or top.
        private static void DrawLines(Graphics aGraphics, Android.Text.TextPaint aPaint, List<string> aLines, RectangleF aRect, Alignment aAlignment)
        {
            int lineHeight = GetLineHeight(aPaint);
            float height = aLines.Count * lineHeight;
            float y = aRect.Top;

            // Left, Centre and Right are centred vertically, and the Bottom alignments sit on the
            // bottom edge. Every other alignment starts at the top. For example, one line of
            // height 17 centred in a height of 40 starts 11.5 below the top.
            switch (aAlignment)
            {
                case Alignment.Left:
                case Alignment.Centre:
                case Alignment.Right:
                    y = aRect.Top + (aRect.Height - height) / 2;
                    break;
                case Alignment.BottomLeft:
                case Alignment.Bottom:
                case Alignment.BottomRight:
                    y = aRect.Bottom - height;
                    break;
            }
            y = Math.Max(y, aRect.Top);

            Android.Graphics.Canvas canvas = aGraphics.Canvas;
            // Saving the canvas before clipping and restoring it afterwards keeps the clip to
            // these lines only, so later drawing on the same canvas is not cut.
            canvas.Save();
            using (Android.Graphics.Rect clip = new Android.Graphics.Rect((int)aRect.Left, (int)aRect.Top, (int)Math.Ceiling(aRect.Right), (int)Math.Ceiling(aRect.Bottom)))
            {
                canvas.ClipRect(clip);
            }

            foreach (string line in aLines)
            {
                float width = aPaint.MeasureText(line);
                float x = aRect.Left;

                // Top, Centre and Bottom are centred horizontally, and the Right alignments end at
                // the right edge. Every other alignment starts at the left edge, as x is
                // initialised.
                switch (aAlignment)
                {
                    case Alignment.Top:
                    case Alignment.Centre:
                    case Alignment.Bottom:
                        x = aRect.Left + (aRect.Width - width) / 2;
                        break;
                    case Alignment.TopRight:
                    case Alignment.Right:
                    case Alignment.BottomRight:
                        x = aRect.Right - width;
                        break;
                }

                // Ascent is negative, so taking it from y places the top of the line's glyphs at
                // y. The x position is clamped so that a line wider than the rectangle starts at
                // its left edge.
                canvas.DrawText(line, Math.Max(x, aRect.Left), y - aPaint.Ascent(), aPaint);
                y += lineHeight;
            }

            canvas.Restore();
        }
    }
}
