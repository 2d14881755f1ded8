/*
 * Represents a job-rejected notice as a job row and encodes it as an outgoing message. The
 * constructor builds one Pickup page showing the given time and the translated rejection text, and
 * CreateMessage writes a message-type byte followed by that time.
 */
using System.IO;

using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Core.Gps;
using Zaltelio.Taxi.Data.CurrentJobActions;
using Zaltelio.Core.Text;

namespace Zaltelio.Taxi.Data.Jobs
{
    public class JobRejectedDataRow : JobDataRow
    {
        public JobRejectedDataRow(string aTime)
        {
            JobInfoItems pickup = this.AddPage(JobActionScreen.Pickup, "JobInfoView.Tab.Pickup", MapPoint.Invalid);
            this.Time = aTime;

            // Set before the info item below, because that item reads ShortLineText.
            this.SetShortLineText(Locale.Current.Translations["JobRejected"]);
            pickup.Add(new JobInfoItem("JobMessageTag.Time", aTime, false, JobInfoField.Heading));
            pickup.Add(new JobInfoItem("JobMessageTag.Info", this.ShortLineText));
        }

        public byte[] CreateMessage()
        {
            byte[] msgArray = null;
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write((byte) Globals.CommsMsgTypes.UtcJobRejectedReason);
                    // BinaryWriter writes the string length-prefixed, in UTF-8.
                    writer.Write(Time);
                    msgArray = stream.ToArray();
                }
            }
            return msgArray;
        }
    }
}
