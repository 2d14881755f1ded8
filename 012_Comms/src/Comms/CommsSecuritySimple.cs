/*
 * Rolling XOR byte coder: each byte is XORed with a code byte, which then advances from the
 * encoded byte. Encode and Decode stay in step only when both sides call Reset and handle the same
 * bytes in order.
 */
using System;
using Zaltelio.Parameters;

namespace Comms
{
    internal class CommsSecuritySimple : CommsSecurity
    {
        private Byte iCodeByte;

        public override void Reset()
        {
            iCodeByte = InitialCodeByte();
        }

        public override Byte Encode(Byte aData)
        {
            Byte data = (Byte) (aData ^ iCodeByte);
            iCodeByte = NextCodeByte(data);
            return data;
        }

        public override Byte Decode(Byte aData)
        {
            Byte data = (Byte) (aData ^ iCodeByte);
            // Advances from the incoming encoded byte, which matches Encode advancing from its own
            // output.
            iCodeByte = NextCodeByte(aData);
            return data;
        }

        private Byte InitialCodeByte()
        {
            UInt16 systemId = Configuration.Current.Identity.SystemId;
            return NextCodeByte((byte) (systemId + (systemId >> 8)));
        }

        private Byte NextCodeByte(Byte aCodeByte)
        {
            return (byte) ((aCodeByte*37) + 53);
        }
    }
}
