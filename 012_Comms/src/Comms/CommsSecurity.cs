/*
 * Scrambles packets byte by byte. Create picks an implementation by level, subclasses supply
 * single-byte Encode, Decode and Reset, and the array overloads apply these in order over a range.
 */
namespace Comms
{
    /// <summary>
    /// Byte scrambling of packets; Reset is called at the start of each packet.
    /// </summary>
    public abstract class CommsSecurity
    {
        public static CommsSecurity Create(byte aLevel)
        {
            // Level 0 gives CommsSecurityNone; every other level, 1 to 255, gives
            // CommsSecuritySimple.
            if (aLevel == 0)
            {
                return new CommsSecurityNone();
            }
            return new CommsSecuritySimple();
        }

        public abstract void Reset();
        public abstract byte Encode(byte aData);
        public abstract byte Decode(byte aData);

        public void Encode(byte[] aSource, int aSourceOffset, byte[] aDestination, int aDestinationOffset, int aCount)
        {
            // Bytes go strictly first to last, so any per-byte state a subclass keeps follows
            // packet order. Both ranges must lie inside their arrays, or the indexer throws.
            for (int i = 0; i < aCount; i++)
            {
                aDestination[aDestinationOffset + i] = Encode(aSource[aSourceOffset + i]);
            }
        }

        public void Decode(byte[] aSource, int aSourceOffset, byte[] aDestination, int aDestinationOffset, int aCount)
        {
            for (int i = 0; i < aCount; i++)
            {
                aDestination[aDestinationOffset + i] = Decode(aSource[aSourceOffset + i]);
            }
        }
    }
}
