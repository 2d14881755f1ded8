/*
 * Holds a passenger's zero-based stage with a translated description, and collects the
 * passenger-detail items of a job page.
 */
using System.Collections.Generic;

using Zaltelio.Locales;

using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Jobs
{
    public class PassengerInfo
    {
        private byte iJobStage;
        public byte JobStage
        {
            get { return iJobStage; }
        }

        private string iDescription;
        public string Description
        {
            get { return iDescription; }
        }

        public PassengerInfo(byte aJobStage, byte aTotalStages)
        {
            this.iJobStage = aJobStage;
            // The template receives a one-based stage and the total, so stage 0 of 3 gives the
            // arguments 1 and 3.
            this.iDescription = string.Format(Locale.Current.Translations["JobData.StageFormat"], aJobStage + 1, aTotalStages);
        }
    }

    internal class PassengerDetails
        : List<JobInfoItem>
    {
        public PassengerDetails()
        {
        }

        public PassengerDetails(JobInfoItems aPage)
        {
            // Keeps only the items that JobInfoItem.IsPassengerDetail accepts.
            foreach (JobInfoItem item in aPage.Items.FindAll(JobInfoItem.IsPassengerDetail))
            {
                this.Add(item);
            }
        }
    }
}
