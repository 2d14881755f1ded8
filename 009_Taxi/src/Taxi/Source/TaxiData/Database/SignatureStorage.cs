/*
 * Appends signature records to a persistent data set and reads back at most 32 of them. Each
 * record is parsed and passed to SignatureDataSource.Update, and records that parse to null are
 * skipped.
 */
using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Fare;

namespace Zaltelio.Taxi.Data.Database
{
	public class SignatureStorage
	{
		const int KMaxRecords = 32;

		public SignatureStorage()
		{
		}

		public SignatureDataSource Load()
		{
			SignatureDataSource items = new SignatureDataSource();
			
			PersistentDataSet ds = new PersistentDataSet("YYY");
			if (ds.OpenRead(KMaxRecords))
			{
				for (int r = ds.RecordCount, i = 0; i < r; i++)
				{
					SignatureRecord record = SignatureRecord.Parse(ds.Read(i));
					if (record != null)
					{
						items.Update(record);
					}
				}
			}

			return items;
		}

		public bool Add(SignatureRecord aRecord)
		{
			bool result = false;
			PersistentDataSet ds = new PersistentDataSet("YYY");

			if (ds.OpenWrite())
			{
				byte[] data = aRecord.ToBytes();
                result = ds.Append(data, data.Length);
				ds.Close();
			}

			// Returns false when the set can't be opened for writing, otherwise the result of
			// Append.
			return result;
		}
	}
}
