/*
 * Chooses the modem connection class from the device's GPRS creation type: the Android type gets
 * AndroidModemConnection, and any other type gets DummyModemConnection. Both receive the same
 * observer.
 */
using Zaltelio.Core.Threading;
using Zaltelio.Debug;
using Zaltelio.Devices;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;

namespace Comms
{
    #region ModemConnectionFactory

    internal static class ModemConnectionFactory
    {
        public static ModemConnection Create(IModemConnectionObserver aObserver)
        {
            var gprsType = Zaltelio.Devices.Device.Current.GprsCreationType;
            
            switch (gprsType)
            {
                case Zaltelio.Devices.Device.GprsType.Android:
                    return new AndroidModemConnection(aObserver);
                
                default:
                    return new DummyModemConnection(aObserver);
            }
        }
    }

    #endregion
}
