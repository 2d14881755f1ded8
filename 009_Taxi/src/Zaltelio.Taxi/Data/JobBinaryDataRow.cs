/*
 * Builds a job with a pickup, a via and a destination page, either by reading a saved binary job
 * or by reshaping an existing job. The reading constructor reads a skipped cursor byte, two
 * coordinates, then a counted list of fields, and routes each field to one page by its field type.
 * The reshaping constructor starts from the base copy, adds any missing pickup, destination or via
 * page, then trims the via page to fit the given stage count.
 */
using System;
using System.IO;
using Zaltelio.Core.Gps;
using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Jobs
{
    /// <summary>
    /// Represents a job received in the binary message format, with a
    /// pickup, a via and a destination page.
    /// </summary>
    public class JobBinaryDataRow : JobDataRow
    {
        /// <summary>
        /// Parses a saved job.
        /// </summary>
        /// <param name="aReader"></param>
        public JobBinaryDataRow(BinaryReader aReader)
        {
            aReader.ReadByte(); // ignore... screen id for the location of the cursor post modification

            // Each point is read as two Int32 values, so the stream order is pickup, then
            // destination, eight bytes each.
            Pickup = ParseMapPoint(aReader);
            Destination = ParseMapPoint(aReader);

            JobInfoItems pickup = AddPage(
                JobActionScreen.Pickup,
                "JobInfoView.Tab.Pickup",
                Pickup);

            JobInfoItems via = AddPage(
                JobActionScreen.Via,
                "JobInfoView.Tab.Via",
                MapPoint.Invalid);

            JobInfoItems destination = AddPage(
                JobActionScreen.Destination,
                "JobInfoView.Tab.Destination",
                Destination);

            // Holds the group of the previous field, so a House field lands on the same page as
            // the address read just before it. For example, Via then House puts both on the via
            // page.
            JobInfoGroup lCurrentGroup = JobInfoGroup.Pickup;
            
            byte totalItems = aReader.ReadByte();
            for (int i = 0; i < totalItems; i++)
            {
            	JobInfoField aJobFieldType = JobInfoField.None;
            	// Time, Pickup, Note, Customer and any field type not listed in the switch stay in
            	// this default group and land on the pickup page.
            	JobInfoGroup aJobGroup = JobInfoGroup.Pickup;
            	JobInfoItem aNewItem = ParseField(aReader, out aJobFieldType);

            	switch (aJobFieldType)
            	{
            		case JobInfoField.Time:
            			Time = aNewItem.Text;
            			break;

            		case JobInfoField.Pickup:
            			SetShortLineText(aNewItem.Text);
            			break;

            		case JobInfoField.Destination:
            			aJobGroup = JobInfoGroup.Destination;
            			break;

            		case JobInfoField.Via:
            		case JobInfoField.AndVia:
            			aJobGroup = JobInfoGroup.Via;
            			break;

                    case JobInfoField.House:
                        aJobGroup = lCurrentGroup;
                        break;

            		case JobInfoField.Note:
            		case JobInfoField.Customer:
            			break;
            	}

            	switch (aJobGroup)
            	{
            		case JobInfoGroup.Pickup:
            			pickup.Add(aNewItem);
            			break;
            		case JobInfoGroup.Via:
            			via.Add(aNewItem);
            			break;
            		case JobInfoGroup.Destination:
            			destination.Add(aNewItem);
            			break;
            	}

            	lCurrentGroup = aJobGroup;
            }
        }

        ///<summary>
        /// Copy from an existing <see cref="JobDataRow"/> to create a <see cref="JobBinaryDataRow"/> for binary job messages.
        ///</summary>
        ///<param name="aCopyFrom"><see cref="JobDataRow"/> to copy details from to create a new <see cref="JobBinaryDataRow"/>.</param>
        ///<param name="aTotalStages"></param>
        public JobBinaryDataRow(JobDataRow aCopyFrom, byte aTotalStages)
            : base(aCopyFrom, false)
        {
            if (Pages.Count < 1)
            {
                AddPage(JobActionScreen.Pickup, "JobInfoView.Tab.Pickup", Pickup);
            }

            // The bitwise test checks whether the last page has any destination screen flag. If it
            // has none, a destination page is appended.
            if ((Pages[Pages.Count - 1].Screen & JobActionScreen.DestinationAny) == 0)
            {
                AddPage(JobActionScreen.Destination, "JobInfoView.Tab.Destination", Destination);
            }

            // We need a via page...
            if (Pages.Count < 3)
            {
                // The via page is inserted at index 1, and the trimming below always works on
                // Pages[1].
                Pages.Insert(1, new JobInfoItems(JobActionScreen.Via, "JobInfoView.Tab.Via", MapPoint.Invalid, KNoPassenger));
            }


            // Remove additional vias...
            JobInfoItems viaPage = Pages[1];
            int stageNumber = 0;
            for (int l = 0; l < viaPage.Count; )
            {
                if (viaPage[l].IsAddress)
                {
                    stageNumber++;
                }

                // Each address item starts a new stage, and items are kept only while the stage
                // count is at most aTotalStages minus 2. With 3 stages, everything up to the
                // second address is kept. With 1 stage the limit is -1, so every item is removed.
                if (stageNumber <= (aTotalStages - 2))
                {
                    l++;
                }
                else
                {
                    // The index does not advance here, because RemoveAt shifts the next item into
                    // position l.
                    viaPage.Items.RemoveAt(l);
                }
            }
        }
    }
}
