/*
 * Integer rectangle built from a RectangleF, with width and height computed as edge differences.
 */
using System.Drawing;

namespace AddressLookup
{
public struct Rect
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;

		public Rect(System.Drawing.RectangleF r)
		{
			// Casts truncate toward zero: 2.7 becomes 2, -1.5 becomes -1.
			Left = (int)r.Left;
			Top = (int)r.Top;
			Bottom = (int)r.Bottom;
			Right = (int)r.Right;
		}

		public int Height()
		{
			return Bottom - Top;
		} // Height

		public int Width()
		{
			return Right - Left;
		} // Width
	};
}
