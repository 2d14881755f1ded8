using Zaltelio.Core;
using Zaltelio.Core.Gps;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Jobs
{
	/// <summary>
	/// Rows are kept newest first, so row 0 is the job a modification message applies to and the
	/// one reported as booked.
	/// </summary>
	public class JobDataSource : TableDataSource<JobDataRow>
	{
		private byte[] iOfferedJobData;
		private JobDataRow iOfferedJob = null;
		private MapPoint iSelectedPickup = MapPoint.Invalid;
		private MapPoint iSelectedDestination = MapPoint.Invalid;
		private PassengerInfo iSelectedPassenger = null;

		public JobDataSource()
		{
		}

		/// <summary>
		/// Return the current job or null if not booked.
		/// </summary>
		public JobDataRow CurrentJob
		{
			get
			{
				// Row 0 counts as current only while MdtStatus reports a booked job; otherwise
				// this is null even when rows exist.
				return Count > 0 && MdtStatus.Instance.BookedJob ? this[0] : null;
			}
		}

		/// <summary>
		/// Returns true if the booked job has a recalculated fare.
		/// </summary>
		public bool IsFareRecalculated
		{
			get
			{
				JobDataRow lJob = CurrentJob;
				// With no booked job, the system setting for rank jobs decides instead.
				return lJob == null ? DeviceSecurity.Current.SystemSettings.RecalculateFareRankJobs : lJob.FareRecalculation;
			}
		}

		/// <summary>
		/// Holds the binary data for the offered job before parsing.
		/// </summary>
		public byte[] OfferedJobData
		{
			get { return iOfferedJobData; }
			set { iOfferedJobData = value; }
		}

		/// <summary>
		/// The last offered job.
		/// </summary>
		public JobDataRow OfferedJob
		{
			get { return iOfferedJob; }
			set { iOfferedJob = value; }
		}

		/// <summary>
		/// Returns the pickup point selected from a list.
		/// </summary>
		public MapPoint SelectedPickup
		{
			get { return iSelectedPickup; }
			set { iSelectedPickup = value; }
		}

		/// <summary>
		/// Returns the destination point selected from a list.
		/// </summary>
		public MapPoint SelectedDestination
		{
			get { return iSelectedDestination; }
			set { iSelectedDestination = value; }
		}

		/// <summary>
		/// Returns the selected passenger from a list.
		/// </summary>
		public PassengerInfo SelectedPassenger
		{
			get { return iSelectedPassenger; }
			set { iSelectedPassenger = value; }
		}

		/// <summary>
		/// Adds a job at the start of the list.
		/// </summary>
		/// <param name="aData">The binary data to parse.</param>
		/// <param name="aHasPickupDate">
		/// True if the binary data contains a pickup date before the job type byte.
		/// </param>
		/// <param name="aMaxRecords">The number of records that this collection should not go over.</param>
		public void AddNewer(byte[] aData, bool aHasPickupDate, int aMaxRecords)
		{
			// Passing this lets a modification message remove row 0 and return its modified copy,
			// which the insert below puts back at the front.
			JobParseResult lResult = new JobParseResult(aData, aHasPickupDate, this);

			if (lResult.Job != null)
			{
				this.Insert(0, lResult.Job);
				// Truncate runs after the insert, so the limit counts the new job.
				this.Truncate(aMaxRecords);
			}
		}

		/// <summary>
		/// Adds a job at the end of the list.
		/// </summary>
		/// <param name="aData">The binary data to parse.</param>
		/// <param name="aHasPickupDate">
		/// True if the binary data contains a pickup date before the job type byte.
		/// </param>
		public void AddOlder(byte[] aData, bool aHasPickupDate)
		{
			// No data source is given, so modification messages yield no job and add nothing here.
			JobParseResult lResult = new JobParseResult(aData, aHasPickupDate, null);

			if (lResult.Job != null)
			{
				this.Add(lResult.Job);
			}
		}
	}
}
