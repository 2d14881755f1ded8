namespace Zaltelio.Metrology
{
    /// <summary>
    /// Holds the configuration of the current vehicle as it relates to the metrology software.
    /// </summary>
    public class MeterConfig
    {
        bool iChargeDistanceWhenStopped;
        bool iManualWaitingTime;

        public bool ChargeDistanceWhenStopped
        {
            get
            {
                return iChargeDistanceWhenStopped;
            }
        }

        public bool ManualWaitingTime
        {
            get
            {
                return iManualWaitingTime;
            }
        }

        /// <summary>
        /// Both settings are fixed at construction and there are no setters, so a changed
        /// configuration needs a new instance.
        /// </summary>
        public MeterConfig(bool aChargeDistanceWhenStopped, bool aManualWaitingTime)
        {
            iChargeDistanceWhenStopped = aChargeDistanceWhenStopped;
            iManualWaitingTime = aManualWaitingTime;
        }
    }

}
