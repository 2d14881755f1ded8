/*
 * Lets the user pick one of three radio preset modes and store it in the current configuration.
 * The list holds fixed rows 1 to 3. On entry, the saved preset is selected. Save writes the
 * selected position as the preset, stores the parameters and goes back.
 */
using System;

using Zaltelio;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.User;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	///    This screen allows the device to be configured to handle different types of radio network.
	/// </summary>
	internal class RadioTypeScreen : BaseListScreen
	{
		private RadioTypeDataSource iRadioTypeDataSource;
		
		public RadioTypeScreen() : base("RadioTypeScreen", "WindowHierarchy.RadioType")
		{
			BaseInitialise(false /*aShowList*/);
			
			iRadioTypeDataSource = new RadioTypeDataSource();
			
			// Rows are built with 1, 2 and 3, so list position p matches the preset value p + 1
			// written on save.
			for (int i = 1; i <= 3; i++)
			{
				iRadioTypeDataSource.Add(new RadioTypeDataRow(i));
			}
			
			this.iListView.DataSource = iRadioTypeDataSource;
		}
		
		public override void OnEnterScreen()
		{
			// The selection is synced from the configuration before base entry handling, so the
			// stored mode is highlighted whenever the screen is entered.
			iRadioTypeDataSource.SelectPreset(Configuration.Current.Radio.DcpPresetMode);
			
			base.OnEnterScreen();
		}
		
		#region Protected Methods

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar leftBar = GetSideBar(1);
			leftBar.AddGraphicButton("SaveButton", new OnButtonClickedDelegate(OnSaveButtonClicked));
			leftBar.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));
		}
		
		protected override ListView CreateList()
		{
			ListView list = new ListView();
		
			list.Header.Columns.Add("RadioTypesList.Header.Type", 60, Alignment.MiddleLeft);
			list.Header.Columns.Add("RadioTypesList.Header.Tx", 20, Alignment.MiddleLeft);
			list.Header.Columns.Add("RadioTypesList.Header.Rx", 20, Alignment.MiddleLeft);
			
			return list;
		}

		#endregion
		
		private void OnSaveButtonClicked()
		{
			int cursorPos = iRadioTypeDataSource.SelectedItemPos;
			
			// With no row selected (a negative position), Save does nothing and the screen stays
			// open.
			if (cursorPos >= 0)
			{
				// Preset modes run from 1 upwards, whereas the cursor position is 0-based.
				Configuration.Current.Radio.DcpPresetMode = (byte)(cursorPos + 1);
				
				// Only the DCP preset mode is changed here, but the whole current configuration is
				// saved.
				Zaltelio.Taxi.Data.TaxiDataSource.Current.SaveParameters(Configuration.Current);
				
				OnBackButtonClicked();
			}
		}
	}
}
