using System;

namespace AddressLookup
{
	/// <summary>
	/// This is a cross platform class that allows post and send message.
	/// </summary>
	public abstract class OpSystem
	{
		/// <summary>
		/// Stays null until a platform implementation is assigned; every call through it needs that
		/// done first.
		/// </summary>
		public static OpSystem Current;

		public abstract uint SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lParam);

		public abstract bool GradientFill(IntPtr hdc, TRIVERTEX[] pVertex, uint dwNumVertex,
			GRADIENT_RECT[] pMesh, uint dwNumMesh, uint dwMode);

		public abstract int DrawText(IntPtr hDC, String lpString, int nCount,
			ref Rect lpRect, uint uFormat);

		public abstract WinMessageHandler CreateMessageHandler();
		public abstract IntPtr SelectObject(IntPtr hDC, IntPtr GDIObject);
		static OpSystem()
		{
		}
	}
}
