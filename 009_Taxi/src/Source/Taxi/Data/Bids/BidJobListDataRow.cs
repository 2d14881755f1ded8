/*
 * Holds one choice in a bid job list: the text shown as its single column and the 16-bit reference
 * that identifies the choice in the reply.
 */
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Bids
{
    public class BidJobListDataRow : TableDataRow
    {
        private string iJob;
        private short iReference;

        public string Job
        {
            get { return iJob; }
        }

        public short Reference
        {
            get { return iReference; }
        }

        public BidJobListDataRow(string job, short reference)
        {
            iJob = job;
            iReference = reference;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();

            data.Add(new TableDataRowColumn(
                iJob,
                TableDataRowColumn.TableDataType.Text));

            return data;
        }
    }
}
