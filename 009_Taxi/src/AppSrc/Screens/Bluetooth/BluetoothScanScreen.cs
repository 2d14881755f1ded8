/*
 * Lets the driver scan for Bluetooth devices and shows the results in a list bound to the shared
 * BluetoothDevices source. The scan button toggles between starting and stopping a scan, and
 * iScanning records which of the two it will do. During a scan the window title and button theme
 * change, and OnScanCompleted, wired to the data source's completion event, restores both. Other
 * buttons open the current-devices screen and the device type screen.
 */
using Zaltelio.Data;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.Core.Threading;
using Zaltelio.Core.Bluetooth;

namespace Zaltelio.Taxi.Application
{
    internal class BluetoothScanScreen : BaseListScreen
    {
        #region Fields
        private GraphicButton iScanButton;
        /// <summary>
        /// Set when a scan starts and cleared only in OnScanCompleted. After a stop request it
        /// therefore stays set until the data source reports completion.
        /// </summary>
        private bool        iScanning = false;
        #endregion
        
        #region Constructor
        /**************************************************************/
        public BluetoothScanScreen() 
            : base("BluetoothScanScreen", "BluetoothScanScreen.Title") 
        {
            BaseInitialise(false);
            iListView.DataSource = TaxiDataSource.Current.BluetoothDevices;
            // The list is registered with the shared source so results found during a scan are
            // pushed into it.
            TaxiDataSource.Current.BluetoothDevices.RegisterInterface(iListView);

            //Listen for when a scan in complete
            TaxiDataSource.Current.BluetoothScanComplete += new SimpleAction(OnScanCompleted);
        }
        /**************************************************************/
        #endregion

        #region OnScanCompleted Event
        /**************************************************************/
        /// <summary>
        /// Event listener for when a scan has completed.
        /// </summary>
        /**************************************************************/
        public void OnScanCompleted()
        {
            // Restores the idle title, puts the scan theme back on the button and clears the
            // scanning flag, whether the scan finished on its own or was stopped.
            TaxiDataSource.Current.WindowManager.SetWindowTitle("BluetoothScanScreen.Title", true);
            iScanButton.Theme = "BluetoothScanScreen.ScanButton";
            iScanButton.Refresh();
            iScanning = false;
        }
        /**************************************************************/
        #endregion

        #region Overrides - Create controls
        /***************************************************************/
        /// Setup the sidebar controls for this screen
        /***************************************************************/
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar lSideBars1 = GetSideBar(1);
            SideBar lSideBars2 = GetSideBar(2);

            lSideBars1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);

            // The returned button is kept so its theme can be switched between scan and cancel.
            iScanButton = lSideBars1.AddGraphicButton("BluetoothScanScreen.ScanButton", OnScanButtonClicked);
            lSideBars1.AddGraphicButton("BluetoothScanScreen.CurrentButton", OnCurrentButtonClicked);

            // Send goes on the first sidebar when top and bottom scrolling is used, and otherwise
            // on the second.
            if (aUseScrollTopAndBottom == true)
            {
                lSideBars1.AddGraphicButton("SendButton", OnSelectButtonClicked);
            }
            else
            {
                lSideBars2.AddGraphicButton("SendButton", OnSelectButtonClicked);
            }
        }
        /***************************************************************/
        /// Creates the list of Bluetooth devices found.
        /***************************************************************/
        protected override ListView CreateList()
        {
            ListView lList = new ListView();
            lList.Header.Columns.Add("BluetoothList.Header.Device", 100, Alignment.Left);
            return lList;
        }
        /***************************************************************/
        #endregion

        #region Buttons clicked events
        /***************************************************************/
        /// <summary>
        /// Event listener for when the scan button is clicked.
        /// Toggles between start and stopping a scan.
        /// </summary>
        /***************************************************************/
        private void OnScanButtonClicked()
        {
            if ( iScanning )
            {
                // Stopping only changes the title. The button stays on the Cancel theme and
                // iScanning stays true until OnScanCompleted runs.
                TaxiDataSource.Current.WindowManager.SetWindowTitle( "BluetoothScanScreen.Stopping", true );
                TaxiDataSource.Current.StopBluetoothScan( );
            }
            else
            {
                iScanButton.Theme   = "CancelButton";
                iScanButton.Refresh();
                iScanning = true;
                TaxiDataSource.Current.WindowManager.SetWindowTitle( "BluetoothScanScreen.Scanning", true );
                TaxiDataSource.Current.StartBluetoothScan( );
                // The list is scrolled back to the top so new results are seen from the start.
                iListView.ScrollStart();
            }
        }
        /***************************************************************/
        /// Event listener for when the current button is clicked.
        /// Opens the BluetoothCurrentScreen.
        /***************************************************************/
        private void OnCurrentButtonClicked()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("BluetoothCurrentScreen");
        }
        /***************************************************************/
        /// Event listener for when the select button is clicked.
        /// Opens the BluetoothTypeScreen for the selected BluetoothDevice.
        /***************************************************************/
        private void OnSelectButtonClicked()
        {
            // No selection is passed along here. The next screen works only from the shared
            // TaxiDataSource.
            TaxiDataSource.Current.WindowManager.BringToFront("BluetoothTypeScreen");
        }
        /***************************************************************/
        #endregion
    }
}
