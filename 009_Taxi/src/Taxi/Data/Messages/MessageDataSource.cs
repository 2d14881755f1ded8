using System;
using System.Collections.Generic;

using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Messages
{
	/// <summary>
	/// All rows stay in the base iData. Count, the indexer, GetAt and selection positions refer
	/// only to the rows whose Type matches iFilter, and None shows every row.
	/// </summary>
	public class MessageDataSource : TableDataSource
	{
		private MessageDataRow.MessageType iFilter = MessageDataRow.MessageType.None;
		List<MessageDataRow> iFilteredData = new List<MessageDataRow>	();
		
		public MessageDataSource ()
		{
			UpdateFilteredList ();
		}
		
		public void SetFilter (MessageDataRow.MessageType aFilter)
		{
			iFilter = aFilter;
			// The selection is cleared on every filter change, so no row hidden by the new filter
			// stays selected.
			if (SelectedItem != null) {
				SelectedItem.Selected = false;
			}
			
			UpdateFilteredList ();
		}
		
		/// <summary>
		/// Indexer (because base class is using GetAt (abstract) this is the a hack)
		/// </summary>
		/// <param name="pos">Position</param>
		public override TableDataRow this [int pos] {
			get {
				// Throws for an out-of-range position, whereas GetAt returns null.
				return iFilteredData [pos];
			}
		}

		/// <summary>
		/// Selected item
		/// </summary>
		/// <value>Null if non selected</value>
		public new MessageDataRow SelectedItem {
			get {
				return (MessageDataRow)base.SelectedItem;
			}
		}

		public override int Count {
			get {
				return iFilteredData.Count;
			}
		}

		public override int SelectedItemPos {
			get {
				return GetSelectedItemPos ();
			}
		}

		// Move the pointed item
		public new MessageDataRow MoveSelectedTop ()
		{
			return (MessageDataRow)base.MoveSelectedTop ();
		}
		
		public new MessageDataRow MoveSelectedUp ()
		{
			return (MessageDataRow)base.MoveSelectedUp ();
		}
		
		public new MessageDataRow MoveSelectedDown ()
		{
			return (MessageDataRow)base.MoveSelectedDown ();
		}
		
		public new MessageDataRow MoveSelectedBottom ()
		{
			return (MessageDataRow)base.MoveSelectedBottom ();
		}

		//// <summary>
		/// Add a item to the Array
		/// </summary>
		/// <param name="data">Table data row contain the data</param>
		public override void Add (TableDataRow row)
		{
			// Every mutator rebuilds the filtered list so that filtered positions stay in step
			// with iData. Any new mutator must do the same.
			base.Add (row);
			UpdateFilteredList ();
		}

		/// <summary>
		/// Inserts the data at the specifed point in the array
		/// </summary>
		/// <param name="aIndex">Position in the array to insert data</param>
		/// <param name="aRow">Table data row contain the data</param>
		public override void Insert (int aIndex, TableDataRow aRow)
		{
			base.Insert (aIndex, aRow);
			UpdateFilteredList ();
		}

		/// <summary>
		/// Remove the entry at position (if possible)
		/// </summary>
		/// <returns>True - removed the item, False - unable to remove the item</returns>
		public override bool RemoveAt (int pos)
		{
			bool res = base.RemoveAt (pos);
			UpdateFilteredList ();

			return res;
		}

		/// <summary>
		/// Removes up to a maximum number of items from the end of the array.
		/// Does nothing if there are already less items than the maximum.
		/// </summary>
		public override void Truncate (int aMaxCount)
		{
			base.Truncate (aMaxCount);
			UpdateFilteredList ();
		}

		//// <summary>
		/// Select item in the array
		/// </summary>
		/// <param name="pos">Position to select / deselect</param>
		/// <param name="selected">True - selected, False - deselected</param>
		/// <returns>True - selected item, False - unable to select the item</returns>
		public override bool SelectItem (int pos, bool selected)
		{
			// pos is a filtered position. An out-of-range pos throws from the indexer rather than
			// returning false.
			var data = this [pos];
			if (data != null) {
				data.Selected = selected;
				
				return true;
			}

			return false;
		}

		/// <summary>
		/// Full rebuild on each call. The foreach cast requires every row in iData to be a
		/// MessageDataRow. base.Update runs only after the list is complete.
		/// </summary>
		private void UpdateFilteredList ()
		{
			iFilteredData.Clear ();
			if (iFilter == MessageDataRow.MessageType.None) {
				foreach (MessageDataRow message in iData) {
					iFilteredData.Add (message);
				}
			} else {
				foreach (MessageDataRow message in iData) {
					if (message.Type == iFilter) {
						iFilteredData.Add (message);
					}
				}
			}
			
			base.Update ();
		}

		// No need to be public
		protected override TableDataRow GetAt (int pos)
		{
			if (pos >= 0 && pos < iFilteredData.Count) {
				return iFilteredData [pos];
			}

			return null;
		}
		
		// Get loca selected item pos
		protected override int GetSelectedItemPos ()
		{
			// Returns the first selected row among the visible ones, or -1 if none is selected.
			for (int index = 0; index < iFilteredData.Count; index++) {
				var item = iFilteredData [index];
				if (item != null && item.Selected) {
					return index;
				}
			}

			return -1;
		}
	}
}
