/*
 * Table row for one zone. Its number, name and point count are serialized by Write and the
 * BinaryReader constructor in that order (Int16, length-prefixed string, byte), while car, job and
 * upcoming job counts are kept per page in ZonePageValues and filled by UpdatePages. GetTableData
 * and GetGridData show the counts for the cars page and jobs page selected in
 * TaxiDataSource.Current.ZoneInformation, and CompareActivity ranks rows by the pages its caller
 * passes.
 */
using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Data;
using System.IO;

namespace Zaltelio.Taxi.Data.Zones
{
    public class ZoneDataRow : TableDataRow
    {
        #region Private Fields

        short iNumber;
        string iName;
        byte iNumberOfPoints;
        private ZonePageValues iCarCount = new ZonePageValues();
        private ZonePageValues iJobCount = new ZonePageValues();
        private ZonePageValues iJobsInNext15Mins = new ZonePageValues();
        private ZonePageValues iJobsInNext30Mins = new ZonePageValues();

        /// <summary>
        /// Not part of Write, so it is not carried through serialization.
        /// </summary>
        private bool iModified;

        #endregion

        #region Properties

        public short Number
        {
            get { return iNumber; }
        }

        public string Name
        {
            get { return iName; }
            set { iName = value; }
        }

        public byte NumberOfPoints
        {
            get { return iNumberOfPoints; }
            set { iNumberOfPoints = value; }
        }

        public ZonePageValues CarCount
        {
            get { return iCarCount; }
        }

        public ZonePageValues JobCount
        {
            get { return iJobCount; }
        }

        public ZonePageValues JobsInNext15Mins
        {
            get { return iJobsInNext15Mins; }
        }

        public ZonePageValues JobsInNext30Mins
        {
            get { return iJobsInNext30Mins; }
        }

        public bool Modified
        {
            get { return iModified; }
            set { iModified = value; }
        }
            
        #endregion

        #region Constructors

        public ZoneDataRow(short aNumber, string aName, byte aNumberOfPoints)
        {
            iNumber = aNumber;
            iName = aName;
            iNumberOfPoints = aNumberOfPoints;
        }

        public ZoneDataRow(BinaryReader aReader)
        {
            iNumber = aReader.ReadInt16();
            iName = aReader.ReadString();
            iNumberOfPoints = aReader.ReadByte();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Positive when this row has the larger surplus of jobs over cars; ties fall to jobs in
        /// the next 15 plus next 30 minutes, then to plain job count. Cars come from aCarsPage and
        /// jobs from aJobsPage. This zone with 5 jobs and 2 cars against one with 4 and 1 ties at
        /// 3; upcoming 2 + 1 = 3 against 1 + 1 = 2 then gives 1.
        /// </summary>
        public int CompareActivity(ZoneDataRow aRow, int aCarsPage, int aJobsPage)
        {
            int aThisJobCount = iJobCount.Get(aJobsPage);
            int aOtherJobCount = aRow.iJobCount.Get(aJobsPage);
            int aThisCarCount = iCarCount.Get(aCarsPage);
            int aOtherCarCount = aRow.iCarCount.Get(aCarsPage);
            int aResult = (aThisJobCount - aThisCarCount) - (aOtherJobCount - aOtherCarCount);
            if (aResult == 0)
            {
                int aThisUpcomingJobCount = (iJobsInNext15Mins.Get(aJobsPage) + iJobsInNext30Mins.Get(aJobsPage));
                int aOtherUpcomingJobCount = (aRow.iJobsInNext15Mins.Get(aJobsPage) + aRow.iJobsInNext30Mins.Get(aJobsPage));

                aResult = (aThisUpcomingJobCount - aOtherUpcomingJobCount);
                if (aResult == 0) { aResult = aThisJobCount - aOtherJobCount; }
            }

            return aResult;
        }
        
        public void Write(BinaryWriter aWriter)
        {
            aWriter.Write(iNumber);
            aWriter.Write(iName);
            aWriter.Write(iNumberOfPoints);
        }

        /// <summary>
        /// Bit n of aPageMask selects page n for pages 0 to 7, so a mask of 0x05 writes the same
        /// counts to pages 0 and 2. aJobCountUpdated is only ever set to true, when a page's job
        /// count actually changes, so the caller initializes it and can collect changes over
        /// several rows.
        /// </summary>
        public void UpdatePages(byte aPageMask, byte aCars, byte aJobs, byte aJobsInNext15Mins, byte aJobsInNext30Mins, ref bool aJobCountUpdated)
        {
            for (int aPageNo = 0; aPageNo < 8; aPageNo++)
            {
                // If page is requested
                if ((aPageMask & (1 << aPageNo)) != 0)
                {
                    // Update vehicle data for page
                    iCarCount.Set(aPageNo, aCars);

                    if (iJobCount.Get(aPageNo) != aJobs)
                    {
                        iJobCount.Set(aPageNo, aJobs);
                        aJobCountUpdated = true;
                    }

                    iJobsInNext15Mins.Set(aPageNo, aJobsInNext15Mins);
                    iJobsInNext30Mins.Set(aPageNo, aJobsInNext30Mins);
                }
            }
        }

        /// <summary>
        /// Joins the four counts with two spaces between each, reading the current pages at call
        /// time so a page switch shows on the next call.
        /// </summary>
        public string GetGridData()
        {
            int aCarsPage = TaxiDataSource.Current.ZoneInformation.CurrentCarsPage;
            int aJobsPage = TaxiDataSource.Current.ZoneInformation.CurrentJobsPage;

            return string.Format("{0}  {1}  {2}  {3}", iCarCount.Format(aCarsPage, true), iJobCount.Format(aJobsPage, true), iJobsInNext15Mins.Format(aJobsPage, true), iJobsInNext30Mins.Format(aJobsPage, true));
        }

        #endregion

        #region TableDataRow Members

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection aResult = new TableDataRowColumnCollection();
            int aCarsPage = TaxiDataSource.Current.ZoneInformation.CurrentCarsPage;
            int aJobsPage = TaxiDataSource.Current.ZoneInformation.CurrentJobsPage;

            aResult.Add(new TableDataRowColumn(iNumber.ToString()));
            aResult.Add(new TableDataRowColumn(iName));
            aResult.Add(new TableDataRowColumn(iCarCount.Format(aCarsPage, false)));
            aResult.Add(new TableDataRowColumn(iJobCount.Format(aJobsPage, false)));
            aResult.Add(new TableDataRowColumn(iJobsInNext15Mins.Format(aJobsPage, false)));
            aResult.Add(new TableDataRowColumn(iJobsInNext30Mins.Format(aJobsPage, false)));

            return aResult;
        }

        #endregion
    }
}
