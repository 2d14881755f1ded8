/*
 * Byte-sized internal mode with three values: Off 0, Optional 1, Mandatory 2.
 */
namespace Zaltelio.Taxi.Data
{
	internal enum SelectDestinationMode : byte
	{
		Off = 0,
		Optional,
		Mandatory,
	}
}
