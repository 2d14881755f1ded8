/*
 * Meter message codes: None 0, then NotAvailable 1 up to CheckPrinter 6.
 */
namespace Zaltelio.Taxi.Data.Meter
{
	public enum MeterMessage
	{
		None = 0,
		NotAvailable = 1,  
		NotInitialised,  
		NotCalibrated,  
		Disabled,
		InvalidGps, 
		CheckPrinter

	}
}
