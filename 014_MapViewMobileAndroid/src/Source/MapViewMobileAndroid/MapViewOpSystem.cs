namespace Zaltelio
{
	/// <summary>
	/// The platform's part of the native map view: makes the handler of its messages.
	/// </summary>
	public abstract class MapViewOpSystem
	{
		public abstract MapMessageHandler CreateMessageHandler(AppPainter aPainter);
	}
}
