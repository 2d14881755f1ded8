using System;

namespace Zaltelio.Core.Bluetooth
{
    public class BluetoothPort : IDisposable
    {
        public enum BluetoothDeviceType
        {
            GpsReceiver = 1,
            Meter = 2,
            Printer = 3,
            BtPia = 4,
            CardReader = 5
        }
        public BluetoothPort(BluetoothPortType aPortType)
        {
            iPortType = aPortType;
        }
        public BluetoothPortType PortType
        {
            get { return iPortType; }
        }
        public virtual bool Open()
        {
            return false;
        }
        public virtual bool Read(byte[] aBuffer, out int aBytesRead)
        {
            aBytesRead = 0;
            return false;
        }
        public virtual bool Write(byte[] aBuffer, out int aBytesWritten)
        {
            aBytesWritten = 0;
            return false;
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool aDisposing)
        {
        }

        #region Private items
        private BluetoothPortType iPortType;
        #endregion
    }
}
