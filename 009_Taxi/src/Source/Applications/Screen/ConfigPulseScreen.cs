/*
 * List screen over the shared pulse calibration data, with a viewing mode and a configuring mode
 * switched by SetViewingMode. Entering the screen always starts in viewing mode, which reloads the
 * stored calibration. Configure swaps the Back and Configure buttons for Save and Cancel. Edit
 * acts on the selected row, and the pulse count row can only be edited while configuring.
 */
using Zaltelio.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data.PulseCalibration;

namespace Zaltelio.Taxi.Application
{
	class ConfigPulseScreen : BaseListScreen
	{
		private const string TitleViewing = "ConfigPulseScreen.TitleViewing";
		private const string TitleConfiguring = "ConfigPulseScreen.TitleConfiguring";

		// Viewing Buttons
		GraphicButton iBackButton;
		GraphicButton iConfigureButton;

		// Configuring Buttons
		GraphicButton iSaveButton;
		GraphicButton iCancelButton;

		public ConfigPulseScreen()
			: base("ConfigPulseScreen", TitleViewing)
		{
			BaseInitialise(false);

			iListView.DataSource = TaxiDataSource.Current.PulseCalibration;
			TaxiDataSource.Current.PulseCalibration.RegisterInterface(iListView);
		}

		public override void OnEnterScreen()
		{
			SetViewingMode(true);
		}

		/// <summary>
		/// All four mode buttons go on the first sidebar, and SetViewingMode hides one pair. Edit
		/// joins them when aUseScrollTopAndBottom is true and otherwise sits on the second sidebar.
		/// </summary>
		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sideBar1 = GetSideBar(1);
			SideBar sideBar2 = GetSideBar(2);

			iBackButton = sideBar1.AddGraphicButton("MiniBackButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			iConfigureButton = sideBar1.AddGraphicButton("SettingsButton", new OnButtonClickedDelegate(OnConfigureButtonClicked));
			iSaveButton = sideBar1.AddGraphicButton("SaveButton", new OnButtonClickedDelegate(OnSaveButtonClicked));
			// Cancel reuses the back handler, so it leaves without calling SavePulseCalibration.
			iCancelButton = sideBar1.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));

			if (aUseScrollTopAndBottom)
			{
				sideBar1.AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
			}
			else
			{
				sideBar2.AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
			}	
		}

		protected override ListView CreateList()
		{
			ListView list = new ListView();
			// A name column and a value column, whose widths of 65 and 35 add up to 100.
			list.Header.Columns.Add("PulseValuesList.Header.Name", 65, Alignment.MiddleLeft);
			list.Header.Columns.Add("PulseValuesList.Header.Value", 35, Alignment.MiddleLeft);
			return list;
		}

		private void SetViewingMode(bool aViewing)
		{
			// The flag is stored on the data source, where OnEditButtonClicked reads it to decide
			// whether the pulse count row may be edited.
			TaxiDataSource.Current.PulseCalibration.ViewingMode = aViewing;

			if (aViewing)
			{
				// Refetch the values from file in case they have changed since we were last in view mode
				TaxiDataSource.Current.PulseCalibration.ViewPulsesPerMetre = TaxiDataSource.Current.LoadPulseCalibration();
			}

			Title = aViewing ? TitleViewing : TitleConfiguring;
			// The window title is pushed only while the screen is visible; otherwise only Title is
			// set.
			if (Visible)
			{
				TaxiDataSource.Current.WindowManager.SetWindowTitle(Title, true);
			}
			
			iBackButton.Visible = aViewing;
			iConfigureButton.Visible = aViewing;
			iSaveButton.Visible = !aViewing;
			iCancelButton.Visible = !aViewing;
			SideBar sideBar1 = GetSideBar(1);
			sideBar1.LayoutControls();
			sideBar1.Invalidate();
		}

		private void OnConfigureButtonClicked()
		{
			SetViewingMode(false);
		}

		private void OnSaveButtonClicked()
		{
			// On a false result the screen stays open in configuring mode.
			if (TaxiDataSource.Current.SavePulseCalibration())
			{
				OnBackButtonClicked();
			}
		}

		private void OnEditButtonClicked()
		{
			PulseCalibrationDataRow row = TaxiDataSource.Current.PulseCalibration.SelectedItem;
			if (row != null)
			{
				// Distance opens integer numeric entry and DistanceUnits opens its own screen in
				// either mode. Any other id does nothing.
				switch (row.Id)
				{
				case PulseCalibrationDataSource.PulseDataIdentifier.PulseCount:
					if (!TaxiDataSource.Current.PulseCalibration.ViewingMode)
					{
						TaxiDataSource.Current.WindowManager.BringToFront("ConfigPulseCountScreen", true);
					}
					break;
				case PulseCalibrationDataSource.PulseDataIdentifier.Distance:
					MainForm.Instance.PopUpNumericEntryScreen("ConfigPulseDistanceScreen.Title", string.Empty, Zaltelio.Core.Text.FormatType.Integer, Zaltelio.Taxi.Data.ValueEntryAction.PulseDistance, false);
					break;
				case PulseCalibrationDataSource.PulseDataIdentifier.DistanceUnits:
					TaxiDataSource.Current.WindowManager.BringToFront("DistanceUnitsScreen", true);
					break;
				default:
					break;
				}
			}
		}
	}
}
