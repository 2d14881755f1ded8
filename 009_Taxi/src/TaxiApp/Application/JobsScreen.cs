/*
 * Lists the job history in a wrapped two-column list with buttons to view the current job and,
 * when the job actions feature is available, to configure job actions. The constructor binds the
 * list to the history source and subscribes to meter on/off events. When the meter's
 * DoNotHideWhenHired setting is on and a meter is present, those events disable the configure
 * button while the meter is on and re-enable it when it goes off.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.Application
{
	class JobsScreen : BaseListScreen
	{
		/// <summary>
		/// Stays null when the job actions feature is unavailable, which is why the meter handler
		/// checks it.
		/// </summary>
		GraphicButton iConfigureButton;

		public JobsScreen()
			: base("JobsScreen", "WindowHierarchy.Jobs")
		{
			BaseInitialise(true);

			// Bind up the data source for the main list
			iListView.DataSource = TaxiDataSource.Current.JobHistory;
			TaxiDataSource.Current.JobHistory.RegisterInterface(iListView);
			TaxiDataSource.Current.MeterData.MeterOnOff += MeterData_MeterOnOff;
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sideBar = GetSideBar(1);

			sideBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			sideBar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);

			// Set for specific features
			if (Configuration.Current.Misc.IsFeatureAvailable(Feature.JobActions))
				iConfigureButton = sideBar.AddGraphicButton("JobsScreen.ConfigureButton", OnConfigureButtonClicked);

			// With scroll top/bottom in use, View goes on the first sidebar. Otherwise it goes on
			// the second.
			if (aUseScrollTopAndBottom)
			{
				sideBar.AddGraphicButton("ViewButton", OnViewButtonClicked);
			}
			else
			{
				SideBar secondSidebar = GetSideBar(2);
				secondSidebar.AddGraphicButton("ViewButton", OnViewButtonClicked);
			}
		}

		protected override Zaltelio.UI.Controls.ListView CreateList()
		{
			Zaltelio.UI.Controls.ListView list = new Zaltelio.UI.Controls.ListView();
			list.TextWrappingMode = Zaltelio.UI.Drawing.Painting.Wrapping.Enabled;
			list.Header.Columns.Add("JobsList.Header.Time", 25, Painting.Alignment.Left);
			list.Header.Columns.Add("JobsList.Header.Pickup", 75, Painting.Alignment.Left);
			return list;
		}

		private void OnConfigureButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("ConfigJobActionsScreen");
		}

		void OnViewButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("CurrentJobScreen");
		}

		void MeterData_MeterOnOff(bool aMeterOn)
		{
			if (aMeterOn)
			{
				// Both branches test the same three conditions. If any of them fails, the button's
				// enabled state is left unchanged.
				if (Configuration.Current.Meter.DoNotHideWhenHired && (GetMeter() != null) && (iConfigureButton != null))
				{
					iConfigureButton.Enabled = false;
				}
			}
			else
			{
				if (Configuration.Current.Meter.DoNotHideWhenHired && (GetMeter() != null) && (iConfigureButton != null))
				{
					iConfigureButton.Enabled = true;
				}			
			}
		}
	}
}
