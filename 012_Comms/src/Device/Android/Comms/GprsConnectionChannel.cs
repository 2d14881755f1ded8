using Zaltelio.Parameters;

namespace Comms
{
    /// <summary>
    /// The channels a GPRS connection runs on.
    /// </summary>
    public static class GprsConnectionChannel
    {
        public const byte AllModems = Globals.GprsChannel;
        public const byte Internal = Globals.GprsChannelInternal;
        public const byte External = Globals.GprsChannelExternal;
    }
}
