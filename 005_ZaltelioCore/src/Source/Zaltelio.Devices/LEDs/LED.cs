namespace Zaltelio.Devices.LEDs
{
    /// <summary>
    /// The available LEDs .
    /// </summary>
    public enum LED
    {
        /// <summary>
        /// Aliases equal Light1 and Light2, so they address the same lights.
        /// </summary>
        All,
        Light1,
        Light2,
        GprsLed = Light1,
        GpsLed = Light2
    }
}
