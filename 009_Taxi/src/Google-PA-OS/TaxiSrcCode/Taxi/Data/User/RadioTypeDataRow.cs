/*
 * A table row for one radio preset. At construction it reads the preset's type name and Dcp
 * transmit and receive levels from the current radio configuration.
 */
using System;
using Zaltelio.Parameters;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.User {
    public class RadioTypeDataRow : TableDataRow {
        private string iType;
        private byte iTxLevel;
        private byte iRxLevel;

        public RadioTypeDataRow(int aIndex) {
            // Values are read once here, so later configuration changes appear only when the row
            // is rebuilt.
            RadioParameters radio = Configuration.Current.Radio;
            iType = radio.GetRadioType(aIndex);
            iTxLevel = radio.GetDcpTxLevel(aIndex);
            iRxLevel = radio.GetDcpRxLevel(aIndex);
        }

        public override TableDataRowColumnCollection GetTableData() {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            data.Add(new TableDataRowColumn(iType, TableDataRowColumn.TableDataType.String));
            // Levels are shown as decimal text; for example, a level of 12 shows as "12".
            data.Add(new TableDataRowColumn(iTxLevel.ToString(), TableDataRowColumn.TableDataType.String));
            data.Add(new TableDataRowColumn(iRxLevel.ToString(), TableDataRowColumn.TableDataType.String));

            return data;
        }
    }
}
