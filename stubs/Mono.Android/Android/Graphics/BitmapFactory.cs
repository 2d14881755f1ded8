// Stand-in for Android.Graphics.BitmapFactory: decodes PNG/BMP/JPEG streams with StbImageSharp.
using System;
using System.IO;
using StbImageSharp;

namespace Android.Graphics
{
    public static class BitmapFactory
    {
        public class Options
        {
            public Bitmap.Config InPreferredConfig { get; set; }
            public bool InDither { get; set; }
        }

        /// <summary>Decodes an image; null if the stream holds no image it can decode.</summary>
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
        {
            try
            {
                ImageResult image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
                int[] colours = new int[image.Width * image.Height];
                byte[] data = image.Data;
                for (int i = 0; i < colours.Length; i++)
                {
                    colours[i] = (data[i * 4 + 3] << 24) | (data[i * 4] << 16) | (data[i * 4 + 1] << 8) | data[i * 4 + 2];
                }
                return Bitmap.CreateBitmap(colours, image.Width, image.Height, Bitmap.Config.Argb8888);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
