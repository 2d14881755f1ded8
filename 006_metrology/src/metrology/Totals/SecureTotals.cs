/*
 * Holds running totals of distance, hirings, extras and fares, all added to with unchecked-style
 * increments and cleared by Reset. ToBytes and the byte-array constructor share one fixed layout
 * of five 64-bit values, so the two must change together. Only totals built from bytes are marked
 * Secure. Totals copied from another ITotals, or built empty, stay not secure.
 */
using System;
using System.IO;

namespace Zaltelio.Metrology.Totals
{
    /// <summary>
    /// Distance/money totals kept by the Totaliser. Secure when read from the signed totals file.
    /// </summary>
    internal class SecureTotals : ITotals
    {
        #region Construction
        public SecureTotals()
        {
        }

        /// <summary>
        /// Deserialize totals written by ToBytes (from the signed file).
        /// </summary>
        public SecureTotals(byte[] aData)
        {
            // A 40-byte array is expected: five 8-byte values in this order. A shorter one makes
            // BinaryReader throw EndOfStreamException.
            using (BinaryReader reader = new BinaryReader(new MemoryStream(aData)))
            {
                iNotHiredDistance = reader.ReadUInt64();
                iHiredDistance = reader.ReadUInt64();
                // The hiring count is stored as 64 bits but kept as 32. Only the low 32 bits
                // survive the cast.
                iNumberOfHirings = (UInt32)reader.ReadUInt64();
                iExtras = reader.ReadUInt64();
                iFares = reader.ReadUInt64();
            }
            // This is the only place that sets iSecure.
            iSecure = true;
        }

        /// <summary>
        /// Restore totals from the client's copy (not secure).
        /// </summary>
        public SecureTotals(ITotals aTotals)
        {
            // iSecure is left false, so totals restored this way report Secure as false even if
            // the source was secure.
            iNotHiredDistance = aTotals.NotHiredDistance;
            iHiredDistance = aTotals.HiredDistance;
            iNumberOfHirings = aTotals.NumberOfHirings;
            iExtras = aTotals.Extras;
            iFares = aTotals.Fares;
        }
        #endregion
        #region API
        public byte[] ToBytes()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(iNotHiredDistance);
                    writer.Write(iHiredDistance);
                    // Widened to 64 bits to match the layout the byte-array constructor reads.
                    writer.Write((UInt64)iNumberOfHirings);
                    writer.Write(iExtras);
                    writer.Write(iFares);
                }
                // ToArray still works on a closed MemoryStream, so the array is taken after the
                // writer's using has flushed and closed it.
                return stream.ToArray();
            }
        }

        public void AddHiring()
        {
            iNumberOfHirings++;
        }

        public void AddFare(UInt64 aFare)
        {
            iFares += aFare;
        }

        public void AddExtras(UInt64 aExtras)
        {
            iExtras += aExtras;
        }

        public void AddHiredDistance(UInt64 aDistance)
        {
            iHiredDistance += aDistance;
        }

        public void AddNotHiredDistance(UInt64 aDistance)
        {
            iNotHiredDistance += aDistance;
        }

        /// <summary>
        /// Clears every total but leaves Secure as it was.
        /// </summary>
        public void Reset()
        {
            iNotHiredDistance = 0;
            iHiredDistance = 0;
            iNumberOfHirings = 0;
            iExtras = 0;
            iFares = 0;
        }
        #endregion
        #region Member access
        public UInt64 NotHiredDistance { get { return iNotHiredDistance; } }
        public UInt64 HiredDistance { get { return iHiredDistance; } }
        public UInt32 NumberOfHirings { get { return iNumberOfHirings; } }
        public UInt64 Extras { get { return iExtras; } }
        public UInt64 Fares { get { return iFares; } }
        public Boolean Secure { get { return iSecure; } }
        #endregion
        #region Members
        private UInt64 iNotHiredDistance;
        private UInt64 iHiredDistance;
        private UInt32 iNumberOfHirings;
        private UInt64 iExtras;
        private UInt64 iFares;
        private bool iSecure;
        #endregion
    }
}
