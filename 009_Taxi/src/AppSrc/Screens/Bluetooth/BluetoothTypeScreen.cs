/*
 * Lists Bluetooth device types from the shared BluetoothTypes source in icon and type columns, and
 * runs a device test when Send is pressed. The list is registered with that source so it stays up
 * to date. Where the Send button goes depends on whether top and bottom scrolling is used.
 */
using Zaltelio.Data;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    internal class BluetoothTypeScreen : BaseListScreen
    {
        #region Constructor
        /**********************************************************/
        public BluetoothTypeScreen() : base("BluetoothTypeScreen", "BluetoothTypeScreen.Title") 
        {
            BaseInitialise(false);
            iListView.DataSource = TaxiDataSource.Current.BluetoothTypes;
            // Registering the list lets changes to BluetoothTypes reach this list view.
            TaxiDataSource.Current.BluetoothTypes.RegisterInterface(iListView);
        }
        /**********************************************************/
        #endregion
        
        #region Overrides - Create controls
        /**********************************************************/
        /// Setup the sidebar controls for this screen
        /**********************************************************/
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar lSideBars1 = GetSideBar(1);
            SideBar lSideBars2 = GetSideBar(2);

            lSideBars1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            // Send joins Back on the first sidebar when top and bottom scrolling is used, and goes
            // to the second sidebar otherwise.
            if (aUseScrollTopAndBottom == true)
            {
                lSideBars1.AddGraphicButton("SendButton", OnSelectButtonClicked);
            }
            else
            {
                lSideBars2.AddGraphicButton("SendButton", OnSelectButtonClicked);
            }
        }
        /**********************************************************/
        protected override ListView CreateList()
        {
            ListView lList = new ListView();
            // The icon and type widths add up to 100 (18 + 82).
            lList.Header.Columns.Add("BluetoothTypesList.Header.Icon", 18, Alignment.Left);
            lList.Header.Columns.Add("BluetoothTypesList.Header.Type", 82, Alignment.Left);
            return lList;
        }
        #endregion
        
        #region Button events - OnSelectButtonClicked
        /****************************************************************/
        /// <summary>
        /// Event listener for when the select button is clicked. 
        /// Tests the selected Bluetooth device.
        /// </summary>
        /****************************************************************/
        private void OnSelectButtonClicked()
        {
            TaxiDataSource lDataSource = TaxiDataSource.Current;
            // The test takes no arguments, so the device and type it uses come from the state held
            // in TaxiDataSource.
            lDataSource.RunBluetoothDeviceTest();
        }
        /****************************************************************/
        #endregion
    }
}
