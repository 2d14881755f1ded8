/*
 * Graphics type that draws onto an Android canvas. The canvas is either passed in or created over
 * a bitmap by FromImage, and it is disposed only in the second case.
 */
using System;

namespace System.Drawing
{
	public sealed class Graphics : IDisposable
	{
		private Android.Graphics.Canvas iCanvas;
		/// <summary>
		/// True only for canvases created by FromImage; a canvas passed to the public constructor
		/// stays the caller's to dispose.
		/// </summary>
		private bool iCanvasOwned = false;

        public Android.Graphics.Canvas Canvas
        {
            get { return iCanvas; }
        }

        public float DpiY
        {
            get { return iCanvas.Density; }
        }

		public Graphics(Android.Graphics.Canvas aCanvas)
		{
			iCanvas = aCanvas;
		}

		private Graphics(Android.Graphics.Bitmap aImage)
		{
			iCanvas = new Android.Graphics.Canvas(aImage);
			iCanvasOwned = true;
		}

		public static Graphics FromImage(Bitmap aImage)
		{
			return new Graphics(aImage.Image);
		}

		public void DrawLine(Pen aPen, int x1, int y1, int x2, int y2)
		{
			iCanvas.DrawLine(x1, y1, x2, y2, aPen.Paint);
		}

		/// <summary>
		/// Joins each pair of consecutive points and then the last point back to the first. An
		/// empty array throws on the closing line, and a single point draws one zero-length
		/// segment.
		/// </summary>
		public void DrawPolygon(Pen aPen, Point[] aPoints)
		{
			int n = aPoints.Length;
			for (int i = 1; i < n; i++)
			{
				iCanvas.DrawLine(aPoints[i-1].X, aPoints[i-1].Y, aPoints[i].X, aPoints[i].Y, aPen.Paint);
			}
			iCanvas.DrawLine(aPoints[n-1].X, aPoints[n-1].Y, aPoints[0].X, aPoints[0].Y, aPen.Paint);
		}

		public void DrawRectangle(Pen aPen, Rectangle aRect)
		{
			using (Android.Graphics.Rect r = new Android.Graphics.Rect(aRect.Left, aRect.Top, aRect.Right, aRect.Bottom))
			{
				iCanvas.DrawRect(r, aPen.Paint);
			}
		}

		public void DrawRectangle(Pen aPen, int x, int y, int aWidth, int aHeight)
		{
			using (Android.Graphics.Rect aRect = new Android.Graphics.Rect(x, y, x + aWidth, y + aHeight))
			{
				iCanvas.DrawRect(aRect, aPen.Paint);
			}
		}

		public void Dispose()
		{
			if (iCanvasOwned)
			{
				iCanvas.Dispose();
			}
		}
	}
}
