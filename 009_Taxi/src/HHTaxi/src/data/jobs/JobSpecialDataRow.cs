/*
 * Builds a job row for an urgent message from raw bytes. The byte after aOffset gives the urgent
 * type, and everything from aOffset + 2 to the end is text in the configured language encoding.
 * The text fills a single Info page and, joined into one line, also becomes the short line text.
 */
using System.Text;

using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Core.Text;
using Zaltelio.Taxi.Data.CurrentJobActions;
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Data.Jobs
{
    internal class JobSpecialDataRow : JobDataRow
    {
        private const int KMessageOffset = 2;

        private Globals.UrgentMessageTypes iType;
        public Globals.UrgentMessageTypes UrgentMessageType
        {
            get { return iType; }
        }

        public JobSpecialDataRow(byte[] aData, int aOffset)
        {
            // This default is kept when the data ends before aOffset + 1, for example aOffset 0
            // with a length of 1.
            iType = Globals.UrgentMessageTypes.EmergencyPositionRequest;

            if (aData.Length > aOffset + 1)
            {
                iType = (Globals.UrgentMessageTypes)aData[aOffset + 1];
            }

            string textValue = string.Empty;
            int start = aOffset + KMessageOffset;
            if (aData.Length > start)
            {
                textValue = Configuration.Current.Identity.LanguageEncoding.GetString(aData, start, aData.Length - start);
            }
            this.SetShortLineText(Utility.JoinLines(textValue));
            JobInfoItems info = this.AddPage(JobActionScreen.Info, "JobInfoView.Tab.Info", MapPoint.Invalid);
            info.Add(new JobInfoItem(string.Empty, textValue));
        }
    }
}
