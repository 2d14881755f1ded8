/*
 * Builds and checks the block that ties a configuration to this device. Both methods fetch the
 * device's unique id and pass it, with the configuration CRC, to the operating-system layer, which
 * fills or validates the fixed-size buffer.
 */
using Zaltelio.OperatingSystems;
using Zaltelio.Devices;
using Zaltelio.Storage;

namespace Zaltelio.Taxi.Data.Parameters
{
    class Security
    {
        #region Data Members

        public const int KConfigSecurityDataSize = 33; //4 bytes crc + 16 bytes device ID + 8 bytes nonce + 4 bytes reserved + 1 byte source

        #endregion

        #region Code

        public static byte[] CreateConfigSecurityData(ushort aCrc)
        {
            byte[] deviceId = Device.Current.GetDeviceUniqueId();
            byte[] secData = new byte[KConfigSecurityDataSize];
            OpSystem.Current.CreateConfigSecurityData(deviceId, aCrc, secData);
            return secData;
        }

        /// <summary>
        /// A null buffer is reported as InvalidData without querying the device or the
        /// operating-system layer.
        /// </summary>
        public static ConfigSecurityError ValidateConfigSecurityData(byte[] aSecurityData, ushort aCrc)
        {
            if (aSecurityData != null)
            {
                byte[] deviceId = Device.Current.GetDeviceUniqueId();
                return OpSystem.Current.ValidateConfigSecurityData(aSecurityData, deviceId, aCrc);
            }
            return ConfigSecurityError.InvalidData;
        }

        #endregion
    }
}
