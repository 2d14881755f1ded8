namespace Comms
{
    /// <summary>
    /// Control bits of a base to mobile packet header that ask the mobile to act.
    /// </summary>
    public enum BaseToMobileControlFlags : byte
    {
        ExpectAutoAck = (byte)Packet.HeaderControlBits.AutoPlot,
        SendCommsOn = (byte)Packet.HeaderControlBits.ForceChCh
    }
}
