/*
 * Static helpers that draw fills, colour-keyed bitmaps, rounded rectangles and text onto the
 * Android canvas held by a Graphics wrapper, passing some shapes and all string drawing to
 * OpSystem.Current. Rounded rectangles take one of three routes. Gradient fills go to a
 * GradientDrawable, and plain ones go to OpSystem. Ones that must paint the area outside their
 * corners are first drawn into the shared scratch bitmap iTempBmp with TransparentColour as fill,
 * then copied back by TransparentBlt, which turns that colour into clear pixels. The scratch
 * bitmap, its Graphics iTempDc and the pixel buffer iBuffer are static and shared by every call,
 * and iTempDc also serves as the measuring context for text. SolidFill, TransparentBlt and
 * GradientFillRoundedRectangle catch and discard exceptions, so a failed draw leaves the target
 * partly drawn or untouched rather than throwing.
 */
using System;
using System.Drawing;

using Zaltelio.OperatingSystems;

namespace Zaltelio.UI.Drawing
{
    public class Painting
    {
        private const int AlphaBlend_MinimumOpacity = 0;
        private const int AlphaBlend_MaximumOpacity = 255;

        private const char Ellipsis = '…';

        /// <summary>
        /// Shared SrcAtop transfer mode, created once and reused by every TransparentBlt call;
        /// SrcAtop keeps the destination's alpha, so the copied bitmap only shows where the canvas
        /// already has coverage.
        /// </summary>
        private static Android.Graphics.Xfermode iSrcAtopMode = new Android.Graphics.PorterDuffXfermode(Android.Graphics.PorterDuff.Mode.SrcAtop);

        /// <summary>
        /// Scratch pixel array for TransparentBlt, starting at 1000 entries; it is replaced by a
        /// larger one when an image needs more (a 40 by 30 image needs 1200) and never shrinks.
        /// </summary>
        private static int[] iBuffer = new int[200*5];

        // Colour to use for see-through stuff (image buttons etc)
        public static Color TransparentColour = Color.FromArgb(235,0,235);
        public static Color TransparentColour2 = Color.FromArgb(215,0,215);

        /// <summary>
        /// Scratch bitmap and its Graphics. The basic DrawRoundedRectangle uses them as an
        /// offscreen surface, and MeasureText and CalculateMaximumTextHeight use them as a
        /// measuring context. EnlargeTempBuffer replaces both together, so they always refer to the
        /// same surface.
        /// </summary>
        private static Bitmap iTempBmp = new Bitmap(240, 240);
        private static Graphics iTempDc = Graphics.FromImage(iTempBmp);

        #region Painting API

        /// <summary>
        /// Fills in a solid (non-antialiased) pixel body area
        /// </summary>
        public static void SolidFill(Graphics aGraphics, Rectangle aRect, Color aColour)
        {
            try
            {
                // Android Rect takes left, top, right and bottom rather than a width and height,
                // so the edges are passed instead of the size.
                using (Android.Graphics.Rect r = new Android.Graphics.Rect(aRect.Left, aRect.Top, aRect.Right, aRect.Bottom))
                {
                    using (Android.Graphics.Paint paint = new Android.Graphics.Paint())
                    {
                        paint.Color = new Android.Graphics.Color(aColour.ToArgb());
                        paint.SetStyle(Android.Graphics.Paint.Style.Fill);
                        aGraphics.Canvas.DrawRect(r, paint);
                    }
                }
            }
            catch (System.Exception e)
            {
                string error = "FillRectangle/" + e.Message;
                DisposeUtils.DisposeIfNeeded(e);
            }
        }

        /// <summary>
        /// Copies the whole of image into destRect; passing Rectangle.Empty as the source makes the
        /// main overload stretch the full bitmap.
        /// </summary>
        public static void TransparentBlt(Graphics graphics, Bitmap image, Rectangle destRect, Color transparent)
        {
            TransparentBlt(graphics, image, Rectangle.Empty, destRect, transparent);
        }

        /// <summary>
        /// Draws image into destRect with every pixel whose ARGB value exactly equals transparent
        /// made fully clear. The pixels are copied into iBuffer, matches are set to 0, the result
        /// goes into a fresh bitmap of the same size, and that bitmap is drawn clipped to destRect.
        /// The whole image is processed even when srcRect selects only part of it.
        /// </summary>
        public static void TransparentBlt(Graphics graphics, Bitmap image, Rectangle srcRect, Rectangle destRect, Color transparent)
        {
            try
            {
                Size size = image.Size;

                // Dont bother if it's nothing
                if (size.Width > 0 && size.Height > 0)
                {
                    using (Bitmap tempImage = new Bitmap(size.Width, size.Height))
                    {
                        // Comparison is on the packed ARGB int, so alpha counts too:
                        // TransparentColour is opaque, and a pixel with the same RGB but a
                        // different alpha is kept.
                        int _transparent = transparent.ToArgb();
                        int arraySize = size.Width * size.Height;

                        // Grow the shared buffer to hold width times height pixels; an existing
                        // larger buffer is reused as it is.
                        if (iBuffer.Length < arraySize)
                            iBuffer = new int[arraySize];

                        int x;

                        // Rows of size.Width pixels are read with stride size.Width, so pixel (x,
                        // y) lands at index y * size.Width + x.
                        image.Image.GetPixels(iBuffer, 0, size.Width, 0, 0, size.Width, size.Height);

                        // Running through iBuffer is faster than writing to the image surface
                        for (x = 0; x < arraySize; x++)
                        {
                            if (iBuffer[x] == _transparent)
                            {
                                // 0 is ARGB with alpha 0, a fully clear pixel.
                                iBuffer[x] = 0;
                            }
                        }

                        // Fill the tempImage with the blackenned out _transparent colour
                        tempImage.Image.SetPixels(iBuffer, 0, size.Width, 0, 0, size.Width, size.Height);
                        using (Android.Graphics.Rect r = new Android.Graphics.Rect(destRect.Left, destRect.Top, destRect.Right, destRect.Bottom))
                        {
                            // Save before clipping and Restore afterwards, so the clip to destRect
                            // does not stay on the canvas for later drawing.
                            graphics.Canvas.Save();
                            graphics.Canvas.ClipRect(r);
                            using (Android.Graphics.Paint p = new Android.Graphics.Paint())
                            {
                                p.SetXfermode(iSrcAtopMode);
                                // An empty source size means the whole bitmap is scaled to
                                // destRect; otherwise only the srcRect part of the bitmap is
                                // scaled into it.
                                if (srcRect.Size.IsEmpty)
                                {
                                    graphics.Canvas.DrawBitmap(tempImage.Image, null, r, p);
                                }
                                else
                                {
                                    using (Android.Graphics.Rect rs = new Android.Graphics.Rect(srcRect.Left, srcRect.Top, srcRect.Right, srcRect.Bottom))
                                    {
                                        graphics.Canvas.DrawBitmap(tempImage.Image, rs, r, p);
                                    }
                                }
                            }
                            graphics.Canvas.Restore();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                string error = "TransparentBlt/" + e.Message;
                DisposeUtils.DisposeIfNeeded(e);
            }
        }

        /// <summary>
        /// Paints a rounded rectangle filled with a two-colour gradient from TopLeft to
        /// BottomRight, with a frameSize-wide outline in frameColour. When fillOutsideRect is set,
        /// the whole rectangle is first filled with fillOutsideColour, so the corners cut away by
        /// arcSize show that colour instead of what was underneath.
        /// </summary>
        private static void GradientFillRoundedRectangle(Graphics graphics, Rectangle rect, int arcSize, int frameSize, Color frameColour, GradientColours fillColours, FillDirection fillDirection, bool fillOutsideRect, Color fillOutsideColour)
        {
            try
            {
                if (rect.Width > 0 && rect.Height > 0)
                {
                    using (Android.Graphics.Rect r = new Android.Graphics.Rect(rect.Left, rect.Top, rect.Right, rect.Bottom))
                    {
                        // Crop it to what it should be, stops it blending out to the parent surface.  To be honest as well, it also helps performance a lot
                        graphics.Canvas.Save();
                        graphics.Canvas.ClipRect(r);
                        if (fillOutsideRect == true)
                        {
                            // Bulk blit the colour that shouldn't be a transparent colour
                            graphics.Canvas.DrawColor(new Android.Graphics.Color(fillOutsideColour.ToArgb()));
                        }

                        int[] colours = new int[] { fillColours.TopLeft.ToArgb(), fillColours.BottomRight.ToArgb() };

                        // Left to right is the default, and only TopToBottom (or its alias
                        // Vertical) changes it, so Diagonal also draws left to right.
                        Android.Graphics.Drawables.GradientDrawable.Orientation orientation = Android.Graphics.Drawables.GradientDrawable.Orientation.LeftRight;

                        switch (fillDirection)
                        {
                            case FillDirection.TopToBottom:
                                orientation = Android.Graphics.Drawables.GradientDrawable.Orientation.TopBottom;
                                break;
                        }

                        using (Android.Graphics.Drawables.GradientDrawable gd = new Android.Graphics.Drawables.GradientDrawable(orientation, colours))
                        {
                            gd.SetShape(Android.Graphics.Drawables.ShapeType.Rectangle);
                            gd.SetBounds(r.Left, r.Top, r.Right, r.Bottom);
                            // arcSize is used directly as the corner radius in pixels.
                            gd.SetCornerRadius(arcSize);
                            gd.SetStroke(frameSize, new Android.Graphics.Color(frameColour.ToArgb()));

                            gd.Draw(graphics.Canvas);
                        }
                        graphics.Canvas.Restore();
                    }
                }
            }
            catch (System.Exception e)
            {
                string error = "GradientFillRoundedRectangle/" + e.Message;
                DisposeUtils.DisposeIfNeeded(e);
            }
        }

        /// <summary>
        /// Draws aBitmap stretched to fill aDestRect, with corners rounded to aCornerRadius and an
        /// optional frame aFrameThickness pixels wide. A radius of 0 uses a plain stretched
        /// DrawBitmap and a Pen rectangle; any other radius paints through a shader, so the image
        /// is cut to the rounded outline.
        /// </summary>
        public static void CopyIntoRoundedRectangle(Graphics aGraphics, Rectangle aDestRect, Bitmap aBitmap, Graphics aBitmapGraphics, int aCornerRadius, int aFrameThickness, Color aFrameColour)
        {
            if (aCornerRadius == 0)
            {
                using (Android.Graphics.Rect r = new Android.Graphics.Rect(aDestRect.Left, aDestRect.Top, aDestRect.Right, aDestRect.Bottom))
                {
                    aGraphics.Canvas.DrawBitmap(aBitmap.Image, null, r, null);
                }

                if (aFrameThickness > 0)
                {
                    using (Pen pen = new Pen(aFrameColour, aFrameThickness))
                    {
                        aGraphics.DrawRectangle(pen, aDestRect);
                    }
                }
            }
            else
            {
                // The scale below maps one copy of the bitmap exactly onto aDestRect, which is
                // also the drawable's bounds, so the tile mode only governs what lies beyond that
                // area.
                using (Android.Graphics.Shader shader = new Android.Graphics.BitmapShader(aBitmap.Image, Android.Graphics.Shader.TileMode.Repeat, Android.Graphics.Shader.TileMode.Repeat))
                {
                    using (Android.Graphics.Matrix matrix = new Android.Graphics.Matrix())
                    {
                        // Scale first, then translate, so the bitmap is stretched to the
                        // destination size and then moved into place. A 100x50 bitmap drawn into a
                        // 200x100 rectangle at (10, 20) gets scale 2 by 2 and offset (10, 20),
                        // which puts its origin at the rectangle's top-left corner.
                        matrix.SetScale((float)aDestRect.Width / aBitmap.Image.Width, (float)aDestRect.Height / aBitmap.Image.Height);
                        matrix.PostTranslate(aDestRect.Left, aDestRect.Top);
                        shader.SetLocalMatrix(matrix);
                    }
                    using (Android.Graphics.Drawables.PaintDrawable paintDrawable = new Android.Graphics.Drawables.PaintDrawable())
                    {
                        paintDrawable.SetBounds(aDestRect.Left, aDestRect.Top, aDestRect.Right, aDestRect.Bottom);
                        paintDrawable.SetCornerRadius(aCornerRadius);
                        paintDrawable.Paint.SetShader(shader);
                        paintDrawable.Draw(aGraphics.Canvas);
                        // Detach the shader before both objects are disposed, so the drawable's
                        // paint no longer refers to it.
                        paintDrawable.Paint.SetShader(null);
                    }
                }
                if (aFrameThickness > 0)
                {
                    // The frame is drawn through OpSystem with the same radius, on top of the
                    // image just painted.
                    OpSystem.Current.DrawRoundedRectangle(aGraphics, aDestRect, aCornerRadius, aFrameThickness, aFrameColour, false, TransparentColour);
                }
            }
        }

        /// <summary>
        /// Returns the pixel height of aText laid out with aFont's size and typeface. The layout
        /// width is int.MaxValue, so the text never wraps and only explicit line breaks add lines.
        /// Spacing multiplier 1, extra spacing 0 and no font padding give the plain line height.
        /// </summary>
        private static int GetTextHeight(Graphics aGraphics, string aText, Font aFont)
        {
            using (Android.Text.TextPaint textPaint = new Android.Text.TextPaint())
            {
                textPaint.TextSize = aFont.Size;
                textPaint.SetTypeface(aFont.Typeface);
                using (Android.Text.StaticLayout layout = new Android.Text.StaticLayout(aText, textPaint, int.MaxValue, Android.Text.Layout.Alignment.AlignNormal, 1, 0, false))
                {
                    return layout.Height;
                }
            }
        }
        /// <summary>
        /// Entry point for rounded rectangles; empty rectangles draw nothing. The gradient path is
        /// taken only when fillRect is set and the two colours differ. An unfilled shape, or one
        /// with equal colours, goes to the basic overload with TopLeft as the solid fill.
        /// </summary>
        public static void DrawRoundedRectangle(Graphics graphics, Rectangle rect, int arcSize, int frameSize, Color frameColour, bool fillRect, GradientColours fillColours, FillDirection fillDirection, bool fillOutsideRect, Color fillOutsideColour)
        {
            if (rect.Width > 0 && rect.Height > 0)
            {
                if (!fillRect || !fillColours.IsGradient())
                {
                    DrawRoundedRectangle(graphics, rect, arcSize, frameSize, frameColour, fillRect, fillColours.TopLeft, fillOutsideRect, fillOutsideColour);
                }
                else
                {
                    GradientFillRoundedRectangle(graphics, rect, arcSize, frameSize, frameColour, fillColours, fillDirection, fillOutsideRect, fillOutsideColour);
                }
            }
        }

        /// <summary>
        /// The enum is cast by numeric value, so Painting.FillDirection and OpSystem.FillDirection
        /// must list their members in the same order. The result is whatever OpSystem reports.
        /// </summary>
        public static bool GradientFill(Graphics graphics, Rectangle rect, GradientColours colours, FillDirection fillDir)
        {
            return OpSystem.Current.GradientFill(graphics, rect, colours.TopLeft, colours.BottomRight, (OpSystem.FillDirection)fillDir);
        }

        /// <summary>
        /// Draw text out to the display buffer.
        /// </summary>
        /// <param name="textRect">The rectangle being filled with the text.</param>
        /// <param name="wrappingMode">How the text is fitted into the rectangle.</param>
        public static void DrawText(Graphics graphics, string text, ref RectangleF textRect, Font font, Color textColour, Painting.Alignment textAlign, bool singleLine, Painting.Wrapping wrappingMode)
        {
            // Each Wrapping alias shares one of these four values, so the four cases cover every
            // named member; Alignment is likewise cast by value to OpSystem.Alignment.
            switch (wrappingMode)
            {
                case Wrapping.NoWrap:
                    {
                        OpSystem.Current.DrawString(graphics, font, textColour, text, textRect, (OpSystem.Alignment)textAlign, singleLine);
                        break;
                    }
                case Wrapping.AutoEllipsis:
                    {
                        OpSystem.Current.DrawEndEllipsisString(graphics, font, textColour, text, textRect, (OpSystem.Alignment)textAlign, singleLine);
                        break;
                    }
                case Wrapping.Shrink:
                    {
                        OpSystem.Current.DrawStringToFit(graphics, font, textColour, text, textRect, (OpSystem.Alignment)textAlign, singleLine);
                        break;
                    }
                case Wrapping.WordWrap:
                    {
                        // Word wrap forces singleLine to false whatever the caller passed, so the
                        // text can flow onto further lines.
                        OpSystem.Current.DrawString(graphics, font, textColour, text, textRect, (OpSystem.Alignment)textAlign, false);
                        break;
                    }
            }
        }

        /// <summary>
        /// Line height for font, measured on a one-line layout of "|" through the shared scratch
        /// Graphics.
        /// </summary>
        public static int CalculateMaximumTextHeight(Font font)
        {
            return GetTextHeight(iTempDc, "|", font);
        }

        public static Size MeasureText(string text, Font font, bool singleLine, int lineWidth)
        {
            // Measures against the shared scratch Graphics, so no target surface is needed;
            // lineWidth and singleLine are passed on unchanged.
            return OpSystem.Current.MeasureString(iTempDc, font, text, lineWidth, singleLine);
        }

        // Basic
        private static void DrawRoundedRectangle(Graphics graphics, Rectangle rect, int arcSize, int frameSize, Color frameColour, bool fillRect, Color fillColour, bool fillOutsideRect, Color fillOutsideColour)
        {
            // Three cases. With fillOutsideRect and fillRect, the whole rectangle is filled with
            // fillOutsideColour, and then the OpSystem draw at the end paints the filled rounded
            // shape over it, leaving that colour in the corners. With fillOutsideRect but no fill,
            // the shape is drawn offscreen and composited. Without fillOutsideRect, OpSystem draws
            // directly.
            if (fillOutsideRect)
            {
                if (fillRect)
                {
                    SolidFill(graphics, rect, fillOutsideColour);
                }
                else
                {
                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        // The shape is drawn at the origin of the scratch bitmap, and tempRect
                        // then serves as the source area, since the scratch bitmap may be larger
                        // than rect.
                        Rectangle tempRect = new Rectangle(0, 0, rect.Width, rect.Height);

                        EnlargeTempBuffer(rect.Width, rect.Height);

                        // This recursive call has fillRect true and TransparentColour as its fill.
                        // It paints fillOutsideColour behind a rounded shape filled with the key
                        // colour, and it cannot recurse further because fillRect is now true.
                        // TransparentBlt then clears every key-coloured pixel, leaving only the
                        // outside colour and the frame over the target.
                        DrawRoundedRectangle(iTempDc, tempRect, arcSize, frameSize, frameColour, true, TransparentColour, fillOutsideRect, fillOutsideColour);
                        TransparentBlt(graphics, iTempBmp, tempRect, rect, TransparentColour);
                    }
                    // Returning here skips the direct OpSystem draw for this case.
                    return;
                }
            }


            OpSystem.Current.DrawRoundedRectangle(graphics, rect, arcSize, frameSize, frameColour, fillRect, fillColour);
        }

        /// <summary>
        /// Makes the scratch bitmap at least aWidth by aHeight, never smaller than it already is in
        /// either dimension: with a 240x240 bitmap, a request for 300x100 becomes 300x240. When it
        /// must grow, the old Graphics and bitmap are disposed and both fields are replaced, so any
        /// earlier reference to iTempDc or iTempBmp is left pointing at disposed objects.
        /// </summary>
        private static void EnlargeTempBuffer(int aWidth, int aHeight)
        {
            if (iTempBmp != null)
            {
                if (iTempBmp.Width > aWidth)
                {
                    aWidth = iTempBmp.Width;
                }

                if (iTempBmp.Height > aHeight)
                {
                    aHeight = iTempBmp.Height;
                }
            }

            if (iTempBmp == null || iTempBmp.Width < aWidth || iTempBmp.Height < aHeight)
            {
                if (iTempDc != null)
                {
                    iTempDc.Dispose();
                }

                if (iTempBmp != null)
                {
                    iTempBmp.Dispose();
                }

                iTempBmp = new Bitmap(aWidth, aHeight);
                iTempDc = Graphics.FromImage(iTempBmp);
            }
        }

        #endregion

        #region Nested members

        /// <summary>
        /// Diagonal has no special handling in GradientFillRoundedRectangle, which draws it left to
        /// right; Vertical is another name for TopToBottom.
        /// </summary>
        public enum FillDirection
        {
            LeftToRight,
            TopToBottom,
            Diagonal,
            Vertical = TopToBottom
        }

        /// <summary>
        /// Only four distinct values exist, and every other name is an alias for one of them, so a
        /// switch on the four covers all names.
        /// </summary>
        public enum Wrapping
        {
            NoWrap,
            AutoEllipsis,
            Shrink,
            WordWrap,
            None = NoWrap,
            EndEllipsis = AutoEllipsis,
            EllipsisWord = AutoEllipsis,
            EllipsisPath = AutoEllipsis,
            WrapEllipsis = AutoEllipsis,
            Word = WordWrap,
            ByWord = WordWrap,
            WrapWords = WordWrap,
            WrapName = WordWrap,
            Normal = WordWrap,
            Standard = WordWrap,
            Enabled = WordWrap,
            ExpandHeight = WordWrap,
            AllowMidWordWrap = WordWrap,
            DotTerminatedWordWrap = WordWrap
        }

        /// <summary>
        /// Nine positions in row order from top-left to bottom-right. The aliases map onto Left,
        /// Centre and Right, and NearCentre is another name for Left.
        /// </summary>
        public enum Alignment
        {
            TopLeft,
            Top,
            TopRight,
            Left,
            Centre,
            Right,
            BottomLeft,
            Bottom,
            BottomRight,
            Center = Centre,
            MiddleCentre = Centre,
            MiddleCenter = Centre,
            MiddleLeft = Left,
            CentreLeft = Left,
            NearCentre = Left,
            MiddleRight = Right
        }
        #endregion
    }
}
