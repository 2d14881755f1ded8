/*
 * Loads job history from up to five storage sets of decreasing recency and merges them into one
 * JobDataSource capped at the configured MaxJobsStored. The newest set is read in full through
 * AddNewer. Each later set is read only while the list is still short, for just the remaining
 * slots, walking from its last record back through AddOlder. When the cap is already met, that set
 * is deleted instead of read. Add appends new job bytes only to the newest set, under a lock.
 */
using System;

using Zaltelio.Data;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Jobs;

namespace Zaltelio.Taxi.Data.Database
{
	public class JobsStorage
	{
        private const int JobRecordSize = 512;

        private const int JobOldRecordSize = 300;

        private object iLock = new object();

		public JobsStorage()
		{
		}

		public JobDataSource Load()
		{
			JobDataSource aItems = new JobDataSource();
			int maxJobs = Configuration.Current.Job.MaxJobsStored;

			// Read most up to date jobs
			PersistentDataSet ds = new PersistentDataSet("JJK");
			// Passing int.MaxValue asks for every record in this set; the cap is applied instead
			// through the maxJobs argument to AddNewer.
			if (ds.OpenRead(int.MaxValue))
			{
				for (int r = ds.RecordCount, i = 0; i < r; i++)
				{
                    aItems.AddNewer(ds.Read(i), true, maxJobs);
				}
			}

			// Read next most up to date jobs
			if (aItems.Count < maxJobs)
			{
				PersistentDataSet dsOlder = new PersistentDataSet("ZZZ");
				// Example: with maxJobs 50 and 30 jobs already loaded, this set is asked for at
				// most 20 records.
				if (dsOlder.OpenRead(maxJobs - aItems.Count))
				{
					int r = dsOlder.RecordCount;
					for (int i = r - 1; i >= 0; i--)
					{
                        aItems.AddOlder(dsOlder.Read(i), true);
					}
                }
			}
            else
            {
                // Once the list is full, this set is removed rather than read, and each later set
                // is removed by its own else branch.
                PersistentStorage.DeleteAll("ZZZ");
            }

			// Read next most up to date jobs
			if (aItems.Count < maxJobs)
			{
				PersistentDataSet dsOlder2 = new PersistentDataSet("WWW");
				if (dsOlder2.OpenRead(maxJobs - aItems.Count))
				{
					int r = dsOlder2.RecordCount;
					for (int i = r - 1; i >= 0; i--)
					{
                        aItems.AddOlder(dsOlder2.Read(i), false);
					}
				}
            }
            else
            {
                PersistentStorage.DeleteAll("WWW");
            }

			// Read older records - new format
			if (aItems.Count < maxJobs)
			{
				// The last two sources are fixed-size record sets, with 512-byte records here and
				// 300-byte records in the next block. Each size must match the one the records
				// were written with.
				PersistentRecordSet rs = new PersistentRecordSet("UUU", JobRecordSize, maxJobs - aItems.Count);
				if (rs.Open(false))
				{
					int recordCount = rs.RecordCount();

					byte[] record;
					for (int currentRecord = recordCount - 1; currentRecord >= 0; currentRecord--)
					{
						if (rs.ReadRecord(currentRecord, out record))
						{
							aItems.AddOlder(record, false);
						}
					}
					rs.Close();
				}
            }
            else
            {
                PersistentStorage.DeleteAll("UUU");
            }

			// Read older records - old format
			if (aItems.Count < maxJobs)
			{
                PersistentRecordSet rs = new PersistentRecordSet("KKK", JobOldRecordSize , maxJobs - aItems.Count);
				if (rs.Open(false))
				{
					int recordCount = rs.RecordCount();

					byte[] record;
					for (int currentRecord = recordCount - 1; currentRecord >= 0; currentRecord--)
					{
						if (rs.ReadRecord(currentRecord, out record))
						{
							aItems.AddOlder(record, false);
						}
					}
					rs.Close();
				}
            }
            else
            {
                PersistentStorage.DeleteAll("KKK");
            }
			return aItems;
		}

		/// <summary>
		/// Within this instance the lock stops concurrent appends from opening the set at the same
		/// time. Load takes no lock.
		/// </summary>
		public bool Add(byte[] historyData)
		{
			lock (iLock)
			{
				PersistentDataSet ds = new PersistentDataSet("JJK");
				if (ds.OpenWrite())
				{
					ds.Append(historyData, historyData.Length);
					ds.Close();
				}
			}

			return true;
		}
	}
}
