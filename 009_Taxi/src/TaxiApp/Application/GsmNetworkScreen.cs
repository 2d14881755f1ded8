/*
 * Lets the user pick a GSM network for one SIM slot and save its APN and credentials into the comm
 * configuration. The constructor creates and loads a private network source. SetSimCard records
 * the slot and preselects the network that matches that slot's stored settings. Save writes
 * settings from the selected row to the same slot, persists the configuration and then leaves as
 * Back does.
 */
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.Application
{
	class GsmNetworkScreen : BaseListScreen
	{
		Data.User.GsmNetworkDataSource iDataSource;
		/// <summary>
		/// Stays 0 until SetSimCard is called, so a save before that writes to slot 0.
		/// </summary>
		int iSimIndex;

		public GsmNetworkScreen() : base("GsmNetworkScreen", "GsmNetworkScreen.Title")
		{
			BaseInitialise(false);

			iDataSource = new Data.User.GsmNetworkDataSource();
			iDataSource.Load();
			iListView.DataSource = iDataSource;
			iDataSource.RegisterInterface(iListView);
		}

		public void SetSimCard(int aSimIndex)
		{
			iSimIndex = aSimIndex;
			// When hidden, the title is set later by OnBroughtToFront instead.
			if( Visible )
			{
				SetTitle();
			}

			SimSettings settings = Configuration.Current.Comm.GetSimSettings(aSimIndex);
			iDataSource.SelectNetwork( settings.Apn,
									   settings.UsernameRaw,
									   settings.PasswordRaw );
		}

		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			SetTitle();
		}

		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar sidebar = GetSideBar(1);

			sidebar.AddGraphicButton("SaveButton", OnSaveButtonClicked);
			sidebar.AddGraphicButton("CancelButton", OnBackButtonClicked);
		}

		protected override Zaltelio.UI.Controls.ListView CreateList()
		{
			Zaltelio.UI.Controls.ListView list = new Zaltelio.UI.Controls.ListView();
			list.Header.Columns.Add("GsmNetworkList.Header.Country", 50, Painting.Alignment.Left);
			list.Header.Columns.Add("GsmNetworkList.Header.Network", 50, Painting.Alignment.Left);
			return list;
		}

		void SetTitle()
		{
			string windowTitle = "GsmNetworkScreen.Title";
			// Slot 0 gets the primary title only on devices with more than one SIM, and slot 1
			// gets the backup title. Any other index, or slot 0 on a single-SIM device, keeps the
			// generic title.
			switch( iSimIndex )
			{
				case 0:
					if( Device.Current.NumberOfSimCards() > 1 )
						windowTitle = "GsmNetworkScreen.PrimaryTitle";
					break;

				case 1:
					windowTitle = "GsmNetworkScreen.BackupTitle";
					break;
			}
			TaxiDataSource.Current.WindowManager.SetWindowTitle(windowTitle, true);
		}

		void OnSaveButtonClicked()
		{
			Configuration configuration = Configuration.Current;
			Data.User.GsmNetworkDataRow network = iDataSource.GetSelectedNetwork();
			// With no network selected, Save does nothing and the screen stays open.
			if( network != null )
			{
				SimSettings settings = new SimSettings( network.Apn,
														network.Username,
														network.Password,
														string.Empty );
				configuration.Comm.SetSimSettings( iSimIndex, settings );
				TaxiDataSource.Current.SaveParameters(configuration);
				OnBackButtonClicked();
			}
		}
	}
}
