/*
 * Converts a 0–100 brightness percentage into a raw hardware value in two steps. First, the
 * percentage is squeezed into the band allowed by the current light level. Then it is scaled into
 * the device's iMinimum..iMaximum range and passed to the subclass's SetBrightness. The last
 * requested percentage is kept, so when a subclass reports a new light level the same request is
 * reapplied within the new band.
 */
namespace Zaltelio.Devices.Backlight
{
    public abstract class BacklightHandler
    {
        public enum LightLevel
        {
            Unknown,
            Night,
            Twilight,
            Dusk,
            Day
        }

        protected abstract bool SetBrightness(int aValue);

        /// <summary>
        /// Raw hardware range given at construction and used as the ends of the final scaling.
        /// </summary>
        protected int iMinimum;
        protected int iMaximum;
       
        private BacklightHandler.LightLevel iLightLevel;
        private int iLastPercentage;
        private int iMinPercent;
        private int iMaxPercent;
        
        public BacklightHandler.LightLevel CurrentLightLevel
        {
            get { return iLightLevel; }
        }
        
        public BacklightHandler(int aMinimum, int aMaximum)
        {
            iMinimum            = aMinimum;
            iMaximum            = aMaximum;

            UpdateBrightnessRange();
        }

        /// <summary>
        /// Percentages outside 0–100 are clamped, and integer division truncates. Example at Day
        /// (band 20–100) with raw range 10–255 and 50%: intensity = 20 + 50*80/100 = 60, and value
        /// = 10 + 245*60/100 = 157.
        /// </summary>
        public bool Set(int aPercentage)
        {
            if ( aPercentage < 0 ) 
            {
                aPercentage = 0;
            } 
            else if ( aPercentage > 100 ) 
            {
                aPercentage = 100;
            }
            iLastPercentage = aPercentage;
            int intensity = iMinPercent + ((aPercentage * (iMaxPercent - iMinPercent)) / 100);
            int value     = (int)(iMinimum + (((iMaximum - iMinimum) * intensity) / 100));
            return SetBrightness(value);
        }

        /// <summary>
        /// Monitors light sensors if they are present
        /// </summary>
        public virtual void MonitorLightSensor()
        {
        }

        /// <summary>
        /// Reads a raw value from the light sensor
        /// </summary>
        /// <returns>value read, 0 if unable to read</returns>
        public virtual int ReadLightSensor()
        {
            return 0;
        }

        /// <summary>
        /// Acts only on an actual change: it recomputes the band and reapplies the last percentage,
        /// so the backlight follows the light level without a new request.
        /// </summary>
        protected void SetLightLevel(LightLevel aLevel)
        {
            if (iLightLevel != aLevel)
            {
                iLightLevel = aLevel;
                UpdateBrightnessRange();
                Set(iLastPercentage);
            }
        }

        /// <summary>
        /// The constructor runs this while the level is still Unknown, its default, which allows
        /// the full 0–100 band.
        /// </summary>
        private void UpdateBrightnessRange()
        {
            switch (iLightLevel)
            {
                case LightLevel.Night  : iMinPercent  = 0; iMaxPercent = 25;  break;
                case LightLevel.Twilight: iMinPercent = 5; iMaxPercent = 40; break;
                case LightLevel.Dusk   : iMinPercent = 10; iMaxPercent = 80;  break;
                case LightLevel.Day    : iMinPercent = 20; iMaxPercent = 100; break;
                default                : iMinPercent  = 0; iMaxPercent = 100; break;
            }
        }
    }
}
