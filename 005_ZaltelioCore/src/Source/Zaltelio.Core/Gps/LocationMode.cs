namespace Zaltelio.Core.Gps
{
    /// <summary>
    /// Where locations come from (low nibble of the location setting)
    /// </summary>
    public enum LocationMode : byte
    {
        GpsOnly = 0,
        GpsAndNetwork = 1
    }
}
