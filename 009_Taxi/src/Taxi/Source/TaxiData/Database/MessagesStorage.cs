/*
 * Loads messages from a newer data set and an older fixed-record set, up to the configured
 * MaxMessagesStored, and appends new message bytes only to the newer set. Both sources are walked
 * from the last record to the first, and the flag passed to MessageDataRow.Parse tells it which
 * source each row came from.
 */
using System;

using Zaltelio.Data;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Messages;

namespace Zaltelio.Taxi.Data.Database
{
	public class MessagesStorage
	{
        private const int MessageRecordSize = 300;

        private object iLock = new object();

		public MessagesStorage()
		{
		}

		public MessageDataSource Load()
		{
			MessageDataSource aItems = new MessageDataSource();

			int maxMessages = Configuration.Current.Message.MaxMessagesStored;
			PersistentDataSet ds = new PersistentDataSet("IIJ");
			if (ds.OpenRead(maxMessages))
			{
				int rc = ds.RecordCount;
				for (int i = rc - 1; i >= 0; i--)
				{
					aItems.Add(MessageDataRow.Parse(ds.Read(i), true));
				}
			}

			// The older set is opened only for the remaining slots. For example, a cap of 100 with
			// 60 messages loaded reads at most 40 records of 300 bytes each.
			if (aItems.Count < maxMessages)
			{
				PersistentRecordSet rs = new PersistentRecordSet("III", MessageRecordSize, maxMessages - aItems.Count);
				if (rs.Open(false))
				{
					int recordCount = rs.RecordCount();

					byte[] record;
					for (int currentRecord = recordCount - 1; currentRecord >= 0; currentRecord--)
					{
						if (rs.ReadRecord(currentRecord, out record))
						{
							aItems.Add(MessageDataRow.Parse(record, false));
						}
					}
					rs.Close();
				}
			}

			aItems.SetFilter(MessageDataRow.MessageType.None);
			return aItems;
		}

		public bool Add(byte[] historyData)
		{
			lock (iLock)
			{
				PersistentDataSet ds = new PersistentDataSet("IIJ");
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
