namespace Zaltelio.Core.Protocol
{
    /// <summary>
    /// ASCII control characters of the serial protocols.
    /// </summary>
    public static class Ascii
    {
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
    }
}
