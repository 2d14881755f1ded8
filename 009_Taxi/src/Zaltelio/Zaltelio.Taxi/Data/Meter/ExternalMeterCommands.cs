/*
 * Byte-sized meter command codes, numbered explicitly from None 0 to FareReceived 5.
 */
namespace Zaltelio.Taxi.Data.Meter
{
	public enum ExternalMeterCommands : byte
	{
		None = 0,
		Hired = 1,
		EndTrip = 2,
		Success = 3,
		Failed = 4,
		FareReceived = 5
	}
}
