using System;
using System.Collections.Generic;

using Zaltelio.UI.Drawing;
using Zaltelio.UI.Controls;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// Collection of Tabs.
	/// </summary>
	public class TabCollection
	{
		// Attributes.
		private Tabs iOwnerTabs;
		private List<Tab> iData;

		/// <summary>
		/// [Read only] Item count.
		/// </summary>
		public int Count
		{
			get
			{
				return iData.Count;
			}
		}

		/// <summary>
		/// [Read only] Individual item indexer.
		/// 
		/// Returs null on error.
		/// </summary>
		public Tab this[int pos]
		{
			get
			{
				// Out-of-range positions give null rather than throwing, so callers must check.
				if (pos >= 0 && pos < iData.Count)
					return iData[pos];
				else
					return null;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="owner">Tabs control owning the collection.</param>
		public TabCollection(Tabs owner)
		{
            iOwnerTabs = owner;
			iData = new List<Tab>();
		}

		/// <summary>
		/// Add a tab.
		/// </summary>
		public Tab Add(Control aTabControl, String aText, Boolean aTranslateText, Boolean aSelected)
		{
			// Existing tabs are not deselected. Adding a second selected tab leaves two, and
			// GetSelectedItemPos reports the first.
			Tab tab = new Tab(iOwnerTabs, aTabControl, aText, aTranslateText, Painting.Alignment.Left, aSelected);
			iData.Add(tab);
			return tab;
		}

		/// <summary>
		/// Clear all tabs.
		/// </summary>
		public void Clear()
		{
			iData.Clear();
		}

		/// <summary>
		/// Remove tab.
		/// </summary>
		public void Remove(int index)
		{
			// Out-of-range indexes are ignored.
			if (index >= 0 && index < iData.Count)
				iData.RemoveAt(index);
		}

		/// <summary>
		/// Returns the position of the currently selected item.
		/// </summary>
		/// <returns>-1 if no item selected.</returns>
		public int GetSelectedItemPos()
		{
			for (int i = 0; i < iData.Count; i++)
			{
				Tab tab = iData[i];
				if (tab != null && tab.Selected)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Gets the position of the next tab after the currently selected one.
		/// </summary>
		/// <returns></returns>
		public int GetNextItemPos()
		{
			// Wraps from the last tab to 0. With none selected it returns 0, and it returns -1
			// only when empty.
			for (int i = 0; i < iData.Count; i++)
			{
				Tab tab = iData[i];
				if (tab != null && tab.Selected)
				{
					if (i + 1 < iData.Count)
						return i + 1;
					else
						return 0;
				}
			}

			if (iData.Count > 0)
				return 0;
			else
				return -1;
		}
	}
}
