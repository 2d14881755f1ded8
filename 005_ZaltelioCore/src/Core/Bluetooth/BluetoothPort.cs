/*
 * Base class for a platform Bluetooth port, plus the device-type enum and the translation key for
 * each type. The default Open, Read and Write all report failure with zero bytes, so a usable port
 * must override them. Dispose follows the standard pattern, and subclasses release resources in
 * Dispose(bool).
 */
using System;

namespace Zaltelio.Core.Bluetooth
{
    public class BluetoothPort : IDisposable
    {
        /// <summary>
        /// Gps, PiaSystem and PaymentPad are aliases that share values with GpsReceiver, Pia and
        /// CardReader. Code that tests one name therefore also matches its alias.
        /// </summary>
        public enum BluetoothDeviceType
        {
            None = 0,
            GpsReceiver = 1,
            Gps = GpsReceiver,
            Meter = 2,
            Printer = 3,
            Pia = 4,
            PiaSystem = Pia,
            CardReader = 5,
            PaymentPad = CardReader,
            Headset = 6
        }
        /// <summary>
        /// Translation key of a device type's name
        /// </summary>
        public static string GetTypeName(BluetoothDeviceType aDeviceType)
        {
            // Aliases share their case: both Gps and GpsReceiver give "BluetoothType.Gps".
            // CardReader gives the PaymentPad key. None and any unlisted value fall to
            // "BluetoothType.None".
            switch (aDeviceType)
            {
                case BluetoothDeviceType.GpsReceiver: return "BluetoothType.Gps";
                case BluetoothDeviceType.Meter: return "BluetoothType.Meter";
                case BluetoothDeviceType.Printer: return "BluetoothType.Printer";
                case BluetoothDeviceType.Pia: return "BluetoothType.Pia";
                case BluetoothDeviceType.CardReader: return "BluetoothType.PaymentPad";
                case BluetoothDeviceType.Headset: return "BluetoothType.Headset";
                default: return "BluetoothType.None";
            }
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
        /// <summary>
        /// The base version reads nothing and returns false with aBytesRead = 0, so callers that
        /// only look at the count see an empty read.
        /// </summary>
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
        public virtual void Close()
        {
        }
        /// <summary>
        /// Runs the overridable cleanup and then skips finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The override point where subclasses close their connection. The base has nothing to
        /// release.
        /// </summary>
        protected virtual void Dispose(bool aDisposing)
        {
        }

        #region Private items
        private BluetoothPortType iPortType;
        #endregion
    }
}
