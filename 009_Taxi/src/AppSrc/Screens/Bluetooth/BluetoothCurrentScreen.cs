/*
 * Lists the Bluetooth devices currently running, as Type, Name and Address, and lets the driver
 * remove the selected one. The rows live in a data source owned by this screen, which UpdateInfo
 * clears and rebuilds from the shared TaxiDataSource. This happens each time the screen is brought
 * to front and after each removal. When no device is running, a single translated placeholder row
 * is shown instead, so the list is never empty.
 */
using System.Collections.Generic;
using Zaltelio.Core.Bluetooth;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    internal class BluetoothCurrentScreen : BaseListScreen
    {
        #region Member Variables
        /// <summary>
        /// Holds the rows owned by this screen. It is not registered with the list view, so after
        /// changing it the list is redrawn explicitly.
        /// </summary>
        TableDataSource<BluetoothDevice>    iDataSource = new TableDataSource<BluetoothDevice>();
        #endregion
            
        public BluetoothCurrentScreen() : base("BluetoothCurrentScreen", "BluetoothCurrentScreen.Title")
        {
            BaseInitialise(false);
            iListView.DataSource = iDataSource;
        }

        #region Overridables - Window Events
        /******************************************************************/
        public override void OnBroughtToFront()
        {
            // The rows are rebuilt before the base call, so each visit shows the devices as they
            // are now and not as they were on the last visit.
            UpdateInfo();
            base.OnBroughtToFront();
        }
        /******************************************************************/
        #endregion

        #region Overrides
        /******************************************************************/
        /// <summary>
        /// Creates the list of current Bluetooth devices.
        /// </summary>
        /******************************************************************/
        protected override ListView CreateList()
        {
            ListView lList = new ListView();
            lList.Header.Columns.Add("CurrentBluetoothInfo.Type", 15, Alignment.Left);
            lList.Header.Columns.Add("CurrentBluetoothInfo.Name", 55, Alignment.Left);
            lList.Header.Columns.Add("CurrentBluetoothInfo.Address", 30, Alignment.Left);

            // Rows are at least one and a half icons tall, using integer maths. For example, an
            // icon size of 32 gives 48, and 25 gives 37.
            lList.MinimumRowHeight = Device.Current.ScreenLogistics.ListIconSize * 3 / 2;
            return lList;
        }
        /******************************************************************/
        /// Setup the sidebar on the left hand side of the screen
        /******************************************************************/
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar lSideBars1 = GetSideBar(1);
            lSideBars1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            // The Cancel graphic serves as the remove button for the selected device.
            lSideBars1.AddGraphicButton("CancelButton", OnRemoveButtonClicked);
        }
        /******************************************************************/
        #endregion

        #region Button events
        private void OnRemoveButtonClicked()
        {
            BluetoothDevice lSelected = iDataSource.SelectedItem;
            if (lSelected != null)
            {
                // Only a selected entry that passes IsValid is acted on. Removal goes by device
                // type, then the rows are rebuilt and the list view is redrawn.
                if (lSelected.IsValid())
                {
                    TaxiDataSource.Current.RemoveBluetoothDevice(lSelected.Type);
                    UpdateInfo();
                    iListView.Refresh();
                }
            }
        }
        #endregion

        #region Helper Methods
        private void UpdateInfo()
        {
            iDataSource.Clear();
            // The devices are copied into a new list first, so the loop walks a snapshot.
            List<BluetoothThread> lDevices = new List<BluetoothThread>(TaxiDataSource.Current.GetCurrentBluetoothDevices());
            foreach (BluetoothThread device in lDevices)
            {
                // Threads that have not started are left out of the list.
                if (device.Started == true)
                {
                    iDataSource.Add( new BluetoothDevice(device));                   
                }
            }

            // When no started device was found, one row is added with the translated no-device
            // text, an empty address and type None.
            if (iDataSource.Count == 0)
            {
                iDataSource.Add(new BluetoothDevice(
                    Locales.Locale.Current.Translations["CurrentBluetoothInfo.NoDevice"],
                    string.Empty,
                    BluetoothPort.BluetoothDeviceType.None));
            }
        }
        #endregion
    }
}
