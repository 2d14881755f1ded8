/*
 * Base for auto-plot conditions: subclasses check positions, reset, and may override the empty
 * Restart.
 */
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.AutoPlotting
{
    public abstract class AutoPlotTrigger
    {
        public abstract bool Check(AutoPlotPosition aPosition, bool aValidGps);
        public abstract void Reset(AutoPlotPosition aPosition);

        public virtual void Restart()
        { }
    }
}
