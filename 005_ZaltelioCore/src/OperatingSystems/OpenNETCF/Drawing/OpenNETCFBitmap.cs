/*
 * Bitmap type backed by an Android bitmap in 32-bit ARGB format, created from a stream, from a
 * size or from another Bitmap.
 */
using System.IO;

namespace System.Drawing
{
	public sealed class Bitmap : Image
	{
		private Android.Graphics.Bitmap iImage;

		public Android.Graphics.Bitmap Image
		{
			get { return iImage; }
		}

		public Bitmap(Stream aStream)
		{
			Android.Graphics.BitmapFactory.Options options = new Android.Graphics.BitmapFactory.Options();
			options.InPreferredConfig = Android.Graphics.Bitmap.Config.Argb8888;
			options.InDither = true;
			// DecodeStream returns null for data it cannot decode, and the next line then throws.
			iImage = Android.Graphics.BitmapFactory.DecodeStream(aStream, null, options);
			iSize = new Size(iImage.Width, iImage.Height);
		}

		public Bitmap(int aWidth, int aHeight)
		: base(aWidth, aHeight)
		{
			iImage = Android.Graphics.Bitmap.CreateBitmap(aWidth, aHeight, Android.Graphics.Bitmap.Config.Argb8888);
		}

		public Bitmap(Bitmap aBitmap)
			: base(aBitmap)
		{
			// Makes a separate mutable pixel copy, so drawing on one bitmap does not change the
			// other.
			iImage = aBitmap.Image.Copy(Android.Graphics.Bitmap.Config.Argb8888, true);
	    }

		public Color GetPixel(int x, int y)
		{
			return Color.FromArgb(iImage.GetPixel(x, y));
		}

		protected override void Dispose(bool aDisposing)
		{
			iImage.Dispose();
		}
	}
}
