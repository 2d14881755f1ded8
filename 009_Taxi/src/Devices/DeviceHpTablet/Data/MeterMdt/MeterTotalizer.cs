/*
 * Holds shift and all-time meter totals and converts them to and from bytes. The layout is the
 * shift totals' five 64-bit values, then the all-time five, then the shift surge and the all-time
 * surge as Int64. Five values times 8 bytes, twice, makes 80 bytes, so FromBytes reads the surges
 * only when the data is longer than 80; exactly 80 bytes leaves both surges at 0. The Secure flag
 * is not stored. GetTotals picks the shift set or the all-time set.
 */
using System.IO;
using Zaltelio.Metrology;

namespace Zaltelio.Taxi.Data.Meter
{
    class MeterTotalizer : ITotalizer
    {
        private MeterTotals iShiftTotals;
        private MeterTotals iTotals;

        public MeterTotals ShiftTotals
        {
            get { return iShiftTotals; }
        }

        public MeterTotals Totals
        {
            get { return iTotals; }
        }

        public MeterTotalizer()
        {
            iShiftTotals = new MeterTotals();
            iTotals = new MeterTotals();
        }

        public static MeterTotalizer FromBytes(byte[] aData)
        {
            MeterTotalizer lResult = new MeterTotalizer();

            using (MemoryStream lMem = new MemoryStream(aData))
            using (BinaryReader lReader = new BinaryReader(lMem))
            {
                lResult.iShiftTotals.Read(lReader);
                lResult.iTotals.Read(lReader);
                if (aData.Length > 80)
                {
                    // The shift surge is read before the all-time surge, matching the order
                    // ToBytes writes them.
                    lResult.iShiftTotals.Surge = lReader.ReadInt64();
                    lResult.iTotals.Surge = lReader.ReadInt64();
                }
            }

            return lResult;
        }

        public byte[] ToBytes()
        {
            using (MemoryStream lMem = new MemoryStream())
            using (BinaryWriter lWriter = new BinaryWriter(lMem))
            {
                iShiftTotals.Write(lWriter);
                iTotals.Write(lWriter);
                lWriter.Write(iShiftTotals.Surge);
                lWriter.Write(iTotals.Surge);
                // ToArray is taken inside the using blocks, before the writer and stream are
                // disposed.
                return lMem.ToArray();
            }
        }

        ITotals ITotalizer.GetTotals(bool aShift)
        {
            return aShift ? iShiftTotals : iTotals;
        }
    }
}
