/*
 * Table row for a card number: it shows the row's name and a privacy-masked form of the formatted
 * card number.
 */
using Zaltelio.Core.Text;
using Zaltelio.Data;
using Zaltelio.Taxi.Data.GenericList;

namespace Zaltelio.Taxi.Data.CreditCard
{
    public class CardNumberDataRow : GenericDataRow
    {
        public CardNumberDataRow(string aTitle, string aName, string aValue, NumericFormatting aFormat)
            : base(aTitle, aName, aValue, aFormat)
        {
        }

        /// <summary>
        /// Same two columns as the base row, but the value column goes through
        /// MakeCardNumberPrivate.
        /// </summary>
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection collection = new TableDataRowColumnCollection();
            // Masking works on the formatted value, not the raw value.
            string aNumber = CreditCardDataSource.MakeCardNumberPrivate(this.FormattedValue);
            collection.Add(new TableDataRowColumn(Name, TableDataRowColumn.TableDataType.CommonString));
            collection.Add(new TableDataRowColumn(aNumber, TableDataRowColumn.TableDataType.CommonString));
            return collection;
        }
    }
}
