// Stand-in for Android.Graphics.Canvas: draws into a bitmap's pixels inside its clip, with no anti-aliasing; texts are recorded, not drawn.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
    public class Canvas : IDisposable
    {
        private struct Box
        {
            public int L, T, R, B;

            public Box(int l, int t, int r, int b)
            {
                L = l; T = t; R = r; B = b;
            }

            public bool IsEmpty => R <= L || B <= T;

            public bool Contains(int x, int y) => x >= L && x < R && y >= T && y < B;

            public Box Intersect(Box o) => new Box(Math.Max(L, o.L), Math.Max(T, o.T), Math.Min(R, o.R), Math.Min(B, o.B));
        }

        private readonly Bitmap iBitmap;
        private List<Box> iClip;
        private readonly Stack<List<Box>> iSaved = new Stack<List<Box>>();

        public int Density { get; set; } = 160;

        public Canvas(Bitmap bitmap)
        {
            iBitmap = bitmap;
            iClip = new List<Box> { new Box(0, 0, bitmap.Width, bitmap.Height) };
        }

        public int Save()
        {
            // Only the clip is saved, since this canvas keeps no matrix.
            iSaved.Push(new List<Box>(iClip));
            return iSaved.Count;
        }

        public void Restore()
        {
            // A restore with no matching save is ignored here; Android treats it as an error and
            // throws an IllegalStateException.
            if (iSaved.Count > 0)
            {
                iClip = iSaved.Pop();
            }
        }

        public bool ClipRect(Rect rect)
        {
            Box box = new Box(rect.Left, rect.Top, rect.Right, rect.Bottom);
            List<Box> clip = new List<Box>();
            foreach (Box b in iClip)
            {
                Box i = b.Intersect(box);
                if (!i.IsEmpty)
                {
                    clip.Add(i);
                }
            }
            iClip = clip;
            return clip.Count > 0;
        }

        public bool ClipRect(float left, float top, float right, float bottom, Region.Op op)
        {
            Box box = new Box((int)left, (int)top, (int)right, (int)bottom).Intersect(new Box(0, 0, iBitmap.Width, iBitmap.Height));
            // Every op other than Replace adds the box to the clip as a union, Intersect and
            // Difference included; Android would intersect with the box or subtract it for those.
            if (op == Region.Op.Replace)
            {
                iClip = new List<Box>();
            }
            if (!box.IsEmpty)
            {
                iClip.Add(box);
            }
            return iClip.Count > 0;
        }

        public bool GetClipBounds(Rect bounds)
        {
            if (iClip.Count == 0)
            {
                bounds.Left = bounds.Top = bounds.Right = bounds.Bottom = 0;
                return false;
            }
            Box all = iClip[0];
            foreach (Box b in iClip)
            {
                all = new Box(Math.Min(all.L, b.L), Math.Min(all.T, b.T), Math.Max(all.R, b.R), Math.Max(all.B, b.B));
            }
            bounds.Left = all.L;
            bounds.Top = all.T;
            bounds.Right = all.R;
            bounds.Bottom = all.B;
            return true;
        }

        public void DrawColor(Color color)
        {
            Fill(new Box(0, 0, iBitmap.Width, iBitmap.Height), color.ToArgb(), null);
        }

        public void DrawRect(Rect rect, Paint paint)
        {
            int l = rect.Left, t = rect.Top, r = rect.Right, b = rect.Bottom;
            // Only the paint's colour is used and any shader on it is ignored, whereas Android
            // paints with the shader when one is set.
            int colour = paint.Color.ToArgb();
            if (paint.PaintStyle == Paint.Style.Fill)
            {
                Fill(new Box(l, t, r, b), colour, paint.Mode);
            }
            else
            {
                // The stroke lies wholly inside the rectangle here; Android centres a stroke on
                // the edges, so half of its width falls outside.
                int w = Math.Max(1, (int)paint.StrokeWidth);
                Fill(new Box(l, t, r, Math.Min(b, t + w)), colour, paint.Mode);
                Fill(new Box(l, Math.Max(t, b - w), r, b), colour, paint.Mode);
                Fill(new Box(l, t, Math.Min(r, l + w), b), colour, paint.Mode);
                Fill(new Box(Math.Max(l, r - w), t, r, b), colour, paint.Mode);
            }
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            int x0 = (int)startX, y0 = (int)startY, x1 = (int)stopX, y1 = (int)stopY;
            int w = Math.Max(1, (int)paint.StrokeWidth);
            int colour = paint.Color.ToArgb();
            int dx = Math.Abs(x1 - x0), sx = x0 < x1 ? 1 : -1;
            int dy = -Math.Abs(y1 - y0), sy = y0 < y1 ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                Fill(new Box(x0 - (w - 1) / 2, y0 - (w - 1) / 2, x0 - (w - 1) / 2 + w, y0 - (w - 1) / 2 + w), colour, paint.Mode);
                if (x0 == x1 && y0 == y1)
                {
                    break;
                }
                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x0 += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y0 += sy;
                }
            }
        }

        /// <summary>Copies (and scales) src of the bitmap, or all of it, into dst; the texts on it come along.</summary>
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            Box s = src == null ? new Box(0, 0, bitmap.Width, bitmap.Height) : new Box(src.Left, src.Top, src.Right, src.Bottom);
            Box d = new Box(dst.Left, dst.Top, dst.Right, dst.Bottom);
            if (s.IsEmpty || d.IsEmpty)
            {
                return;
            }
            int sw = s.R - s.L, sh = s.B - s.T, dw = d.R - d.L, dh = d.B - d.T;
            Xfermode mode = paint?.Mode;
            // Copy from a snapshot, so a bitmap drawn on itself reads what it held before.
            int[] source = bitmap == iBitmap ? (int[])bitmap.Pixels.Clone() : bitmap.Pixels;
            Func<int, int, int> sourceAt = (x, y) =>
            {
                int sx = s.L + (int)((long)(x - d.L) * sw / dw);
                int sy = s.T + (int)((long)(y - d.T) * sh / dh);
                return (sx >= 0 && sy >= 0 && sx < bitmap.Width && sy < bitmap.Height) ? source[sy * bitmap.Width + sx] : 0;
            };
            Fill(d, sourceAt, mode);

            List<Bitmap.TextRecord> texts;
            lock (bitmap.TextList)
            {
                texts = new List<Bitmap.TextRecord>(bitmap.TextList);
            }
            foreach (Bitmap.TextRecord text in texts)
            {
                if (s.Contains(text.MiddleX, text.MiddleY))
                {
                    AddText(new Bitmap.TextRecord(text.Text, MapX(text.X, s, d), MapY(text.Y, s, d), text.Colour,
                        MapX(text.MiddleX, s, d), MapY(text.MiddleY, s, d)));
                }
            }
        }

        private static int MapX(int x, Box s, Box d)
        {
            return d.L + (int)((long)(x - s.L) * (d.R - d.L) / (s.R - s.L));
        }

        private static int MapY(int y, Box s, Box d)
        {
            return d.T + (int)((long)(y - s.T) * (d.B - d.T) / (s.B - s.T));
        }

        /// <summary>Draws no glyphs: records the text, its position (left, baseline) and colour on the bitmap.</summary>
        public void DrawText(string text, float x, float y, Paint paint)
        {
            AddText(new Bitmap.TextRecord(text, (int)x, (int)y, paint.Color.ToArgb(),
                (int)(x + paint.MeasureText(text) / 2), (int)(y + paint.Ascent() / 2)));
        }

        private void AddText(Bitmap.TextRecord text)
        {
            if (InClip(text.MiddleX, text.MiddleY) && text.Text.Length > 0)
            {
                lock (iBitmap.TextList)
                {
                    iBitmap.TextList.Add(text);
                }
            }
        }

        private bool InClip(int x, int y)
        {
            foreach (Box b in iClip)
            {
                if (b.Contains(x, y))
                {
                    return true;
                }
            }
            return false;
        }

        private void Fill(Box area, int colour, Xfermode mode)
        {
            Fill(area, (x, y) => colour, mode);
        }

        // Writes the source colours into area's pixels inside the clip; an opaque pixel over the middle of a text hides it.
        private void Fill(Box area, Func<int, int, int> sourceAt, Xfermode mode)
        {
            bool atop = mode is PorterDuffXfermode pd && pd.Mode == PorterDuff.Mode.SrcAtop;
            int width = iBitmap.Width;
            int[] pixels = iBitmap.Pixels;
            for (int c = 0; c < iClip.Count; c++)
            {
                Box box = area.Intersect(iClip[c]);
                if (box.IsEmpty)
                {
                    continue;
                }
                for (int y = box.T; y < box.B; y++)
                {
                    for (int x = box.L; x < box.R; x++)
                    {
                        if (!InEarlierClip(c, x, y))
                        {
                            int i = y * width + x;
                            pixels[i] = Blend(pixels[i], sourceAt(x, y), atop);
                        }
                    }
                }
            }
            lock (iBitmap.TextList)
            {
                iBitmap.TextList.RemoveAll(t => area.Contains(t.MiddleX, t.MiddleY) && InClip(t.MiddleX, t.MiddleY) && (uint)sourceAt(t.MiddleX, t.MiddleY) >= 0xFF000000u);
            }
        }

        // Overlapping clip boxes (a union) write each pixel once: in the first box that holds it.
        private bool InEarlierClip(int aClip, int x, int y)
        {
            for (int c = 0; c < aClip; c++)
            {
                if (iClip[c].Contains(x, y))
                {
                    return true;
                }
            }
            return false;
        }

        private static int Blend(int dst, int src, bool atop)
        {
            int sa = (src >> 24) & 0xFF;
            int da = (dst >> 24) & 0xFF;
            if (atop && da == 0)
            {
                return dst;
            }
            if (sa == 0xFF)
            {
                return atop ? (src & 0xFFFFFF) | (da << 24) : src;
            }
            if (sa == 0)
            {
                return dst;
            }
            int r = (((src >> 16) & 0xFF) * sa + ((dst >> 16) & 0xFF) * (255 - sa)) / 255;
            int g = (((src >> 8) & 0xFF) * sa + ((dst >> 8) & 0xFF) * (255 - sa)) / 255;
            int b = ((src & 0xFF) * sa + (dst & 0xFF) * (255 - sa)) / 255;
            int a = atop ? da : sa + da * (255 - sa) / 255;
            return (a << 24) | (r << 16) | (g << 8) | b;
        }

        public void Dispose()
        {
        }
    }
}
