// Stand-in for Android.Graphics.Bitmap: an ARGB8888 bitmap that keeps its pixels and the texts drawn on it.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
    public sealed class Bitmap : IDisposable
    {
        public enum Config
        {
            Argb8888
        }

        /// <summary>A text drawn on the bitmap (DrawText draws no glyphs): what the screen shows.
        /// It shows while the middle of its box is inside the clip and not painted over.</summary>
        public sealed class TextRecord
        {
            public string Text { get; }
            public int X { get; }
            public int Y { get; }
            public int Colour { get; }
            internal int MiddleX { get; }
            internal int MiddleY { get; }

            internal TextRecord(string text, int x, int y, int colour, int middleX, int middleY)
            {
                Text = text;
                X = x;
                Y = y;
                Colour = colour;
                MiddleX = middleX;
                MiddleY = middleY;
            }

            public override string ToString()
            {
                return X + "," + Y + " " + Text;
            }
        }

        internal readonly int[] Pixels;
        internal readonly List<TextRecord> TextList = new List<TextRecord>();

        public int Width { get; }
        public int Height { get; }

        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height);
        }

        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config)
        {
            Bitmap bitmap = new Bitmap(width, height);
            Array.Copy(colors, bitmap.Pixels, bitmap.Pixels.Length);
            return bitmap;
        }

        /// <summary>
        /// The config and isMutable arguments are ignored, so the copy is always writable; Android
        /// gives an immutable copy when isMutable is false.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            Bitmap copy = new Bitmap(Width, Height);
            Array.Copy(Pixels, copy.Pixels, Pixels.Length);
            lock (TextList)
            {
                copy.TextList.AddRange(TextList);
            }
            return copy;
        }

        /// <summary>The texts drawn on the bitmap, in drawing order (for a host or a test).</summary>
        public IList<TextRecord> Texts
        {
            get
            {
                lock (TextList)
                {
                    return TextList.ToArray();
                }
            }
        }

        public int GetPixel(int x, int y)
        {
            CheckPoint(x, y);
            return Pixels[y * Width + x];
        }

        public void GetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            // Unlike Android, this stub does not check the stride against the width, so a stride
            // smaller than the width makes the copied rows overlap in the array.
            CheckArea(x, y, width, height);
            for (int row = 0; row < height; row++)
            {
                Array.Copy(Pixels, (y + row) * Width + x, pixels, offset + row * stride, width);
            }
        }

        public void SetPixels(int[] pixels, int offset, int stride, int x, int y, int width, int height)
        {
            // There is no check that the bitmap is mutable, which Android makes (throwing
            // IllegalStateException otherwise), and no check of the stride.
            CheckArea(x, y, width, height);
            for (int row = 0; row < height; row++)
            {
                Array.Copy(pixels, offset + row * stride, Pixels, (y + row) * Width + x, width);
            }
        }

        private void CheckPoint(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height)
            {
                throw new ArgumentException("x or y is outside the bitmap");
            }
        }

        private void CheckArea(int x, int y, int width, int height)
        {
            if (x < 0 || y < 0 || width < 0 || height < 0 || x + width > Width || y + height > Height)
            {
                throw new ArgumentException("The area is outside the bitmap");
            }
        }

        public void Dispose()
        {
        }
    }
}
