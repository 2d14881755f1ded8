// Stand-in for the map engine's MapViewOpSystem: the platform's side of the engine, which makes the handler
// that brings the engine's messages to the program (014's MapMobileOpSystem is the Android one).
namespace Zaltelio
{
    public abstract class MapViewOpSystem
    {
        public abstract MapMessageHandler CreateMessageHandler(AppPainter aPainter);
    }
}
