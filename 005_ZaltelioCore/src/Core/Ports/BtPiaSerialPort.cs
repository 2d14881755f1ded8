/*
 * Serial port backed by a BtPiaController channel, picked by the index parsed from the port name.
 * Open detaches any earlier channel and attaches a new one. Read and Write forward to the attached
 * state and return -1 when none is attached.
 */
using Zaltelio.Core.Bluetooth.Pia;

namespace Zaltelio.Core.Ports
{
  class BtPiaSerialPort : MySerialPort
  {
    public BtPiaSerialPort(string aPortName, int aIndex)
      : base(aPortName)
    {
      iIndex = aIndex;
    }

    public override bool Open(int aBaudRate, int aReadTimeout, int aReadNextByteTimeout, int aWriteTimeout, uint aFlags)
    {
      Close();

      lock (iLock)
      {
        iState = BtPiaController.Instance.SerialAttach(iIndex, aBaudRate, aReadTimeout, aWriteTimeout);

        // A null state from SerialAttach means the attach failed and the port stays closed.
        return iState != null;
      }
    }

    public override void Close()
    {
      lock (iLock)
      {
        if (iState != null)
        {
          iState.Detach();
          iState = null;
        }
      }
    }

    public override int Read(byte[] aBuffer)
    {
      BtPiaSerialState state = GetState();

      if (state != null)
      {
        return state.GetRxData(aBuffer);
      }

      return -1;
    }

    public override int Write(byte[] aData, int aOffset, int aCount)
    {
      BtPiaSerialState state = GetState();

      if (state != null)
      {
        return state.OnTxData(aData, aOffset, aCount);
      }

      return -1;
    }

    /// <summary>
    /// RTS and DTR have no effect on this port type.
    /// </summary>
    public override void SetRts(int aValue)
    {
    }

    public override void SetDtr(int aValue)
    {
    }

    /// <summary>
    /// Returns iState under the lock; callers then use their copy, so a concurrent Close cannot
    /// null it mid-call.
    /// </summary>
    private BtPiaSerialState GetState()
    {
      lock (iLock)
      {
        return iState;
      }
    }

    private int iIndex;
    private BtPiaSerialState iState;
    private object iLock = new object();
  }
}
