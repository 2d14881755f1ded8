/*
 * Defines five channel-change states with explicit values zero through four.
 */
namespace Comms
{
    internal enum ChannelChangeState
    {
        WaitForPttOff						= 0,
        DelayBeforeChannelSelect			= 1,
        DelayAfterChannelSelect				= 2,
        ChannelReady						= 3,
        DelayBeforeRxData					= 4
    };
}
