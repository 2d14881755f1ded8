/*
 * A table row for one GPRS network entry. It shows country and network as two text columns and
 * keeps the APN, username and password for matching and retrieval.
 */
using System;
using Zaltelio.Data;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.User {
    public class GsmNetworkDataRow : TableDataRow {
        private string iCountry;
        private string iNetwork;
        private string iApn;
        private string iUsername;
        private string iPassword;

        public string Apn {
            get { return iApn; }
        }
        public string Username {
            get { return iUsername; }
        }
        public string Password {
            get { return iPassword; }
        }

        /// <summary>
        /// Values are stored exactly as given, with no trimming or checking.
        /// GsmNetworkDataSource.SelectNetwork compares them as exact, case-sensitive strings with
        /// ==.
        /// </summary>
        public GsmNetworkDataRow(string aCountry, string aNetwork, string aApn, string aUsername, string aPassword) {
            iCountry = aCountry;
            iNetwork = aNetwork;
            iApn = aApn;
            iUsername = aUsername;
            iPassword = aPassword;
        }

        public override TableDataRowColumnCollection GetTableData() {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            data.Add(new TableDataRowColumn(iCountry, TableDataRowColumn.TableDataType.String));
            data.Add(new TableDataRowColumn(iNetwork, TableDataRowColumn.TableDataType.String));
            return data;
        }
    }
}
