/*
 * Port for names without the BT-PIA prefix that never opens: Open returns false, line controls do
 * nothing, and Read and Write return -1, the error value.
 */
namespace Zaltelio.Core.Ports
{
  class DefaultSerialPort : MySerialPort
  {
    public DefaultSerialPort(string aPortName)
      : base(aPortName)
    {
    }

    public override bool Open(int aBaudRate, int aReadTimeout, int aReadNextByteTimeout, int aWriteTimeout, uint aFlags)
    {
      return false;
    }

    public override void Close()
    {
    }

    public override void SetRts(int aValue)
    {
    }

    public override void SetDtr(int aValue)
    {
    }

    public override int Read(byte[] aBuffer)
    {
      return -1;
    }

    public override int Write(byte[] aData, int aOffset, int aCount)
    {
      return -1;
    }
  }
}
