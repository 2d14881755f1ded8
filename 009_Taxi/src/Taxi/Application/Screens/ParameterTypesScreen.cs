/*
 * Shows the parameter groups held in the current configuration as a one-column list and lets the
 * user save them or open the selected group for editing. The list is bound to the configuration
 * once, in the constructor. Its order is redone whenever the locale changes.
 */
using System;

using Zaltelio;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Parameters;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	///    This screen lists the groups of parameters available.
	/// </summary>
	internal class ParameterTypesScreen : BaseListScreen
	{
		/// <summary>
		/// Binds the list directly to the shared current configuration, so selection and edits act
		/// on that same object.
		/// </summary>
		public ParameterTypesScreen() : base("ParameterTypesScreen", "ParameterTypesScreen.Title")
		{
			BaseInitialise(false /*aShowList*/);
			
			iListView.DataSource = Configuration.Current;
		}
		
		protected override void OnLocaleChanged()
		{
			base.OnLocaleChanged();
			
			// No sort is attempted while no data source is attached.
			if (iListView.DataSource != null)
			{
				iListView.DataSource.Sort();
			}
		}
		
		#region Protected Methods

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar leftBar = GetSideBar(1);
			leftBar.AddGraphicButton("SaveButton", new OnButtonClickedDelegate(OnSaveButtonClicked));
			leftBar.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			
			// With scroll top and bottom in use, Edit joins Save and Cancel on side bar 1.
			// Otherwise it goes alone on side bar 2.
			if (aUseScrollTopAndBottom)
			{
				leftBar.AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
			}
			else
			{
				GetSideBar(2).AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
			}
		}
		
		protected override ListView CreateList()
		{
			ListView list = new ListView();
			
			list.Header.Columns.Add("ParameterTypesList.Header.Type", 100, Alignment.MiddleLeft);
			
			return list;
		}
		
		#endregion
		
		private void OnSaveButtonClicked()
		{
			// Saving comes before leaving the screen, so the configuration is stored before the
			// previous screen is shown again.
			TaxiDataSource.Current.SaveParameters(Configuration.Current);
			
			OnBackButtonClicked();
		}
		
		private void OnEditButtonClicked()
		{
			TaxiDataSource.Current.EditParameters(Configuration.Current.SelectedItem);
		}
	}
}
