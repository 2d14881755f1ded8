/*
 * Pass-through CommsSecurity: Encode and Decode return each byte unchanged, and Reset has no state
 * to clear.
 */
namespace Comms
{
    class CommsSecurityNone : CommsSecurity
    {
        public override void Reset()
        {
        }

        public override byte Encode(byte aData)
        {
            return aData;
        }

        public override byte Decode(byte aData)
        {
            return aData;
        }
    }
}
