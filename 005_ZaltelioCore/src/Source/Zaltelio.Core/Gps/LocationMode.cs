namespace Zaltelio.Core.Gps
{
	/// <summary>
	/// Where the device takes its location from (from the parameters or the system settings).
	/// </summary>
	public enum LocationMode : byte
	{
		GpsOnly = 0,
		AlternateProviders = 1
	}
}
