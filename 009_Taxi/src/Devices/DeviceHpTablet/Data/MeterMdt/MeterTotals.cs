/*
 * Presents six named meter totals as rows of a TableDataSource for display. Typed properties and
 * SetValue both find a row by a linear search on its TotalsItem. The surge is kept on the Fares
 * row and is added when that row shows money. Read and Write move five values and leave Secure
 * out. Update copies all six values from another ITotals, and UpdateSurge takes another table's
 * surge only when the fares match.
 */
using Zaltelio.Core;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Metrology;
using System.IO;

namespace Zaltelio.Taxi.Data.Meter
{
    public class MeterTotals : TableDataSource, ITotals
    {
        /// <summary>
        /// Refers to the same Fares row object added to the table, so Surge reads and writes that
        /// row.
        /// </summary>
        private MeterTotalValue iFareValue;

        public MeterTotalValue this[int pos]
        {
            // The cast holds because the constructor adds only MeterTotalValue rows.
            get { return (MeterTotalValue)base[pos]; }
        }

        public MeterTotalValue SelectedItem
        {
            get { return (MeterTotalValue)base.SelectedItem; }
        }

        public MeterTotalValue MoveSelectedTop()
        {
            return (MeterTotalValue)base.MoveSelectedTop();
        }

        public MeterTotalValue MoveSelectedUp()
        {
            return (MeterTotalValue)base.MoveSelectedUp();
        }

        public MeterTotalValue MoveSelectedDown()
        {
            return (MeterTotalValue)base.MoveSelectedDown();
        }

        public MeterTotalValue MoveSelectedBottom()
        {
            return (MeterTotalValue)base.MoveSelectedBottom();
        }

        public ulong NotHiredDistance
        {
            get { return GetValue(TotalsItem.NotHiredDistance); }
        }

        public ulong HiredDistance
        {
            get { return GetValue(TotalsItem.HiredDistance); }
        }

        public uint NumberOfHirings
        {
            // Stored as ulong and narrowed to uint here.
            get { return (uint)GetValue(TotalsItem.NumberOfHirings); }
        }

        public ulong Extras
        {
            get { return GetValue(TotalsItem.Extras); }
        }

        public ulong Fares
        {
            get { return GetValue(TotalsItem.Fares); }
        }

        public bool Secure
        {
            // Any nonzero stored value reads as true.
            get { return GetValue(TotalsItem.Secure) != 0; }
        }

        public long Surge
        {
            get { return iFareValue.Surge; }
            set { iFareValue.Surge = value; }
        }

        public MeterTotals()
        {
            // The order of adding sets the display order and the order of search.
            Add(new MeterTotalValue(TotalsItem.NotHiredDistance, "MeterTotals.NotHiredDistance", 0));
            Add(new MeterTotalValue(TotalsItem.HiredDistance, "MeterTotals.HiredDistance", 0));
            Add(new MeterTotalValue(TotalsItem.NumberOfHirings, "MeterTotals.NumberOfHirings", 0));
            Add(new MeterTotalValue(TotalsItem.Extras, "MeterTotals.Extras", 0));
            Add(iFareValue = new MeterTotalValue(TotalsItem.Fares, "MeterTotals.Fares", 0));
            Add(new MeterTotalValue(TotalsItem.Secure, "MeterTotals.Secure", 0));
        }

        /// <summary>
        /// Must match the order in Write. Secure is not read, so it keeps its current value.
        /// </summary>
        public void Read(BinaryReader aReader)
        {
            SetValue(TotalsItem.NotHiredDistance, aReader.ReadUInt64());
            SetValue(TotalsItem.HiredDistance, aReader.ReadUInt64());
            SetValue(TotalsItem.NumberOfHirings, aReader.ReadUInt64());
            SetValue(TotalsItem.Extras, aReader.ReadUInt64());
            SetValue(TotalsItem.Fares, aReader.ReadUInt64());
        }

        public void Write(BinaryWriter aWriter)
        {
            aWriter.Write(GetValue(TotalsItem.NotHiredDistance));
            aWriter.Write(GetValue(TotalsItem.HiredDistance));
            aWriter.Write(GetValue(TotalsItem.NumberOfHirings));
            aWriter.Write(GetValue(TotalsItem.Extras));
            aWriter.Write(GetValue(TotalsItem.Fares));
        }

        public void Update(ITotals aTotals)
        {
            SetValue(TotalsItem.NotHiredDistance, aTotals.NotHiredDistance);
            SetValue(TotalsItem.HiredDistance, aTotals.HiredDistance);
            SetValue(TotalsItem.NumberOfHirings, aTotals.NumberOfHirings);
            SetValue(TotalsItem.Extras, aTotals.Extras);
            SetValue(TotalsItem.Fares, aTotals.Fares);
            SetValue(TotalsItem.Secure, (uint)(aTotals.Secure ? 1 : 0));
        }

        public void UpdateSurge(MeterTotals aTotals)
        {
            // Takes the other surge only for the same fare value and a nonzero surge, and then
            // clears Secure. For example, fares of 1200 and 1200 with an incoming surge of 30 take
            // 30; fares of 1200 and 1250 change nothing.
            if (iFareValue.Value == aTotals.iFareValue.Value && aTotals.iFareValue.Surge != 0)
            {
                iFareValue.Surge = aTotals.iFareValue.Surge;
                SetValue(TotalsItem.Secure, 0);
            }
        }

        public void SetValue(TotalsItem aType, ulong aValue)
        {
            // Updates the first row of that type and calls Update(i, ...) so the table sees the
            // change; a type with no row is ignored.
            for (int i = 0; i < Count; ++i)
            {
                MeterTotalValue lValueItem = this[i];
                if (lValueItem.ValueType == aType)
                {
                    lValueItem.Value = aValue;
                    Update(i, lValueItem);
                    return;
                }
            }
        }

        private ulong GetValue(TotalsItem aType)
        {
            for (int i = 0; i < Count; ++i)
            {
                MeterTotalValue lValueItem = this[i];
                if (lValueItem.ValueType == aType)
                {
                    return lValueItem.Value;
                }
            }
            // A type with no row reads as 0.
            return 0;
        }
    }

    public class MeterTotalValue : TableDataRow
    {
        private TotalsItem iValueType;
        private string iValueName;
        private ulong iValue;
        private long iSurge = 0;

        public TotalsItem ValueType
        {
            get { return iValueType; }
        }

        public ulong Value
        {
            get { return iValue; }
            set { iValue = value; }
        }

        public string ValueString
        {
            get
            {
                // Distances and money are formatted through the locale and Secure as yes or no;
                // the hiring count falls to plain digits.
                switch (iValueType)
                {
                    case TotalsItem.NotHiredDistance:
                    case TotalsItem.HiredDistance:
                        return Locale.Current.ToDistanceString(iValue);

                    case TotalsItem.Extras:
                    case TotalsItem.Fares:
                        return Locale.Current.ToMoneyString(GetMoneyValue().ToString());

                    case TotalsItem.Secure:
                        return Locale.Current.ToYesNo(iValue != 0);

                    default:
                        return iValue.ToString();
                }
            }
        }

        public long Surge
        {
            get { return iSurge; }
            set { iSurge = value; }
        }

        public MeterTotalValue(TotalsItem aValueType, string aValueName, ulong aValue)
        {
            iValueType = aValueType;
            iValueName = aValueName;
            iValue = aValue;
            iSurge = 0;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection result = new TableDataRowColumnCollection();
            // The row name is a translation key, looked up each time the row is drawn.
            string lTranslated = Locale.Current.Translations[iValueName];
            result.Add(new TableDataRowColumn(lTranslated, TableDataRowColumn.TableDataType.String));
            result.Add(new TableDataRowColumn(ValueString, TableDataRowColumn.TableDataType.String));
            return result;
        }

        private long GetMoneyValue()
        {
            ulong lShifted = iValue;
            // Multiplies by 10 once per FareDecimalShift step, and a shift of zero or less leaves
            // the value unchanged. The surge is added after the shift, so it is in the shifted
            // units: 125 with a shift of 2 gives 12500, plus a surge of 30 gives 12530.
            for (int i = Zaltelio.Parameters.Configuration.Current.Meter.FareDecimalShift; i > 0; --i)
                lShifted *= 10;
            return (long)lShifted + iSurge;
        }
    }
}
