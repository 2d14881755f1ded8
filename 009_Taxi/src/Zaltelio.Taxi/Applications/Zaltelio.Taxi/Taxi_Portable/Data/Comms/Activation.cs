/*
 * Tracks a device activation handshake as a state machine guarded by one lock. BuildRequestMessage
 * produces the request bytes. OnAck moves Pending to AwaitingResponse and stamps the time, and
 * HandleResponse sets the state from the response code. ResponseTimedOut drops back to Pending
 * when no response arrives within five seconds.
 */
using System;
using System.Linq;
using System.IO;
using Zaltelio.Versioning;
using Zaltelio.Devices;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Comms
{
    class Activation
    {
        const byte KFlagCloudApp = 0x01;
        const byte KFlagVersionIncluded = 0x02;
        const int KAwaitResponseTime = 5000;

        private object iLock = new object();

        private ActivationState iState;                 // Protected by iLock
        private int iAckTime;                           // Protected by iLock

        public ActivationState State
        {
            get 
            {
                ActivationState state;
                lock(iLock)
                {
                    state = iState;
                }
                return state;
            }
        }

        /// <summary>
        /// Reading this has a side effect: after more than 5000 ms in AwaitingResponse it resets
        /// the state to Pending and returns true once. With the ack at tick 10000, a read at 15001
        /// returns true, while a read at 15000 returns false.
        /// </summary>
        public bool ResponseTimedOut
        {
            get 
            {
                lock (iLock)
                {
                    if (ActivationState.AwaitingResponse == iState
                        && Environment.TickCount - iAckTime > KAwaitResponseTime)
                    {       
                        iState = ActivationState.Pending;
                        return true;
                    }
                }
                return false;
            }
        }

        public Activation()
        {
            iState = ActivationState.Pending;
        }

        /// <summary>
        /// Writes the device's unique id, then a flags byte that always has the version bit set and
        /// has the cloud bit set when an activation code is used, then the version number.
        /// </summary>
        public static byte[] BuildRequestMessage()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(ms))
                {
                    byte flags = KFlagVersionIncluded;
                    if (DeviceSecurity.Current.UsingActivationCode)
                    {
                        flags |= KFlagCloudApp;
                    }
                    writer.Write(Device.Current.GetSecurityUniqueId());
                    writer.Write(flags);
                    writer.Write(VersionUtility.GetVersionInt());
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Codes not listed, 0x02 included, map to Unavailable, and any code overrides the current
        /// state.
        /// </summary>
        public void HandleResponse(byte aResponse)
        {
            lock (iLock)
            {
                switch (aResponse)
                {
                    case 0x00:
                        iState = ActivationState.Authorised;
                        break;
                    case 0x01:
                        iState = ActivationState.NotAuthorised;
                        break;
                    case 0x03:
                        iState = ActivationState.WrongCustomer;
                        break;
                    case 0x04:
                        iState = ActivationState.Pending;
                        break;
                    default:
                        iState = ActivationState.Unavailable;
                        break;
                }
            }
        }

        /// <summary>
        /// Acks arriving in any other state are ignored, so a late ack does not restart the
        /// response timeout.
        /// </summary>
        public void OnAck()
        {
            lock (iLock)
            {
                if (ActivationState.Pending == iState)
                {
                    iState = ActivationState.AwaitingResponse;
                    iAckTime = Environment.TickCount;
                }
            }
        }
    }
}
