/*
 * Fetches the jobs offered to this vehicle from the web API and lists them as table rows.
 * RequestJobs empties the table and queues a GET for the vehicle's jobs. When the response
 * arrives, Parse reads a row count and then builds each JobPreviewDataRow from the same
 * BinaryReader in turn, after which the rows are sorted by pickup time and JobsUpdated is raised.
 * ReleaseJob queues another GET through the same request class, whose URL comes from the device's
 * HTTPS setting and the configured host and port.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Zaltelio.Data;
using Zaltelio.Data.Web;
using Zaltelio.Locales;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Jobs
{
    public class JobPreviewDataRow : TableDataRow
    {
        /// <summary>
        /// Pickup times arrive as 12 characters with no separators: four-digit year, month, day,
        /// hour in 24-hour form, and minutes.
        /// </summary>
        private const string KDateTimeFormatString = "yyyyMMddHHmm";

        private int iNumber;
        public int Number
        {
            get { return iNumber; }
        }

        private DateTime iPickupDateTime;
        public DateTime PickupDateTime
        {
            get { return iPickupDateTime; }
        }

        private string iText = "Unknown";
        public string Text
        {
            get { return iText; }
        }

        /// <summary>
        /// Reads an Int32 job number, then two length-prefixed strings: the pickup time and the
        /// text. A time that does not match KDateTimeFormatString makes ParseExact throw, and Parse
        /// catches that.
        /// </summary>
        public JobPreviewDataRow(BinaryReader aReader)
        {
            iNumber = aReader.ReadInt32();

            string yearMonthDayTime = aReader.ReadString();
            iPickupDateTime =
                DateTime.ParseExact(yearMonthDayTime, KDateTimeFormatString, System.Globalization.CultureInfo.InvariantCulture);

            iText = aReader.ReadString();
        }

        public string BuildJobInfoText()
        {
            string name = Locale.Current.ToDateTimeString(iPickupDateTime);
            string jobInfoText = name + "\n" + iText;
            return jobInfoText;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();
            // The date column uses the current culture's abbreviated month name; the next columns
            // are the 24-hour time and then the text.
            data.Add(new TableDataRowColumn(iPickupDateTime.ToString("dd MMM"), TableDataRowColumn.TableDataType.Text));
            data.Add(new TableDataRowColumn(iPickupDateTime.ToString("HH:mm"), TableDataRowColumn.TableDataType.Text));
            data.Add(new TableDataRowColumn(iText, TableDataRowColumn.TableDataType.Text));
            return data;
        }
    }

    public class JobPreviewDataSource 
        : TableDataSource
        , IComparer<TableDataRow>
    {
        // -- Events --
        public delegate void JobsUpdatedDelegate();
        public event JobsUpdatedDelegate JobsUpdated = null;

        // -- Methods --
        public void RequestJobs()
        {
            // Cleared at once so old jobs are not shown while the request is pending.
            Clear();

            string page = string.Format("JobsList?Vehicle={0}", Configuration.Current.Identity.MdtId);
            ZaltelioWebRequest request = new JobPreviewRequest(page, OnJobPreviewResponse);

            ZaltelioWebRequestProcessor.Instance.EnqueueRequest(request);
        }

        public void ReleaseJob(int aJobNumber)
        {
            string page = string.Format("ReleaseJob?JobNumber={0}", aJobNumber);
            ZaltelioWebRequest request = new JobPreviewRequest(page, OnReleaseJobResponse);

            ZaltelioWebRequestProcessor.Instance.EnqueueRequest(request);
        }

        private void Parse(BinaryReader aReader)
        {
            try
            {
                int nrItems = aReader.ReadInt32();
                Clear();

                for (int i = 0; i < nrItems; ++i)
                {
                    Add(new JobPreviewDataRow(aReader));
                }
            }
            catch
            {
                // Any failure, such as a stream that ends early, leaves the table empty rather
                // than partly filled.
                Clear();
            }
        }

        private void OnJobPreviewResponse(ZaltelioWebResponse aResponse)
        {
            // With no stream the table stays empty, as RequestJobs left it, but listeners are
            // still notified below.
            if (aResponse.Stream != null)
            {
                using (BinaryReader reader = new BinaryReader(aResponse.Stream))
                {
                    Parse(reader);
                }

                iData.Sort(this);
            }

            if (JobsUpdated != null)
            {
                JobsUpdated();
            }
        }

        private void OnReleaseJobResponse(ZaltelioWebResponse aResponse)
        {
        }
        // IComparer Implementation 
        int IComparer<TableDataRow>.Compare(TableDataRow aX, TableDataRow aY)
        {
            // Sorts the earliest pickup first; the casts require every row to be a
            // JobPreviewDataRow.
            return ((JobPreviewDataRow) aX).PickupDateTime.CompareTo(((JobPreviewDataRow) aY).PickupDateTime);
        }
    }

    class JobPreviewRequest : ZaltelioWebRequest
    {
        private string iUrl;
#pragma warning disable 414
        private const string CvsVersion = "$Name: 1.1 $";
#pragma warning restore 414

        public JobPreviewRequest(string aPage, ZaltelioWebRequest.ResponseDelegate aReponseHandler)
            : base(aReponseHandler, true)
        {
            iUrl = BuildUrl(DeviceSecurity.Current.WebApiHttps, Configuration.Current.Comm.WebApiHostAddress,
                Configuration.Current.Comm.WebApiTcpPort, aPage);
        }

        protected override void CreateHttpRequest()
        {
            System.Net.HttpWebRequest request = CreateGetRequest(iUrl);
            request.Headers["CVS_Version"] = CvsVersion;
        }
    }
}
