/*
 * Turns one stage page of a job into a table row that shows a numbered, abbreviated stage label
 * with the address and a completion icon.
 */
using Zaltelio.Core;
using Zaltelio.Data;
using Zaltelio.Data.Web;
using Zaltelio.Locales;
using Zaltelio.Parameters;

using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Jobs
{
    internal class JobStageDataRow : TableDataRow
    {
        private JobInfoItems iStage;
        public JobInfoItems Stage
        {
            get { return iStage; }
        }

        private string iAddress;

        public JobStageDataRow(JobInfoItems aStage)
        {
            // Uses the pickup abbreviation unless the page is a multi-destination or via screen.
            string screenKey = "JobData.PickupAbbreviation";
            switch (aStage.Screen)
            {
                case JobActionScreen.DestinationMulti:
                    screenKey = "JobData.DestinationAbbreviation";
                    break;

                case JobActionScreen.ViaMulti:
                    screenKey = "JobData.ViaAbbreviation";
                    break;
            }
            // JobStage is zero-based but shown one-based, and with no PassengerInfo the label
            // shows 1. For example, a via stage with JobStage 2 reads as the via abbreviation,
            // then 3, a colon and the address.
            byte stageNr = (aStage.PassengerInfo != null) ? aStage.PassengerInfo.JobStage : (byte)0;

            iStage = aStage;
            iAddress = string.Format("{0}{1}: {2}"
                , Locale.Current.Translations[screenKey]
                , stageNr + 1
                , aStage.Address);
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();

            // The image name stays empty for stages that are not yet completed.
            string imageName = string.Empty;
            if (iStage.Status == JobStageStatus.Completed)
            {
                imageName = "JobStageList.Icon.OK";
            }
            data.Add(new TableDataRowColumn(iAddress, TableDataRowColumn.TableDataType.Text));
            data.Add(new TableDataRowColumn(imageName, TableDataRowColumn.TableDataType.Image));

            return data;
        }
    }

    /// <summary>
    /// Holds stage rows; it adds nothing to TableDataSource.
    /// </summary>
    internal class JobStageDataSource : TableDataSource
    {
    }
}
