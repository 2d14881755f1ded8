/*
 * Font type holding a size, a style and an Android typeface.
 */
using System;

namespace System.Drawing
{
	public sealed class Font : IDisposable
	{
		private float iSize;
		private FontStyle iStyle;
		private Android.Graphics.Typeface iTypeface;

		public string Name
		{
			get { return "Droid"; }
		}

		public float Size
		{
			get { return iSize; }
		}

		public FontStyle Style
		{
			get { return iStyle; }
		}

		public Android.Graphics.Typeface Typeface
		{
			get { return iTypeface; }
		}

		/// <summary>
		/// The typeface is always built from the "Droid" family, whatever aName is. Only the Bold
		/// flag of aStyle changes it; other flags such as Italic give Normal.
		/// </summary>
		public Font(string aName, float aSize, FontStyle aStyle)
		{
			Android.Graphics.TypefaceStyle style = Android.Graphics.TypefaceStyle.Normal;
			if ((aStyle & FontStyle.Bold) != FontStyle.Regular)
			{
				style = Android.Graphics.TypefaceStyle.Bold;
			}

			iSize = aSize;
			iStyle = aStyle;
			iTypeface = Android.Graphics.Typeface.Create("Droid", style);
		}

		public void Dispose()
		{
			iTypeface.Dispose();
		}
	}
}
