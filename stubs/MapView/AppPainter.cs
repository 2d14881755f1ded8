// Stand-in for the map engine's AppPainter: what the engine paints the map with (it paints nothing here).
namespace Zaltelio
{
    public class AppPainter
    {
    }
}
