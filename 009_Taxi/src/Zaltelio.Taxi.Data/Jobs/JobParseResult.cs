using System;
using System.Collections.Generic;
using System.IO;

using Zaltelio.Core;
using Zaltelio.Core.Gps;
using Zaltelio.Data;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.Data.Jobs
{
	/// <summary>
	/// Parses the job message to generate a Job data row.
	/// </summary>
	internal class JobParseResult
	{
		/// <summary>
		/// Stays null for unknown message types, ignored modifications, and modifications with no
		/// previous job.
		/// </summary>
		private JobDataRow iJob;
		private bool iReplacesPrevious = false;
		private List<JobInfoItem> iChanges = new List<JobInfoItem>();

		/// <summary>
		/// Returns the parsed job or null if the job message was not parsed.
		/// </summary>
		public JobDataRow Job
		{
			get { return iJob; }
		}

		/// <summary>
		/// Returns the job changes from the parsed message.
		/// </summary>
		public IEnumerable<JobInfoItem> Changes
		{
			get { return iChanges; }
		}

		/// <summary>
		/// Returns true if the parsed binary data contains a modification to the last job message message.
		/// </summary>
		public bool ReplacesPrevious
		{
			get { return iReplacesPrevious; }
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aData">The binary data to parse.</param>
		/// <param name="aHasPickupDate">
		/// True if the binary data contains a pickup date before the job type byte.
		/// </param>
		/// <param name="aDataSource">Job data source storing all active jobs.</param>
		public JobParseResult(byte[] aData, bool aHasPickupDate, JobDataSource aDataSource)
		{
			using (MemoryStream lStream = new MemoryStream(aData))
			{
				using (BinaryReader lReader = new BinaryReader(lStream))
				{
					// If the message includes a pickup date, read it.
					int lPosition = 0;
					DateTime lPickupDueDate = DateTime.MinValue;

					if (aHasPickupDate)
					{
						// FromFileTime converts to local time; MinValue marks "no date" for the
						// check below.
						lPickupDueDate = DateTime.FromFileTime(lReader.ReadInt64());
						lPosition = (int)lStream.Position;
					}

					// Read the first (major) job type byte.
					byte lMajorType = lReader.ReadByte();

					if (lMajorType == (byte)Globals.MobilePacketType.XMLFormattedText)
					{
						iJob = new JobRejectedDataRow(lReader.ReadString());
					}
					else if (lMajorType == (byte)Globals.MobilePacketType.VoiceFormattedText)
					{
						iJob = new JobSpecialDataRow(aData, lPosition);
					}
					else if (lMajorType == (byte)Globals.MobilePacketType.TextMessage)
					{
						byte lMinorType = lReader.ReadByte();

						switch ((Globals.JobMessageTypes)lMinorType)
						{
							case Globals.JobMessageTypes.Job:
							case Globals.JobMessageTypes.JobWithAccepted: // Pre-accepted.
								iJob = new JobTextDataRow(aData, lPosition, (Globals.JobMessageTypes)lMinorType == Globals.JobMessageTypes.JobWithAccepted);
								break;
							case Globals.JobMessageTypes.ModifiedJobFromRank:
								// A modification while not booked is dropped and Job stays null.
								if (MdtStatus.Instance.BookedJob) // Ignore if not booked.
								{
									ModifyPreviousJob(aDataSource, lReader);
								}

								break;
							case Globals.JobMessageTypes.MultiPickupJob:
								iJob = new JobMultiPickupDataRow(lReader);
								break;
							case Globals.JobMessageTypes.MultiStopJob:
							case Globals.JobMessageTypes.MultiStopJobWithAccepted: // Pre-accepted.
								iJob = new JobBinaryDataRow(lReader);
								break;
						}
					}

					// The date is applied only to a job that was parsed.
					if (iJob != null && lPickupDueDate != DateTime.MinValue)
					{
						iJob.PickupDueDate = lPickupDueDate;
					}
				}
			}
		}

		private void ModifyPreviousJob(JobDataSource aDataSource, BinaryReader aReader)
		{
			if (aDataSource != null && aDataSource.Count > 0)
			{
				JobDataRow lPrevious = aDataSource[0];
				iJob = lPrevious.ApplyModifications(aReader, iChanges);
				iReplacesPrevious = true;
				// Row 0 is removed here; AddNewer reinserts the returned job at the front, so the
				// modified job takes its place.
				aDataSource.RemoveAt(0);
			}
		}
	}
}
