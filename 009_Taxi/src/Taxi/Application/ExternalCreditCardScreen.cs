/*
 * Shows an external card payment summary (fare, surcharge, total and driver callsign) in a list,
 * with a status label below it and sidebar buttons to send the payment and to print receipts.
 * SetAmount refills the list and checks for problems that block sending; if none is found, it sets
 * iShowHandlerStatus so the label follows the card handler's state, and OnHandlerStatusChanged
 * keeps it current. OnSendButtonClicked removes rows left by an earlier attempt, starts the
 * transaction and opens a progress popup. OnTransactionEnd closes that popup, turns the result
 * into a status and button states, and appends any gratuity. Leaving the screen ends the external
 * card transaction in the shared data source.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using Zaltelio.Devices;
using static Zaltelio.Devices.ExternalCardHandler;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.GenericList;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Core.Text;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// External credit card screen
	/// </summary>
    class ExternalCreditCardScreen : BaseTaxiScreen
    {
        /// <summary>
        /// Row position of the total, given the order in which SetAmount adds rows: 0 amount, 1
        /// surcharge, 2 total, 3 driver.
        /// </summary>
        private const int TotalIndex = 2;
        /// <summary>
        /// SetAmount adds four rows (0 to 3), so a gratuity row added by OnTransactionEnd lands at
        /// 4; OnSendButtonClicked removes every row from here on.
        /// </summary>
        private const int GratuityIndex = 4;

        private GenericDataSource iDataSource;
        private GenericEditableList iListView;
        private Label iStatusLabel;
        private GraphicButton iSendButton;
        private GraphicButton iPrintButton;
        /// <summary>
        /// True only when SetAmount found nothing blocking; OnTransactionEnd clears it so later
        /// handler changes cannot overwrite the transaction result.
        /// </summary>
        private bool iShowHandlerStatus;
        /// <summary>
        /// Read by ShowHandlerStatus when the handler is Ready, to pick an offline warning when
        /// there is no GPRS connection.
        /// </summary>
        private bool iWarnIfOffline;

        #region setup

        /// <summary>
        /// Constructor
        /// </summary>
        public ExternalCreditCardScreen()
            : base("ExternalCreditCardScreen",
                    "CreditCardScreen.Title")
        {
            // Initialise form
            InitializeComponent();

            // List
            iDataSource = new GenericDataSource();
            // The list draws the rows of this screen's own data source, which SetAmount and
            // OnTransactionEnd fill.
            iListView.DataSource = iDataSource;
            iDataSource.RegisterInterface(iListView);
        }

        /// <summary>
        /// Set the amounts to display
        /// </summary>
        /// <param name="aTransaction"></param>
        /// <param name="aWarnIfOffline"></param>
        public void SetAmount(ExternalCardTransaction aTransaction, bool aWarnIfOffline)
        {
            // Clearing first stops repeated calls from stacking rows, and keeps the fixed row
            // positions that TotalIndex and GratuityIndex depend on.
            iDataSource.Clear();

            // Add values
            AddMoneyRow("CreditCardScreen.Amount", aTransaction.Fare);
            AddMoneyRow("ExternalCreditCard.Surcharge", aTransaction.Surcharge);
            // The row titled Total shows the transaction's Subtotal value.
            AddMoneyRow("ExternalCreditCard.Total", aTransaction.Subtotal);
            // The driver row holds the callsign as text and is not formatted as a price, unlike
            // the money rows.
            iDataSource.Add(new GenericDataRow(string.Empty,
                                Locale.Current.Translations["ExternalCreditCard.Driver"],
                                aTransaction.DriverCallsign,
                                NumericFormatting.Create(FormatType.None, 5)));

            iWarnIfOffline = aWarnIfOffline;

            // Ready to go?
            if (this.iPrintButton != null &&
                !TaxiDataSource.Current.PrinterAvailable)
            {
                iShowHandlerStatus = false;
                SetStatus("ExternalCreditCard.NoPrinter",
                    "ExternalCreditCard.WarningLabel", false);
            }
            else if (!aTransaction.IsValid)
            {
                iShowHandlerStatus = false;
                SetStatus("ExternalCreditCard.InvalidAmount",
                    "ExternalCreditCard.WarningLabel", false);
            }
            else if (aTransaction.DriverCallsign.Length == 0)
            {
                iShowHandlerStatus = false;
                SetStatus("ExternalCreditCard.DriverUnknown",
                    "ExternalCreditCard.WarningLabel", false);
            }
            else
            {
                // Nothing blocks sending, so the label shows the live handler state and will
                // follow later handler changes.
                iShowHandlerStatus = true;
                ShowHandlerStatus();
            }

            // Receipt printing
            if (this.iPrintButton != null)
            {
                // Receipts can only be printed once OnTransactionEnd reports a result that enables
                // the button.
                this.iPrintButton.Enabled = false;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Handler status changed
        /// </summary>
        /// <param name="aStatus"></param>
        public void OnHandlerStatusChanged(HandlerStatus aStatus)
        {
            // Ignored after a blocking warning or a finished transaction, so those messages stay
            // on screen.
            if (iShowHandlerStatus)
            {
                ShowHandlerStatus();
                iStatusLabel.Invalidate();
            }
        }

        /// <summary>
        /// Transaction end event
        /// </summary>
        /// <param name="aTransaction"></param>
        public void OnTransactionEnd(ExternalCardTransaction aTransaction)
        {
            // Defaults apply to any status not handled below: a generic error, with send left
            // enabled so the driver can try again.
            string status = "ExternalCreditCard.Error";
            string statusTheme = "ExternalCreditCard.ErrorLabel";
            bool enableSendButton = true;
            bool enablePrintButton = false;

            // Close the progress popup
            CloseProgressPopup();

            // Freezes the label on this result; later handler status events are ignored until
            // SetAmount runs again.
            iShowHandlerStatus = false;

            switch (aTransaction.Status)
            {
                case CardStatus.NoConnection:
                    status = "ExternalCreditCard.ErrorNoGprs";
                    break;

                // Send is disabled so the authorised amount cannot be sent a second time from this
                // screen.
                case CardStatus.Authorised:
                    status = "ExternalCreditCard.Authorised";
                    statusTheme = "ExternalCreditCard.SuccessLabel";
                    enableSendButton = false;
                    enablePrintButton = true;
                    break;

                // Send stays enabled for a retry, and printing is allowed for the declined
                // transaction.
                case CardStatus.NotAuthorised:
                    status = "ExternalCreditCard.NotAuthorised";
                    enablePrintButton = true;
                    break;

                // Uses the warning theme, not the error theme, while still allowing a retry and
                // printing.
                case CardStatus.OffLineNotAuthorised:
                    status = "ExternalCreditCard.OfflineNotAuthorised";
                    statusTheme = "ExternalCreditCard.WarningLabel";
                    enablePrintButton = true;
                    break;
            }

            if (this.iPrintButton != null)
            {
                this.iPrintButton.Enabled = enablePrintButton;
            }

            SetStatus(status, statusTheme, enableSendButton);

            // Update transaction with returned agreed gratuity
            if (aTransaction.Gratuity > 0)
            {
                // The gratuity lands at GratuityIndex as the fifth row; the next press of send
                // removes it again.
                AddMoneyRow("ExternalCreditCard.Gratuity", aTransaction.Gratuity);
                iListView.Invalidate();
            }
        }

        /// <summary>
        /// Leaving screen
        /// </summary>
        public override void OnLeaveScreen()
        {
            // The data source's transaction is ended before the base screen handles leaving.
            TaxiDataSource.Current.EndExternalCardTransaction();
            base.OnLeaveScreen();
        }

        #endregion

        /// <summary>
        /// Initiliase
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics screenLogistics = Device.Current.ScreenLogistics;

            float fontSize = 18;
            int labelHeight = 90;

            if (screenLogistics.GetScreenSize() == ScreenSize.Size_480x272)
            {
                fontSize = 16;
                labelHeight = 45;
            }

            InitializeSideBars(screenLogistics.UseScrollTopAndBottom);

            iListView = new GenericEditableList();
            iStatusLabel = new Zaltelio.UI.Controls.Label();

            // Layout
            Rectangle mainRegion = GetMainRect();
            int spacing = screenLogistics.ControlSpacing;
            mainRegion.Inflate(-spacing, -spacing);

            iListView.Location = mainRegion.Location;
            iListView.Size = new Size(mainRegion.Width, mainRegion.Height - labelHeight - spacing);
            iListView.Theme = "ListView";

            iListView.TextWrappingMode = Wrapping.WrapName;
            iListView.FrameThickness = 1;
            iListView.CornerArcSize = 4;

            // Status
            iStatusLabel.Location = new Point(mainRegion.Left, mainRegion.Bottom - labelHeight);
            iStatusLabel.Size = new Size(mainRegion.Width, labelHeight);
            iStatusLabel.Font = FontFactory.CreateFont(fontSize, FontStyle.Regular);
            iStatusLabel.Margin = 
                2;
            
            iStatusLabel.WrappingMode = Wrapping.WrapName;
            iStatusLabel.TextAlignment = Alignment.MiddleCentre;
            iStatusLabel.FrameThickness = 1;
            iStatusLabel.FillCentre = true;
            iStatusLabel.CornerArcSize = 4;

            // Add
            Controls.Add(iListView);
            Controls.Add(iStatusLabel);

            // Complete
            BaseInitialise();
        }

        /// <summary>
        /// Initialise the sidebars
        /// </summary>
        /// <param name="aUseScrollTopAndBottom"></param>
        private void InitializeSideBars(bool aUseScrollTopAndBottom)
        {
            // iPrintButton is created only when the external card requires a printer; otherwise it
            // stays null, which is why every use of it is null-checked.
            SideBar sideBar1 = GetSideBar(1);
            SideBar sideBar2 = GetSideBar(2);

            sideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            sideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);

            if (TaxiDataSource.Current.ExternalCardRequiresPrinter)
            {
                this.iPrintButton = sideBar1.AddGraphicButton("PrintButton", OnPrintButtonClicked);
            }

            // Without top/bottom scrolling, send sits on sidebar 2 between scroll up and down;
            // with it, sidebar 2 is full of scroll buttons and send moves to sidebar 1. Either way
            // iSendButton is set, which SetStatus relies on.
            if (!aUseScrollTopAndBottom)
            {
                sideBar2.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                iSendButton = sideBar2.AddGraphicButton("SendButton", OnSendButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
            }
            else
            {
                sideBar2.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
                iSendButton = sideBar1.AddGraphicButton("SendButton", OnSendButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
                sideBar2.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
            }

            // Laid out only after every button has been added, so positions account for all of
            // them.
            sideBar1.LayoutControls();
            sideBar2.LayoutControls();
        }

        /// <summary>
        /// Add a row of money
        /// </summary>
        /// <param name="aName"></param>
        /// <param name="aValue"></param>
        private void AddMoneyRow(string aName, uint aValue)
        {
            // The amount is stored as the unsigned integer's text; the Price formatting decides
            // how the list displays it.
            iDataSource.Add(new GenericDataRow(string.Empty,
                                Locale.Current.Translations[aName],
                                aValue.ToString(),
                                NumericFormatting.Create(FormatType.Price)));
        }

        /// <summary>
        /// Set the status
        /// </summary>
        /// <param name="aStatus"></param>
        /// <param name="aTheme"></param>
        /// <param name="aEnableSendButton"></param>
        private void SetStatus(string aStatus, string aTheme, bool aEnableSendButton)
        {
            // Text, theme and send state change together, so each status comes with a matching
            // send button state.
            iStatusLabel.Text = aStatus;
            iStatusLabel.Theme = aTheme;
            iStatusLabel.Invalidate();

            iSendButton.Enabled = aEnableSendButton;
        }

        /// <summary>
        /// Show the handler status
        /// </summary>
        private void ShowHandlerStatus()
        {
            // Defaults cover NotInstalled and any value not listed: an error with send disabled.
            string status = "ExternalCreditCard.Error";
            string statusTheme = "ExternalCreditCard.ErrorLabel";
            bool enableSendButton = false;

            switch(TaxiDataSource.Current.ExternalCardHandlerStatus)
            {
                case HandlerStatus.NotInstalled:
                    status = "ExternalCreditCard.NotInstalled";
                    break;

                // Send is allowed while the handler is still initialising, with a warning theme.
                case HandlerStatus.Initialising:
                    status = "ExternalCreditCard.Initialising";
                    statusTheme = "ExternalCreditCard.WarningLabel";
                    enableSendButton = true;
                    break;

                case HandlerStatus.Ready:
                    // Being offline only changes the text and theme; send stays enabled for both
                    // Ready outcomes.
                    if (iWarnIfOffline && !TaxiDataSource.Current.ConnectedOnGprs)
                    {
                        // Offline, warn
                        status = "ExternalCreditCard.Offline";
                        statusTheme = "ExternalCreditCard.WarningLabel";
                    }
                    else
                    {
                        // Online
                        status = "ExternalCreditCard.Ready";
                        statusTheme = "Label";
                    }
                    enableSendButton = true;
                    break;

                // A transaction already running in the handler blocks sending and shows a restart
                // message in the error theme.
                case HandlerStatus.ActiveTransaction:
                    status = "ExternalCreditCard.RestartRequired";
                    break;

                // Connection problems show a warning and disable send.
                case HandlerStatus.CommsError:
                    status = "ExternalCreditCard.CheckConnection";
                    statusTheme = "ExternalCreditCard.WarningLabel";
                    break;
            }

            SetStatus(status, statusTheme, enableSendButton);
        }

        #region events

        private void OnScrollTopButtonClicked()
        {
            iListView.ScrollStart();
        }

        private void OnScrollUpButtonClicked()
        {
            iListView.PageUp();
        }

        private void OnScrollDownButtonClicked()
        {
            iListView.PageDown();
        }

        private void OnScrollBottomButtonClicked()
        {
            iListView.ScrollEnd();
        }

        private void OnPrintButtonClicked()
        {
            // Receipt printing is handed to the shared data source.
            TaxiDataSource.Current.PrintExternalCardReceipts();
        }

        private void OnSendButtonClicked()
        {
            // Remove any existing
            while (iDataSource.Count > GratuityIndex)
            {
                // Removing at the same index repeatedly shortens the list until only the four
                // SetAmount rows remain, e.g. five rows become four.
                iDataSource.RemoveAt(GratuityIndex);
            }
            iListView.Invalidate();

            // Can't print yet
            if (this.iPrintButton != null)
            {
                // The previous result's receipt cannot be printed while the new transaction runs.
                this.iPrintButton.Enabled = false;
            }

            // Send it
            if (TaxiDataSource.Current.StartExternalCardTransaction())
            {
                // The outcome arrives later through OnTransactionEnd, which closes this popup.
                ShowProgressPopup();
            }
            else
            {
                // If the transaction could not be started, an error is shown and send is disabled.
                SetStatus("ExternalCreditCard.Error", "ExternalCreditCard.ErrorLabel", false);
            }
        }

        private void ShowProgressPopup()
        {
            TaxiDataSource.Current.WindowManager.PopUp("ExternalCreditCardProgressScreen");
        }

        private void CloseProgressPopup()
        {
            // GetPopUp may give null when the progress popup is not open, so the popup is only
            // told of completion when it exists.
            ExternalCreditCardProgressScreen progressScr =
                (ExternalCreditCardProgressScreen)TaxiDataSource.Current.WindowManager.GetPopUp("ExternalCreditCardProgressScreen");

            if (progressScr != null)
            {
                progressScr.OnTransactionComplete();
            }
        }

        #endregion
    }
}
