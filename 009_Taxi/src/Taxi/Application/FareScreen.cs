/*
 * Popup that edits the shared fare information. Pressing OK sends the fare, except while a
 * required signature is missing; the signature row opens a signature screen instead of a keypad. A
 * print button is added only when receipt printing is enabled, and its visibility follows printer
 * availability events. Leaving resumes the meter when the fare calculator is in use.
 */
using Zaltelio.Locales;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Fare;
using Zaltelio.Taxi.Data.GenericList;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Application
{
    /// <summary>
    /// The Fare Screen
    /// </summary>
    class FareScreen : EditableListDataPopUp
    {
        private GraphicButton iPrintButton;
        private SideBar iDynamicSideBar;


        /// <summary>
        /// Constructor
        /// </summary>
        public FareScreen()
            : base("FareScreen", "FareScreen.Title")
        {
            // Edits the shared fare information directly, not a copy.
            base.DataSource = TaxiDataSource.Current.FareInformation;

            // The event can arrive before or without the print button being created, hence the
            // null check in OnPrinterChanged.
            TaxiDataSource.Current.PrinterChanged += OnPrinterChanged;
        }

        /// <summary>
        /// Leave screen
        /// </summary>
        public override void OnLeaveScreen()
        {
            // The meter is resumed only when the fare calculator is in use.
            if (Configuration.Current.Meter.UsingFareCalculator)
            {
                TaxiDataSource.Current.MeterData.ResumeMeter();
            }
            base.OnLeaveScreen();
        }

        /// <summary>
        /// Add our buttons to the sidebar
        /// </summary>
        /// <param name="aUseScrollTopAndBottom"></param>
        /// <param name="aSideBar1"></param>
        /// <param name="aSideBar2"></param>
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom,
                                                 SideBar aSideBar1,
                                                 SideBar aSideBar2)
        {
            base.AddSidebarButtons(aUseScrollTopAndBottom, aSideBar1, aSideBar2);
            
            // The sidebar is remembered so it can be laid out again when printer availability
            // changes.
            if (TaxiDataSource.Current.ReceiptPrintingEnabled)
            {
                this.iDynamicSideBar = aSideBar1;
                this.iPrintButton = aSideBar1.AddGraphicButton("PrintButton", OnPrintButtonClicked);
                // Hidden when no printer is available, and shown later by OnPrinterChanged.
                iPrintButton.Visible = TaxiDataSource.Current.PrinterAvailable;
            }
        }

        /// <summary>
        /// Send fare info
        /// </summary>
        protected override void OkClicked()
        {
            //We need to check the signature option (only applies to cash).
            if (Configuration.Current.Job.SignatureMode &&
                TaxiDataSource.Current.FareInformation.SignatureRequired)
            {
                // Returns without sending or closing, so the popup stays open until the signature
                // is no longer required.
                return;
            }

           // The fare is sent before the base OK handling runs.
           TaxiDataSource.Current.SendFare();
            
            base.OkClicked();            
        }

        /// <summary>
        /// Edit row
        /// </summary>
        /// <param name="aRow"></param>
        protected override void EditRow(GenericDataRow aRow)
        {
            //For signature - instead of using keypad view signature.
            if (aRow.NumericEntryValue.UntranslatedTitle == "FareTitle.EditSignature")
            {
                // The signature row is found by its untranslated title; it opens the signature
                // screen only when a signature is required, and otherwise does nothing.
                if (TaxiDataSource.Current.FareInformation.SignatureRequired)
                {
                    TaxiDataSource.Current.WindowManager.PopUp("SignatureScreen");
                }
            }
            else
            {
                // Every other row is edited on the numeric entry screen, passing
                // ValueEntryAction.ClearSignature.
                MainForm.Instance.PopUpNumericEntryScreen(aRow.NumericEntryValue, ValueEntryAction.ClearSignature, true);
            }
        }

        /// <summary>
        /// Print button clicked
        /// </summary>
        private void OnPrintButtonClicked()
        {
            FareDataSource fDs = TaxiDataSource.Current.FareInformation;
            // Prints from the current distance, waiting time, fare and extras, passing false as
            // the last argument.
            TaxiDataSource.Current.PrintReceipt(fDs.Distance, fDs.WaitingTime, fDs.Fare, fDs.Extras, false);
        }

        /// <summary>
        /// Printer changed
        /// </summary>
        /// <param name="aPrinterAvailable"></param>
        private void OnPrinterChanged(bool aPrinterAvailable)
        {
            if (this.iPrintButton != null)
            {
                this.iPrintButton.Visible = aPrinterAvailable;
                // Lays out the sidebar again so its buttons are repositioned after the visibility
                // change.
                this.iDynamicSideBar.LayoutControls();
            }
        }
    }
}
