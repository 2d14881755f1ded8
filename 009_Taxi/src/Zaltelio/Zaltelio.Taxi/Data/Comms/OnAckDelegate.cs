/*
 * Declares an internal callback that takes a transmitted message and a retry count.
 */
using Comms;

namespace Zaltelio.Taxi.Data.Comms
{
	internal delegate void OnAckDelegate(TransmitMessage aMessage, int aRetryCount);
}
