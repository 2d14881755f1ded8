/*
 * Signature for handlers given a new baud rate as an int.
 */
namespace Zaltelio.Core.Gps
{
    public delegate void OnBaudRateChangedDelegate(int aBaudRate);
}
