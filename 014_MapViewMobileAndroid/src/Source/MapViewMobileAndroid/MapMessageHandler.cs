using System;

namespace Zaltelio
{
	/// <summary>
	/// Receives the native map view's messages (the message part is AddressLookup's WinMessageHandler) and gives its painter.
	/// </summary>
	public abstract class MapMessageHandler : AddressLookup.WinMessageHandler
	{
		public abstract AppPainter GetPainter();

		public abstract Action<int, int, int> GetMessageHandler();
	}
}
