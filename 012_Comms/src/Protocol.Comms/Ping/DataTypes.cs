using Zaltelio.Parameters;

namespace Zaltelio.Comms.Ping
{
    /// <summary>
    /// Sub-types of a ping with data.
    /// </summary>
    public enum DataTypes : byte
    {
        WapPingData = (byte)Globals.MobileToBaseMessage.TrackingPing,
        WapPing = (byte)Globals.MobileToBaseMessage.SubscriberIdentityPing
    }
}
