/*
 * Keeps card transactions in a chronological list and shows the current driver's ones, newest
 * first, in the base table. AddExisting merges stored records into the list, and AddNew records
 * live ones and saves them to the storage database. SendNext and OnTransactionAck send unsent
 * transactions to base one at a time, linked through iAwaitingAck and iTransactionBeingSent.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Debug;
using Zaltelio.Devices;
using Zaltelio.Data;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.CreditCard
{
	public class ExternalCardTransactionDataSource : TableDataSource
	{
		/// <summary>
		/// Entries older than this many days before the time of the newest added transaction are
		/// removed, when IsNotRelevant agrees.
		/// </summary>
		private const int KAgeLimitDays = 30;

		private List<ExternalCardTransaction> iAllTransactions = new List<ExternalCardTransaction>();

		private ExternalCardTransaction iTransactionBeingSent;
		private bool iAwaitingAck = false;

		private DebugLogger iLogger = new DebugLogger();

		public ExternalCardTransactionDataSource()
			: base()
		{
			iLogger.Open("\\ExternalCardTransaction.log");
		}

		public void AddExisting(ExternalCardTransaction aTransaction)
		{
			// In the SentToBase case, the backward scan stops at the first record already sent and
			// keeps the lowest matching index after it, because it does not break on a match. In
			// the Completed case, the newest match wins.
			int oldTransactionToUpdate = -1;

			if (aTransaction.SentToBase)
			{
				// Find matching transaction already sent
				for (int i = iAllTransactions.Count - 1; i >= 0; i--)
				{
					if (iAllTransactions[i].SentToBase)
					{
						break;
					}

					if (aTransaction.IsSentUpdateOf(iAllTransactions[i]))
					{
						oldTransactionToUpdate = i;
					}
				}
			}
			else if (aTransaction.Completed)
			{
				// Not sent, find not completed transaction
				for (int i = iAllTransactions.Count - 1; i >= 0; i--)
				{
					if (aTransaction.IsCompletedUpdateOf(iAllTransactions[i]))
					{
						oldTransactionToUpdate = i;
						break;
					}
				}
			}

			if (oldTransactionToUpdate >= 0)
			{
				LogTransaction("Updating", aTransaction);
				iAllTransactions[oldTransactionToUpdate].Copy(aTransaction);
				// An update copies into the old entry in place and returns, so expiry runs only
				// after an add.
				return;
			}
			else
			{
				LogTransaction("Adding", aTransaction);
				iAllTransactions.Add(aTransaction);
			}

			// Expire old ones
			DateTime expiryDate = aTransaction.Time - TimeSpan.FromDays(KAgeLimitDays);
			while ((iAllTransactions.Count > 0) && iAllTransactions[0].IsNotRelevant(expiryDate))
			{
				iAllTransactions.RemoveAt(0);
			}
		}

		public void AddNew(ExternalCardTransaction aTransaction, bool aNew)
		{
			if (aNew)
			{
				LogTransaction("Adding new", aTransaction);
				iAllTransactions.Add(aTransaction);
				UpdateFilteredList();
			}
			else
			{
				// A non-new transaction that is not completed is neither logged nor saved; a
				// completed one is saved, but the list and table are not changed here.
				if (aTransaction.Completed == false)
				{
					return;
				}
				else
				{
					LogTransaction("Completing", aTransaction);
				}
			}

			TaxiDataSource.Current.StorageDatabase.ExternalCardTransactions.Add(aTransaction);
		}

		public void UpdateFilteredList()
		{
			string currentDriverCallsign = TaxiDataSource.Current.DriverCallsign;

			// Rebuilt from scratch; inserting each match at position 0 reverses the list order, so
			// the last added shows first.
			Clear();

			// Copy those for current driver in newest first order
			foreach (ExternalCardTransaction transaction in iAllTransactions)
			{
				if (transaction.DriverCallsign == currentDriverCallsign)
				{
					Insert(0, transaction);
				}
			}

			Update();
		}

		public ExternalCardTransaction GetLastTransaction()
		{
			// Returns null when the list is empty.
			int last = iAllTransactions.Count - 1;

			if (last >= 0)
			{
				return iAllTransactions[last];
			}

			return null;
		}

		/// <summary>
		/// Whether a transaction that should go to base has not been sent yet.
		/// </summary>
		public bool TransactionsPending
		{
			get
			{
				// Checks every unsent transaction, including ones before a later sent one, which
				// SendNext would skip.
				foreach (ExternalCardTransaction transaction in iAllTransactions)
				{
					if (!transaction.SentToBase && transaction.ShouldSend())
					{
						return true;
					}
				}
				return false;
			}
		}

		public void SendNext()
		{
			// While an ack is awaited, this call sends nothing but clears the flag, so the next
			// call can send again.
			if (iAwaitingAck)
			{
				// Do not send if already busy
				iLogger.Log("SendNext busy");
				iAwaitingAck = false;
				return;
			}

			ExternalCardTransaction transactionToSend = null;

			// A sent record resets the choice, so the pick is the first unsent transaction that
			// ShouldSend after the last sent one. Example: sent A, unsent B, sent C, unsent E
			// gives E, since C clears B.
			foreach (ExternalCardTransaction transaction in iAllTransactions)
			{
				if (transaction.SentToBase)
				{
					// Previous one sent, only a later unsent one is wanted
					transactionToSend = null;
					continue;
				}

				if (transactionToSend != null)
				{
					// Transaction to send already found
					continue;
				}

				if (transaction.ShouldSend())
				{
					transactionToSend = transaction;
				}
			}

			// Send it
			if ((transactionToSend != null) && (transactionToSend.InProgress == false))
			{
				byte[] data = transactionToSend.ToBytes(false);
				LogTransaction("Sending", transactionToSend);

				TaxiDataSource.Current.TransmitMessage(Globals.MobileToBaseMessage.Payment, true, false, data, Configuration.Current.AckRetry.MessageRetries, MessageSource.ChipAndPin);
				iTransactionBeingSent = transactionToSend;
				iAwaitingAck = true;
			}
		}

		public void OnTransactionAck()
		{
			// An ack with nothing pending only clears the waiting flag; otherwise the transaction
			// is marked sent, saved again and the table refreshed.
			if (iTransactionBeingSent != null)
			{
				LogTransaction("Got ack for", iTransactionBeingSent);
				iTransactionBeingSent.SentToBase = true;
				TaxiDataSource.Current.StorageDatabase.ExternalCardTransactions.Add(iTransactionBeingSent);
				iTransactionBeingSent = null;
				Update();
			}

			iAwaitingAck = false;
		}

		#region Base class overrides

		/// <summary>
		/// Returns the item referenced by this position index.
		/// </summary>
		public new ExternalCardTransaction this[int pos]
		{
			get { return (ExternalCardTransaction)base[pos]; }
		}

		public new ExternalCardTransaction SelectedItem
		{
			get { return (ExternalCardTransaction)base.SelectedItem; }
		}

		public new ExternalCardTransaction MoveSelectedTop()
		{
			return (ExternalCardTransaction)base.MoveSelectedTop();
		}

		public new ExternalCardTransaction MoveSelectedUp()
		{
			return (ExternalCardTransaction)base.MoveSelectedUp();
		}

		public new ExternalCardTransaction MoveSelectedDown()
		{
			return (ExternalCardTransaction)base.MoveSelectedDown();
		}

		public new ExternalCardTransaction MoveSelectedBottom()
		{
			return (ExternalCardTransaction)base.MoveSelectedBottom();
		}

		private void LogTransaction(string aAction, ExternalCardTransaction aTransaction)
		{
			iLogger.Log("{0} transaction RN={1} subtotal={2} status={3} sent={4}",
				aAction, aTransaction.ReceiptNumber, aTransaction.Subtotal, aTransaction.Status, aTransaction.SentToBase);
		}

		#endregion
	}
}
