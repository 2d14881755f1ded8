/*
 * Declares a MapControl subclass whose only member, an empty constructor, adds no behavior.
 */
using Zaltelio.UI.Controls;

namespace Zaltelio.RasterMap
{
    public class NoRasterMapControl : MapControl
    {
        public NoRasterMapControl()
        {
        }
    }
}
