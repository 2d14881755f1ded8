/*
 * List pop-up whose sidebar Edit button opens numeric entry for the selected row of a bound
 * GenericDataSource. Each selection change enables the button only for an editable row. Subclasses
 * set DataSource and may override IsEditable and EditRow.
 */
using Zaltelio.Taxi.Data.GenericList;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.UI.Controls;

namespace Zaltelio.Taxi.Application
{
	class EditableListDataPopUp : BaseListPopup
	{
		private GenericDataSource iDataSource;
		private GraphicButton iEditButton;

		public EditableListDataPopUp(string aName, string aTitle)
			: base(aName, aTitle)
		{
			BaseInitialise();

			iList.SelectionChanged += new ListView.SelectionChangedDelegate(OnSelectionChanged);
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom, SideBar aSideBar1, SideBar aSideBar2)
		{
			iEditButton = aSideBar1.AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
		}

		protected override ListView CreateList()
		{
			GenericEditableList list = new GenericEditableList();
			return list;
		}

		/// <summary>
		/// Setting this binds the list to the source and then clears every interface registered on
		/// the source before adding this list, so only iList gets its notifications. A null value
		/// throws at UnregisterAllInterfaces.
		/// </summary>
		protected GenericDataSource DataSource
		{
			get
			{
				return iDataSource;
			}

			set
			{
				iDataSource = value;
				iList.DataSource = iDataSource;

				iDataSource.UnregisterAllInterfaces();
				iDataSource.RegisterInterface(iList);
			}
		}

		protected virtual bool IsEditable(GenericDataRow aRow)
		{
			return aRow != null && aRow.NumericEntryValue != null;
		}

		protected virtual void EditRow(GenericDataRow aRow)
		{
			MainForm.Instance.PopUpNumericEntryScreen(aRow.NumericEntryValue, Zaltelio.Taxi.Data.ValueEntryAction.None, true);
		}

		private void OnEditButtonClicked()
		{
			// The row is checked again on click, because the button state only reflects the last
			// selection change.
			GenericDataRow row = iDataSource.SelectedItem;
			if (IsEditable(row))
			{
				EditRow(row);
			}
		}

		private void OnSelectionChanged()
		{
			GenericDataRow row = iDataSource.SelectedItem;
			iEditButton.Enabled = IsEditable(row);
			iEditButton.Invalidate();
		}
	}
}
