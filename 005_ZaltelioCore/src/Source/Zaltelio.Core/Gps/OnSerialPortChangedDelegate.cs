/*
 * Signature for handlers given a serial port name as a string.
 */
namespace Zaltelio.Core.Gps
{
    public delegate void OnSerialPortChangedDelegate(string aSerialPort);
}
