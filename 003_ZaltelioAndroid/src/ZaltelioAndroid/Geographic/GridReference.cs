/*
 * A map grid position in whole metres. The reader constructor and Write both handle it as two
 * 32-bit ints, X and then Y, and must keep that order.
 */
using Zaltelio.Core.IO;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// A position on a map grid: eastings (X) and northings (Y) in metres.
    /// </summary>
    public struct GridReference
    {
        /// <summary>
        /// Both coordinates 0, the same as new GridReference().
        /// </summary>
        public static readonly GridReference ZeroZero = new GridReference();

        public int X;
        public int Y;

        public GridReference(int aX, int aY)
        {
            X = aX;
            Y = aY;
        }

        public GridReference(ExtendedBinaryReader aReader)
        {
            X = aReader.ReadInt32();
            Y = aReader.ReadInt32();
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            aWriter.Write(X);
            aWriter.Write(Y);
        }

        public override string ToString()
        {
            // No space after the comma; for example X 530000 and Y 180000 give "530000,180000".
            return string.Format("{0},{1}", X, Y);
        }
    }
}
