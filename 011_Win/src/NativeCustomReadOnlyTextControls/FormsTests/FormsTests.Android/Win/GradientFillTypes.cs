namespace AddressLookup
{
	/// <summary>
	/// A vertex of a gradient fill (Win32 TRIVERTEX), see <see cref="OpSystem.GradientFill"/>.
	/// </summary>
	public struct TRIVERTEX
	{
		public int x;
		public int y;
		public ushort Red;
		public ushort Green;
		public ushort Blue;
		public ushort Alpha;
	}

	/// <summary>
	/// The two vertices of a gradient filled rectangle (Win32 GRADIENT_RECT).
	/// </summary>
	public struct GRADIENT_RECT
	{
		public uint UpperLeft;
		public uint LowerRight;
	}
}
