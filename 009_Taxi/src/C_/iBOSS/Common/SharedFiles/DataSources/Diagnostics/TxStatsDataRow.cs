/*
 * Rows for the transmit statistics list. Each row carries its value type, a display key and an
 * integer count, and GetTableData turns these into a translated name column and a value column.
 * The attempt-ack subclass fixes its type to AcksForAttempt with an empty key, and builds its
 * label from a shared translation plus its attempt number.
 */
using System;

using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Diagnostics
{
	public class TxStatsDataRow : TableDataRow
	{
		private TxStatsDataSource.TxStatValueType iValueType;
		private string iDisplayName;
		private int iValue;

		public TxStatsDataSource.TxStatValueType ValueType
		{
			get { return iValueType; }
			set { iValueType = value; }
		}

		public string DisplayName
		{
			get { return iDisplayName; }
			set { iDisplayName = value; }
		}

		public int Value
		{
			get { return iValue; }
			set { iValue = value; }
		}

		public TxStatsDataRow(TxStatsDataSource.TxStatValueType aValueType, string aDisplayName, int aValue)
		{
			iValueType = aValueType;
			iDisplayName = aDisplayName;
			iValue = aValue;
		}

		public override TableDataRowColumnCollection GetTableData()
		{
			var columns = new TableDataRowColumnCollection();
			string name = Locale.Current.Translations[iDisplayName];

			columns.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.String));
			columns.Add(new TableDataRowColumn(iValue.ToString(), TableDataRowColumn.TableDataType.String));
			return columns;
		}
	}

	public class TxStatsAttemptAckDataRow : TxStatsDataRow
	{
		private int iAttemptNumber;

		public int AttemptNumber
		{
			get { return iAttemptNumber; }
			set { iAttemptNumber = value; }
		}

		/// <summary>
		/// The empty display key passed to the base is never looked up, because the override below
		/// builds the label itself.
		/// </summary>
		public TxStatsAttemptAckDataRow(int aAttemptNumber, int aValue) : 
			base(TxStatsDataSource.TxStatValueType.AcksForAttempt, String.Empty, aValue)
		{
			iAttemptNumber = aAttemptNumber;
		}

		public override TableDataRowColumnCollection GetTableData()
		{
			var columns = new TableDataRowColumnCollection();
			// For attempt 2 the name is the translated acks-for-attempt text, a space, then 2.
			string name = String.Format("{0} {1}", Locale.Current.Translations["TxStatsScreen.AcksForAttempt"], iAttemptNumber); 

			columns.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.String));
			columns.Add(new TableDataRowColumn(Value.ToString(), TableDataRowColumn.TableDataType.String));
			return columns;
		}
	}
}
