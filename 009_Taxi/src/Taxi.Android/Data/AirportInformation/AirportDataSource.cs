/*
 * Keeps a master list of every airport name ever seen, shows a filtered view of it in the table,
 * and fetches the airport list from a web service. Each airport carries Available, from the
 * settings file or the latest response, and Wanted, which Read and Write persist as a list of
 * names and which Save and Restore move to and from the table's check marks. RequestAirportInfo
 * queues an asynchronous request whose response CreateData parses before AirportsUpdated is
 * raised.
 */
using System.Collections.Generic;
using System.IO;
using Zaltelio.Core.Storage;
using Zaltelio.Data;
using Zaltelio.Data.Web;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.AirportInformation
{
    public class AirportDataSource : TableDataSource
    {
        #region Events and Delegates

        public delegate void AirportsUpdatedDelegate();
        public event AirportsUpdatedDelegate AirportsUpdated;

        #endregion

        #region Constructors
        public AirportDataSource()
        {
            Reset();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Replaces the wanted set with the names in the stream, read to its end; names not yet
        /// known are added, and every name read becomes available as well. Position and Length need
        /// a seekable stream.
        /// </summary>
        public void Read(BinaryReader aReader)
        {
            foreach (AirportDataRow lAirport in iAirports)
            {
                lAirport.Wanted = false;
            }

            while (aReader.BaseStream.Position < aReader.BaseStream.Length)
            {
                string lName = aReader.ReadString();
                AirportDataRow lAirport = GetByName(lName);
                lAirport.Available = true;
                lAirport.Wanted = true;
            }
            iAirports.Sort();
        }
        /// <summary>
        /// Writes each wanted name as a length-prefixed string, the form Read takes back with
        /// ReadString; airports that are only available are not saved.
        /// </summary>
        public void Write(BinaryWriter aWriter)
        {
            foreach (AirportDataRow lAirport in iAirports)
            {
                if (lAirport.Wanted)
                {
                    aWriter.Write(lAirport.Name);
                }
            }
        }
        /// <summary>
        /// Reloads the defaults: clears every wanted flag, then marks each name in the settings
        /// file both available and wanted. If the file does not open, nothing becomes wanted and
        /// the earlier Available flags stay as they were.
        /// </summary>
        public void Reset()
        {
            foreach (AirportDataRow lAirport in iAirports)
            {
                lAirport.Wanted = false;
            }

            SettingsFile lFile = new SettingsFile();
            using (lFile)
            {
                if (lFile.Open("Airports.txt", null))
                {
                    string lName;
                    // Reading stops at the first line that comes back empty.
                    while ((lName = lFile.ReadLine()) != string.Empty)
                    {
                        AirportDataRow lAirport = GetByName(lName);
                        lAirport.Available = true;
                        lAirport.Wanted = true;
                    }
                    iAirports.Sort();
                }
            }
            Update();
        }
        /// <summary>
        /// Copies each shown row's check mark into Wanted; airports not in the table at the moment,
        /// such as those hidden by HideUnwanted, keep their previous Wanted value.
        /// </summary>
        public void Save()
        {
            for (int lAirportIndex = 0; lAirportIndex < Count; lAirportIndex++)
            {
                AirportDataRow lAirport = this[lAirportIndex];
                lAirport.Wanted = lAirport.Checked;
            }
        }
        /// <summary>
        /// Reverse of Save: resets the shown check marks to the stored Wanted flags and discards
        /// unsaved changes.
        /// </summary>
        public void Restore()
        {
            for (int lAirportIndex = 0; lAirportIndex < Count; lAirportIndex++)
            {
                AirportDataRow lAirport = this[lAirportIndex];
                lAirport.Checked = lAirport.Wanted;
            }
        }
        /// <summary>
        /// Rebuilds the table from the master list: unavailable airports are never shown, and with
        /// aHide only wanted ones are. The master list is kept sorted, so the table comes out in
        /// name order.
        /// </summary>
        public void HideUnwanted(bool aHide)
        {
            Clear();
            foreach (AirportDataRow lAirport in iAirports)
            {
                if (lAirport.Available)
                {
                    if (lAirport.Wanted || !aHide)
                    {
                        Add(lAirport);
                    }
                }
            }
            CheckScrollOffsets();
        }
        /// <summary>
        /// Empties the table and queues the request; the result arrives later through
        /// AirportBrowserHttpResponseDelegate, and the table stays empty until it is rebuilt with
        /// HideUnwanted.
        /// </summary>
        public void RequestAirportInfo()
        {
            Clear();
            // Only request records for the local port
            string lRequestPage = iWebRequestPage;
            if (Configuration.Current.Misc.AirportFilter.Length > 0)
            {
                lRequestPage = iWebRequestPage + "?filter=" + Configuration.Current.Misc.AirportFilter;
            }
            ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new AirportRequest(lRequestPage, new ZaltelioWebRequest.ResponseDelegate(AirportBrowserHttpResponseDelegate)));
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Marks every known airport unavailable, then marks available each name in the response,
        /// which is an Int32 count followed by that many length-prefixed strings. Wanted flags are
        /// left alone, so a wanted airport missing from the response stays wanted but is no longer
        /// shown.
        /// </summary>
        private void CreateData(BinaryReader aReader)
        {
            foreach (AirportDataRow lAirport in iAirports)
            {
                lAirport.Available = false;
            }

            // A short response throws partway through; the exception is swallowed, so names read
            // before it stay available and the rest stay unavailable.
            try
            {
                int lCount = aReader.ReadInt32();

                for (int lIndex = 0; lIndex < lCount; lIndex++)
                {
                    string lName = aReader.ReadString();
                    AirportDataRow lAirport = GetByName(lName);
                    lAirport.Available = true;
                }
            }
            catch
            {
            }
            // GetByName appends new airports at the end, so the list is sorted again after every
            // load.
            iAirports.Sort();
        }
        /// <summary>
        /// Finds an airport by exact, case-sensitive name with a linear search, or creates and
        /// appends it; the master list therefore never holds two rows with the same name and never
        /// shrinks.
        /// </summary>
        private AirportDataRow GetByName(string aName)
        {
            foreach (AirportDataRow lAirport in iAirports)
            {
                if (lAirport.Name == aName)
                {
                    return lAirport;
                }
            }
            AirportDataRow lNewAirport = new AirportDataRow(aName);
            iAirports.Add(lNewAirport);
            return lNewAirport;
        }
        #endregion

        #region Overrides to reduce type casting
        /// <summary>
        /// These typed wrappers assume every table row is an AirportDataRow, which holds here
        /// because within this class only HideUnwanted adds rows.
        /// </summary>
        new public AirportDataRow this[int pos]
        {
            get { return (AirportDataRow)base[pos]; }
        }
        new public AirportDataRow SelectedItem
        {
            get { return (AirportDataRow)base.SelectedItem; }
        }
        new public AirportDataRow MoveSelectedTop()
        {
            return (AirportDataRow)base.MoveSelectedTop();
        }
        new public AirportDataRow MoveSelectedUp()
        {
            return (AirportDataRow)base.MoveSelectedUp();
        }
        new public AirportDataRow MoveSelectedDown()
        {
            return (AirportDataRow)base.MoveSelectedDown();
        }
        new public AirportDataRow MoveSelectedBottom()
        {
            return (AirportDataRow)base.MoveSelectedBottom();
        }
        #endregion

        #region Private members
        private const string iWebRequestPage = @"Default.aspx";
        private List<AirportDataRow> iAirports = new List<AirportDataRow>();

        private void AirportBrowserHttpResponseDelegate(ZaltelioWebResponse aResponse)
        {
            // A null stream skips parsing, but the event is still raised, so listeners are told
            // about failed requests too; disposing the reader also closes the response stream.
            if (aResponse.Stream != null)
            {
                using (BinaryReader lReader = new BinaryReader(aResponse.Stream))
                {
                    CreateData(lReader);
                }
            }
            if (AirportsUpdated != null)
            {
                AirportsUpdated();
            }
        }
        #endregion
    }
    /// <summary>
    /// Web request for the airport list, built with the configured port and the page chosen by
    /// RequestAirportInfo.
    /// </summary>
    internal class AirportRequest : ZaltelioWebRequest
    {
        public AirportRequest(string aRequestPage, ResponseDelegate aResponseHandler) : base(aResponseHandler, true)
        {
            int lTcpPort = Configuration.Current.Comm.AirportServiceTcpPort;
            // A configured port of 0 means the default HTTP port 80.
            if (lTcpPort == 0)
            {
                lTcpPort = 80;
            }

            iUrl = BuildUrl(false, "flightinfo.example", lTcpPort, aRequestPage);
        }
        /// <summary>
        /// Builds a GET that carries the terminal and system identity from the configuration and
        /// asks for the binary format that CreateData parses.
        /// </summary>
        protected override void CreateHttpRequest()
        {
            System.Net.HttpWebRequest lHttpWebRequest = CreateGetRequest(iUrl);
            lHttpWebRequest.Headers["TerminalId"] = Configuration.Current.Identity.MdtId.ToString();
            lHttpWebRequest.Headers["SystemId"] = Configuration.Current.Identity.SystemId.ToString();
            lHttpWebRequest.Headers["TerminalType"] = "omega";
            lHttpWebRequest.Headers["CVS_Version"] = Version;
            lHttpWebRequest.Headers["UseBinaryFormat"] = "1";
        }

        private const string Version = "$Name: 1.6 $";
        readonly private string iUrl;
    }

    /// <summary>
    /// One flight entry of five text fields, shown as three columns: scheduled time, flight number
    /// and origin.
    /// </summary>
    public class FlightDataRow : TableDataRow
    {
        #region Constructors
        public FlightDataRow()
        {
            iFlightNumber = string.Empty;
            iArrivingFrom = string.Empty;
            iScheduledTime = string.Empty;
            iEstimatedTime = string.Empty;
            iStatus = string.Empty;
        }
        /// <summary>
        /// Reads the five fields as length-prefixed strings in this fixed order, so the sender must
        /// write them in the same order.
        /// </summary>
        public FlightDataRow(BinaryReader aReader)
        {
            iFlightNumber = aReader.ReadString();
            iArrivingFrom = aReader.ReadString();
            iScheduledTime = aReader.ReadString();
            iEstimatedTime = aReader.ReadString();
            iStatus = aReader.ReadString();
        }
        #endregion

        #region Properties
        public string FlightNumber
        {
            get
            {
                return iFlightNumber;
            }
            set
            {
                iFlightNumber = value;
            }
        }
        public string ArrivingFrom
        {
            get
            {
                return iArrivingFrom;
            }
            set
            {
                iArrivingFrom = value;
            }
        }
        public string ScheduledTime
        {
            get
            {
                return iScheduledTime;
            }
            set
            {
                iScheduledTime = value;
            }
        }
        public string EstimatedTime
        {
            get
            {
                return iEstimatedTime;
            }
            set
            {
                iEstimatedTime = value;
            }
        }
        public string Status
        {
            get
            {
                return iStatus;
            }
            set
            {
                iStatus = value;
            }
        }
        #endregion

        #region Methods

        public string BuildFlightTitleText()
        {
            return string.Format("{0} {1}", Zaltelio.Locales.Locale.Current.Translations["FlightInfo.FlightNumber"], iFlightNumber.Trim());
        }
        /// <summary>
        /// Builds four lines, each a translated label, a space and the untrimmed value, ending in a
        /// newline; estimated time and status appear only here and not in the table columns.
        /// </summary>
        public string BuildFlightInfoText()
        {
            string lFlightInfo = string.Empty;
            lFlightInfo += string.Format("{0} {1}\n", Zaltelio.Locales.Locale.Current.Translations["FlightInfo.ArrivingFrom"], iArrivingFrom);
            lFlightInfo += string.Format("{0} {1}\n", Zaltelio.Locales.Locale.Current.Translations["FlightInfo.ScheduledTime"], iScheduledTime);
            lFlightInfo += string.Format("{0} {1}\n", Zaltelio.Locales.Locale.Current.Translations["FlightInfo.EstimatedTime"], iEstimatedTime);
            lFlightInfo += string.Format("{0} {1}\n", Zaltelio.Locales.Locale.Current.Translations["FlightInfo.Status"], iStatus);
            return lFlightInfo;
        }
        #endregion

        #region Overrides
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
            lColumns.Add(new TableDataRowColumn(iScheduledTime, TableDataRowColumn.TableDataType.AlphaNumeric));
            lColumns.Add(new TableDataRowColumn(iFlightNumber, TableDataRowColumn.TableDataType.AlphaNumeric));
            lColumns.Add(new TableDataRowColumn(iArrivingFrom, TableDataRowColumn.TableDataType.AlphaNumeric));
            return lColumns;
        }
        #endregion

        #region Private Fields
        private string iFlightNumber;
        private string iArrivingFrom;
        private string iScheduledTime;
        private string iEstimatedTime;
        private string iStatus;
        #endregion
    }
}
