/*
 * Makes the map view create a MobileMapMessageHandler for its messages.
 */
namespace Zaltelio
{
	public class MapMobileOpSystem: MapViewOpSystem
	{
		public override Zaltelio.MapMessageHandler CreateMessageHandler(AppPainter aPainter)
		{
			// The handler stores this painter and returns it from GetPainter.
			return new MobileMapMessageHandler(aPainter);
		}
	}
}
