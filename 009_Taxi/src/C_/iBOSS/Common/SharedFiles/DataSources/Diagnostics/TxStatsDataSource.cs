using System;
using System.Collections.Generic;
using System.IO;

using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Diagnostics
{
	/// <summary>
	/// TxStatsDataSource provides a quick view of wireless statistics.
	/// 
	/// MessagesSent is now a software value. It now has the added functionality
	/// of persisting the value between power-ups.
	/// 
	/// The following rules are used:
	/// 
	/// 1) A message sent is one which is sent from the taxi to the base.
	/// 2) Each time the number of times a message is sent is stored
	/// 3) Each time other messages are acknowledged, they retry attempt for
	///    the message is recorded
	/// 4) A figure for success rate is also recorded 
	/// 
	/// NOTE: AcksForAttempt is persisted. 
	/// </summary>
	public class TxStatsDataSource : TableDataSource
	{
		/// <summary>
		/// The casts assume every row is a TxStatsDataRow, and only such rows are added here.
		/// </summary>
		public new TxStatsDataRow this[int pos]
		{
			get { return (TxStatsDataRow)base[pos]; }
		}

		public new TxStatsDataRow SelectedItem
		{
			get { return (TxStatsDataRow)base.SelectedItem; }
		}

		public new TxStatsDataRow MoveSelectedTop()
		{
			return (TxStatsDataRow)base.MoveSelectedTop();
		}

		public new TxStatsDataRow MoveSelectedUp()
		{
			return (TxStatsDataRow)base.MoveSelectedUp();
		}

		public new TxStatsDataRow MoveSelectedDown()
		{
			return (TxStatsDataRow)base.MoveSelectedDown();
		}

		public new TxStatsDataRow MoveSelectedBottom()
		{
			return (TxStatsDataRow)base.MoveSelectedBottom();
		}

		#region Data

		private int iAckCount;
		private int iNakCount;

		#endregion

		#region Public types

		public enum TxStatValueType
		{
			MessagesSent,
			AcksForAttempt,
			NakCount,
			SuccessRate
		}

		#endregion

		#region Construction

		public TxStatsDataSource()
		{
			CreateTxStats();
		}

		/// <summary>
		/// Construct from an accumulated data array
		/// </summary>
		public TxStatsDataSource(byte[] aData)
		{
			// The fixed rows must exist before reading, because SetValue only updates rows that
			// are already present.
			CreateTxStats();

			using (MemoryStream stream = new MemoryStream(aData))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					// Persisted layout, all Int32: ack count, nak count, messages sent, NakCount
					// row value, attempt row count, then number/value pairs. It must match Write.
					iAckCount = reader.ReadInt32();
					iNakCount = reader.ReadInt32();
					SetValue(TxStatValueType.MessagesSent, reader.ReadInt32());
					SetValue(TxStatValueType.NakCount, reader.ReadInt32());

					int rowCount = reader.ReadInt32();

					for (int i = 0; i < rowCount; i++)
					{
						int attemptNumber = reader.ReadInt32();
						int value = reader.ReadInt32();
						// Each row is inserted at its sorted position, so the order the pairs were
						// saved in does not matter.
						InsertNewAttemptAcksRow(attemptNumber, value);
					}
				}
			}

			// Force a success rate update
			UpdateSuccessRate();
		}

		public byte[] Write()
		{
			using (MemoryStream memStream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(memStream))
				{
					writer.Write(iAckCount);
					writer.Write(iNakCount);
					writer.Write(GetValue(TxStatValueType.MessagesSent));
					writer.Write(GetValue(TxStatValueType.NakCount));
					// The count goes before the pairs so the reader knows how many to read. It
					// must equal the number of pairs written below.
					writer.Write(GetAcksForAttemptRowCount());

					for (int i = 0; i < Count; i++)
					{
						TxStatsDataRow row = this[i];

						if (row.ValueType == TxStatValueType.AcksForAttempt)
						{
							TxStatsAttemptAckDataRow attemptAckRow = (TxStatsAttemptAckDataRow)row;
							writer.Write(attemptAckRow.AttemptNumber);
							writer.Write(attemptAckRow.Value);
						}
					}

					return memStream.ToArray();
				}
			}
		}
		#endregion

		#region Update

		/// <summary>
		/// Increment the message send counter
		/// </summary>
		public	void MessageSent()
		{
			// Saves only if the MessagesSent row was found.
			if (IncrementValue(TxStatValueType.MessagesSent))
			{
				// Save the stats
				base.Update();
			}
		}

		/// <summary>
		/// Increment the ack received counters
		/// </summary>
		/// <param name="aRetryCount">retry count of ack received</param>
		public	void AckReceived(int aRetryCount)
		{
			iAckCount++;

			// Attempt numbers are one-based. A retry count of 0, acked first time, is counted
			// under attempt 1.
			if (!IncrementAttemptAcksValue((aRetryCount + 1)))
			{
				InsertNewAttemptAcksRow((aRetryCount + 1), 1);
			}

			// Calculate success rate
			UpdateSuccessRate();

			// Save the stats
			base.Update();
		}

		/// <summary>
		/// Increment the nak count
		/// </summary>
		public	void NakReceived()
		{
			// iNakCount feeds the success rate and the NakCount row is the displayed copy. Both
			// rise together.
			iNakCount++;

			IncrementValue(TxStatValueType.NakCount);

			// Calculate success rate
			UpdateSuccessRate();

			// Save the stats
			base.Update();
		}
		#endregion

		#region Internal methods

		/// <summary>
		/// Create all required TxStats
		/// </summary>
		private void CreateTxStats()
		{
			// Add non attempt ack stat rows
			Add(new TxStatsDataRow(TxStatValueType.MessagesSent, "TxStatsScreen.MessagesSent", 0));
			// MessagesSent must stay at index 0. The first attempt row is inserted at index 1,
			// ahead of these two rows.
			Add(new TxStatsDataRow(TxStatValueType.NakCount, "TxStatsScreen.NakCount", 0));
			Add(new TxStatsDataRow(TxStatValueType.SuccessRate, "TxStatsScreen.SuccessRate", 0));
		}

		/// <summary>
		/// Get a non attempt value
		/// </summary>
		/// <param name="aType">Type</param>
		/// <returns>Value</returns>
		private int GetValue(TxStatValueType aType)
		{
			for (int i = 0; i < Count; i++)
			{
				TxStatsDataRow row = this[i];

				if (row.ValueType == aType)
				{
					return row.Value;
				}
			}

			return 0;
		}

		/// <summary>
		/// Get the number of rows that are attempt ack rows
		/// </summary>
		/// <returns>No of attempt ack rows</returns>
		private int GetAcksForAttemptRowCount()
		{
			int count = 0;

			for (int i = 0; i < Count; i++)
			{
				TxStatsDataRow row = this[i];

				if (row.ValueType == TxStatValueType.AcksForAttempt)
				{
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// Increment a non attempt stat by 1
		/// </summary>
		/// <param name="aType">Type</param>
		/// <returns>Found</returns>
		private bool IncrementValue(TxStatValueType aType)
		{
			for (int i = 0; i < Count; i++)
			{
				TxStatsDataRow row = this[i];

				if (row.ValueType == aType)
				{
					row.Value += 1;
					
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Set a non attempt stat value
		/// </summary>
		/// <param name="aType">Type</param>
		/// <param name="aValue">Value</param>
		/// <returns>Value set</returns>
		private bool SetValue(TxStatValueType aType, int aValue)
		{
			for (int i = 0; i < Count; i++)
			{
				TxStatsDataRow row = this[i];

				if (row.ValueType == aType)
				{
					if (row.Value == aValue)
					{
						return false;
					}

					row.Value = aValue;
					
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Increment an attempt ack stat
		/// </summary>
		/// <param name="aAttemptNumber">Attempt number</param>
		/// <returns>Found and incremented</returns>
		private bool IncrementAttemptAcksValue(int aAttemptNumber)
		{
			for (int i = 0; i < Count; i++)
			{
				TxStatsDataRow row = this[i];

				if (row.ValueType == TxStatValueType.AcksForAttempt)
				{
					TxStatsAttemptAckDataRow attemptRow = (TxStatsAttemptAckDataRow)row;

					if (attemptRow.AttemptNumber == aAttemptNumber)
					{
						attemptRow.Value += 1;

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Find the position in the list to add a new attempt ack stat
		/// </summary>
		/// <param name="aAttemptNumber">Attempt number</param>
		/// <returns>List index position</returns>
		private int FindNewAttemptAcksRowPos(int aAttemptNumber)
		{
			// Returns the index of the first attempt row with a higher number, otherwise the slot
			// after the last attempt row, otherwise 1. Example: for [MessagesSent, Attempt1,
			// Attempt3, NakCount, SuccessRate], attempt 2 goes to index 2 and attempt 4 to index
			// 3.
			int insertPos = -1;
			
			for (int i = 0; i < Count; i++)
			{
				TxStatsDataRow row = this[i];

				if (row.ValueType == TxStatValueType.AcksForAttempt)
				{
					TxStatsAttemptAckDataRow attemptRow = (TxStatsAttemptAckDataRow)row;

					if (attemptRow.AttemptNumber > aAttemptNumber)
					{
						return i;
					}

					insertPos = (i + 1);
				}
			}

			// No attempt rows yet, insert after the first row
			if (insertPos == -1)
			{
				return 1;
			}

			return insertPos;
		}

		/// <summary>
		/// Add a new attempt ack stat at the correct position
		/// </summary>
		/// <param name="aAttemptNumber">Attempt number</param>
		/// <param name="aValue">Initial value</param>
		private	void InsertNewAttemptAcksRow(int aAttemptNumber, int aValue)
		{
			int insertPos = FindNewAttemptAcksRowPos(aAttemptNumber);

			Insert(insertPos, new TxStatsAttemptAckDataRow(aAttemptNumber, aValue));
		}

		/// <summary>
		/// Work out the success rate percentage from the ack
		/// and nak count
		/// </summary>
		/// <returns>Percentage success rate</returns>
		private	int GetSuccessRate()
		{
			// No acks gives 0% even when NAKs were received. Any acks with no NAKs give 100%.
			if (iAckCount == 0)
			{
				return 0;
			}

			if (iNakCount == 0)
			{
				return  100;
			}

			double total = iAckCount + iNakCount;
			// The result is truncated, not rounded: 2 acks and 1 nak give 66.67, shown as 66.
			double val = (iAckCount / total) * 100.0;

			return (int)val;
		}

		/// <summary>
		/// Update the success rate figure
		/// </summary>
		/// <returns>value updated</returns>
		private	bool UpdateSuccessRate()
		{
			// Returns false when the rate is unchanged. Callers here ignore the result and save
			// anyway.
			return SetValue(TxStatValueType.SuccessRate, GetSuccessRate());
		}
		#endregion
		
	}
}
