/*
 * Abstract main window of the driver terminal app: it starts the data layer, hosts the map, title
 * bar and managed screens, and receives data-layer events through IUserInterface. StartUpMainForm
 * runs once. It creates TaxiDataSource with this form, the hidden title bar and the WindowManager,
 * and starts Bluetooth. It then calls Initialise, which runs the subclass hooks CreateMapControl
 * and AddWindowManagerScreens while updating the splash screen. The title bar only appears when
 * the splash screen raises Closed. Most IUserInterface members look up a screen by name through
 * iWindowManager and forward the event when it exists, and iJobBeingOffered gates other prompts
 * while a job offer is showing.
 */
namespace Zaltelio.Taxi.UI.CommonScreens
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;

    using Android.App;
    using Android.Content;
    using Android.Runtime;
    using Zaltelio.Core.Bluetooth;
    using Zaltelio.Core.Gps;
    using Zaltelio.Core.Sound;
    using Zaltelio.Core.Speech;
    using Zaltelio.Core.Threading;
    using Zaltelio.Data;
    using Zaltelio.Devices;
    using Zaltelio.Devices.Bluetooth;
    using Zaltelio.Devices.LEDs;
    using Zaltelio.Locales;
    using Zaltelio.OperatingSystems;
    using Zaltelio.Parameters;
    using Zaltelio.Taxi.Application;
    using Zaltelio.Taxi.Data;
    using Zaltelio.Taxi.Data.Comms;
    using Zaltelio.Taxi.Data.CreditCard;
    using Zaltelio.Taxi.Data.Jobs;
    using Zaltelio.Taxi.Data.Messages;
    using Zaltelio.Taxi.Data.Parameters;
    using Zaltelio.Taxi.Map;
    using Zaltelio.Taxi.UI.Colours;
    using Zaltelio.Taxi.UI.Controls;
    using Zaltelio.UI.Controls;
    using Zaltelio.UI.Settings;
    using Zaltelio.UI.Theming;
    using Zaltelio.UI.WindowManagement;

    /// <summary>
    /// Subclasses supply the map control, the extra screens and the concrete pop-up methods; this
    /// base class fixes the start-up order and routes data-layer events to screens by name.
    /// </summary>
    public abstract class BaseMainForm : Window, IUserInterface
    {
        /// <summary>
        ///    The name of the MDT application.
        /// </summary>
        private const string KAppTitle = "ZaltelioMobile";
        /// <summary>
        /// While the form is minimised, OnBackgroundTick checks for this file; finding it deletes
        /// the file and restores the form, so each file acts as a one-shot restore request.
        /// </summary>
        private const string RestoreFlagFile = @"\Autocab\Restore.sys";

        /// <summary>
        /// Shared statically; InitialiseMap uses it without a null check, so CreateMapControl must
        /// have assigned it first, while PositionMapControl tolerates null.
        /// </summary>
        public static MapControl Map;

        /// <summary>
        /// Guards StartUpMainForm so the start-up sequence below runs at most once, however often
        /// the method is called.
        /// </summary>
        private bool iInitialised;
        private SplashScreen iSplashScreen;
        private TitleBar iTitleBar;

        /// <summary>
        /// Created in StartUpMainForm; almost every method here dereferences it, so they require
        /// start-up to have run.
        /// </summary>
        protected WindowManager iWindowManager;
        private ZaltelioTimer iStartUpTimer;
        /// <summary>
        /// Set by Minimise and cleared by Restore; OnBackgroundTick only looks for the restore flag
        /// file while this is true.
        /// </summary>
        private bool iMinimised;

        /// <summary>
        /// Set when OnJobReceived pops up the received job screen; cleared by ShowCurrentJobScreen,
        /// SetCurrentJobScreenActive or a CancelJob message. While true, AcceptJob and RejectJob
        /// act, and login PIN, form, selection list, enquiry and card-swipe events are dropped.
        /// </summary>
        protected bool iJobBeingOffered;

        /// <summary>
        /// Called through Invoke as the first phase of Initialise, before any screens are added.
        /// </summary>
        protected abstract void CreateMapControl();

        /// <summary>
        /// Edits a choice type parameter.
        /// </summary>
        /// <param name="aParameter">The parameter to edit.</param>
        /// <param name="aSaveOnChange">Whether choosing a new value immediately saves the new value.</param>
        public abstract void EditParameter(Parameter aParameter, bool aSaveOnChange);

        /// <summary>
        /// ShowUserMessage reads the result as whether a message indicator was shown; false, with a
        /// mode other than NoIndicator, makes it light the title bar indicator instead.
        /// </summary>
        public abstract bool PopUpMessage(string aMessage, bool aShowIndicator, UserMessagePopupMode aMode);

        /// <summary>
        /// OnSystemNak passes an activation error key here with aTranslateMessage set to true.
        /// </summary>
        public abstract bool PopUpError(string aMessage, bool aTranslateMessage);

        /// <summary>
        /// Only reached from OnLoginPinRequest when no job offer is showing.
        /// </summary>
        public abstract void PopUpLoginPinScreen(int aPinLength);

        public SplashScreen SplashScreen
        {
            get { return this.iSplashScreen; }
            set { this.iSplashScreen = value; }
        }

        public abstract void PopUpNumericEntryScreen(NumericEntryValue aValue, ValueEntryAction aAction, bool aShowMeter);

        public abstract void PopUpTextEntryScreen(TextEntryValue aValue, ValueEntryAction aAction);

        public abstract void PopUpYesNoScreen(
            string aQuestion, bool aTranslateQuestion, string aTitle, YesNoAction aYesNoAction, bool aShowMeter);

        /// <summary>
        /// OnCancelUserEnquiry calls this for every cancel request, without passing the sequence
        /// number on.
        /// </summary>
        protected abstract void CancelUserEnquiry();

        /// <summary>
        /// Reached both from OnDataTimeout with the awaited mode and from OnSystemNak with
        /// AwaitDataMode.None when the NAK carries no activation error.
        /// </summary>
        protected abstract void OnResponseTimeout(AwaitDataMode aMode);

        protected abstract void PopUpEnquiryScreen(EnquiryMessage aEnquiry);

        /// <summary>
        /// Used for urgent messages with the pop-up name "ReceivedUrgentMessageScreen" and no
        /// timer; its result is treated like that of PopUpMessage.
        /// </summary>
        protected abstract bool ShowPopUpMessage(
            string aMessage, bool aShowIndicator, bool aUseTimer, string aPopUpName);

        public TitleBar TitleBar
        {
            get { return this.iTitleBar; }
        }

        public BaseMainForm()
        {
            // Sets the window text to the application title constant.
            Text = KAppTitle;
        }

        /// <summary>
        /// Called by Initialise after the map control exists and before the title bar is added to
        /// Controls.
        /// </summary>
        protected abstract void AddWindowManagerScreens();

        /// <summary>
        /// Initialises the main form.
        /// </summary>
        public virtual void Initialise()
        {
            // Runs as the last step of StartUpMainForm, so TaxiDataSource.Current, iWindowManager
            // and iTitleBar already exist here. Each phase first sets the splash screen text to a
            // key naming that phase.
            SetSplashScreenAction("SplashScreen.CreatingMap");
            // Map creation goes through Invoke so the control is built on the form's thread before
            // the screens that may use it are added.
            this.Invoke(new SimpleAction(this.CreateMapControl));

            SetSplashScreenAction("SplashScreen.CreatingDisplay");
            AddWindowManagerScreens();
            // Added after the screens; it stays hidden, as StartUpMainForm left it, until
            // SplashScreen_Closed shows it.
            Controls.Add(this.iTitleBar);

            SetSplashScreenAction("SplashScreen.ApplyingUserSettings");
            // Applies the stored user list text size through DoInvoke, passing the value as the
            // single argument of SetListViewFontSize.
            DoInvoke(
                new Action<double>(this.SetListViewFontSize), UserInterfaceSettings.ListTextSize);

            // Text-to-speech is only started when job speech is enabled in the configuration;
            // otherwise it is never initialised here.
            if (Configuration.Current.Job.EnableJobTTS)
            {
                SetSplashScreenAction("SplashScreen.InitialisingTTS");
                TextToSpeech.Initialise();
            }

            if (Configuration.Current.Meter.UsingMeterOrFareCalculator)
            {
                // Placed after the screens exist, because a recovered meter state is forwarded to
                // the MeterScreen when the meter data reports one.
                this.Invoke(new SimpleAction(this.HandleRecoveredMeterState));
            }

            if (this.iSplashScreen != null)
            {
                // Allows the splash screen to close; the flag passed is true only for a cloud app
                // whose device activation has not completed.
                this.iSplashScreen.SetReadyToClose(
                    Device.Current.IsCloudApp && !DeviceSecurity.Current.ActivationComplete);
            }
        }

        public void ShowCurrentJobScreen()
        {
            // Bringing the current job screen forward ends the job-offer state, so AcceptJob and
            // RejectJob stop acting and prompts blocked by an offer are allowed again.
            this.iJobBeingOffered = false;
            this.iWindowManager.BringToFront(
                "CurrentJobScreen");
        }

        public void SetCurrentJobScreenActive()
        {
            this.iJobBeingOffered = false;
            // Same reset of the offer flag as ShowCurrentJobScreen, but the screen is only made
            // the active window, not brought to the front.
            this.iWindowManager.SetActiveWindow("CurrentJobScreen");
        }

        public void OnUpdateDownloaded()
        {
            // When the activation screen is up, the generic notice is skipped, since
            // OnUpdateFinished reports the result to that screen directly.
            PopUp iPopUp =
                this.iWindowManager.GetPopUpIfPoppedUp(
                    "ActivationScreen");

            if (iPopUp == null)
            {
                string lMessage = Locale.Current.Translations["Info.UpdateDownloaded"];

                PopUpMessage(lMessage, false, UserMessagePopupMode.Normal);
            }
        }

        public void Minimise()
        {
            // The device layer minimises the app first; the form is then hidden and sent back, and
            // iMinimised enables polling of the restore flag file.
            Device.Current.MinimiseApp();

            this.iMinimised = true;

            this.Visible = false;
            SendToBack();
        }

        public void Restore()
        {
            // The form handle is passed to the device layer; once visible and in front, Invalidate
            // forces a full repaint. Also reached from IUserInterface.BringToFront, the restore
            // flag file and the splash screen closing.
            Device.Current.RestoreApp(this.Handle);

            this.iMinimised = false;

            this.Visible = true;
            BringToFront();

            Invalidate();
        }

        public bool Navigate(MapPoint aMapPoint, bool aRememberPreviousScreen)
        {
            // An external navigation app takes priority when its controller exists; only otherwise
            // is the built-in map screen used, and aRememberPreviousScreen only matters on that
            // path.
            if (NavigationAppController.Instance != null)
            {
                NavigationAppController.Instance.ShowAndNavigateTo(aMapPoint);

                return true;
            }

            // When no map screen is registered, GetScreen's null result falls through to a false
            // return, meaning navigation could not start.
            MapScreen lMapScreen = (MapScreen)this.iWindowManager.GetScreen(
                    "MapScreen");
            if (lMapScreen != null)
            {
                this.iWindowManager.BringToFront((ManagedScreen)lMapScreen, aRememberPreviousScreen);
                lMapScreen.ConfirmDestination(aMapPoint);

                return true;
            }

            return false;
        }

        protected void InitialiseMap()
        {
            // The map stays hidden while it is added and sized, and Create runs only after
            // PositionMapControl so it starts at its final bounds.
            Map.HideMap();
            this.Controls.Add(Map);

            PositionMapControl();

            Map.Create();
            // Voice volume comes from the stored map volume level; night colours are applied when
            // the current theme asks for them.
            Map.SetVoiceLevel(Volumes.Current.GetVolumeLevel(VolumeType.Map));
            if (Theme.Current.NightMap)
            {
                Map.SetNightMap();
            }
            // Without a current GPS position the map is centred instead of following the vehicle.
            if (!TaxiDataSource.Current.CurrentGpsAvailable)
            {
                Map.CentreMap();
            }

        }

        /// <summary>
        /// Fits the map below the title bar and beside or above the driver bars, based on the
        /// device screen layout; it does nothing when no map exists.
        /// </summary>
        private void PositionMapControl()
        {
            if (Map != null)
            {
                ScreenLogistics lLogistics = Device.Current.ScreenLogistics;

                int lLeft = 0;
                int lTop = lLogistics.TitleBarHeight;
                int lWidth = lLogistics.Width;
                int lHeight = lLogistics.Height;

                // Make room for driver bottom bar / side bar.
                if (!lLogistics.IsPortrait)
                {
                    // Landscape layout: the side bar sits on the left, so the map starts one pixel
                    // past its width.
                    lLeft += lLogistics.SideBarWidth + 1;
                    lWidth -= lLogistics.SideBarWidth;
                }
                else
                {
                    // Portrait layout: the bottom bar's height plus five more pixels come off the
                    // map's height.
                    lHeight -= lLogistics.BottomBarHeight + 5;
                }

                // Only UsingMeter pushes the map down by the meter strip height;
                // UsingMeterOrFareCalculator, used in Initialise, does not.
                if (Configuration.Current.Meter.UsingMeter)
                {
                    lTop += lLogistics.MeterHeight;
                }
                Map.Location = new Point(lLeft, lTop);
                // Left and top are subtracted again from the reduced width and height. For
                // example, landscape 800x480 with title bar 40, side bar 100 and no meter gives a
                // location of (101, 40) and a size of 700-101=599 by 480-40=440.
                Map.Size = new Size(lWidth - lLeft, lHeight - lTop);
            }
        }

        /// <summary>
        /// Null-safe, so start-up phases can report progress whether or not a splash screen was
        /// supplied.
        /// </summary>
        protected void SetSplashScreenAction(string aAction)
        {
            if (this.iSplashScreen != null)
            {
                this.iSplashScreen.CurrentAction = aAction;
            }
        }

        private void SetSplashScreenTerminalId()
        {
            if (this.iSplashScreen != null)
            {
                this.iSplashScreen.SetTerminalId(
                    Configuration.Current.Identity.MdtId);
            }
        }

        /// <summary>
        /// The splash screen must be set before this call, because its Closed event is subscribed
        /// without a null check; everything after the guard runs only on the first call.
        /// </summary>
        public void StartUpMainForm()
        {
            this.iSplashScreen.Closed += this.SplashScreen_Closed;

            if (!this.iInitialised)
            {
                this.iInitialised = true;

                // Any downloaded update is installed before data is loaded or any screen is
                // created.
                SoftwareUpdater.InstallIfDownloaded();

                SetSplashScreenAction("SplashScreen.LoadingParameters");

                // The data source is built with this form, which implements IUserInterface; it
                // must exist before the programmer data load and CreateData below.
                TaxiDataSource.Current = new TaxiDataSource(this);

                Device.Current.StartMonitoring();
                TaxiDataSource.Current.LoadProgrammerData();

                // Runs after the programmer data load, and shows the configured terminal id on the
                // splash screen.
                SetSplashScreenTerminalId();

                // Created hidden here so Initialise can add it to Controls; SplashScreen_Closed
                // makes it visible.
                this.iTitleBar = new TitleBar();
                this.iTitleBar.Visible = false;

                this.iWindowManager = new WindowManager(this);

                SetSplashScreenAction("SplashScreen.CreatingData");
                // CreateData is given the window manager, so the manager must be constructed
                // first.
                TaxiDataSource.Current.CreateData(this.iWindowManager);

                SetSplashScreenAction("SplashScreen.StartingBluetooth");
                // Device-level Bluetooth is initialised before the data source sets up its own
                // Bluetooth handling.
                Device.Current.Bluetooth.InitialiseBluetooth();
                TaxiDataSource.Current.InitBluetooth();

                Initialise();
            }
        }

        protected void CancelAwaitResponse()
        {
            // Cancels the await-response pop-up if one is registered; HideAwaitResponse relies on
            // this.
            AwaitResponseScreen lAwaitResponseScreen = (AwaitResponseScreen)this.iWindowManager.GetPopUp(
                    "AwaitResponseScreen");
            if (lAwaitResponseScreen != null)
            {
                lAwaitResponseScreen.Cancel();
            }
        }

        /// <summary>
        /// Adds one instance of each common screen as a child control of the form.
        /// </summary>
        protected void InitialiseCommonScreens()
        {
            this.Controls.Add(new ActivationScreen());
            if (Device.Current.IsCloudApp)
            {
                // The welcome screen exists only in cloud app builds, which is why
                // OnUpdateFinished falls back to the parameters problem screen when it is not
                // found.
                this.Controls.Add(new ActivationWelcomeScreen());
            }
            this.Controls.Add(new AirportSelectionScreen());
            this.Controls.Add(new AirportsScreen());
            this.Controls.Add(new AwaitResponseScreen());
            this.Controls.Add(new BidJobsListScreen());
            this.Controls.Add(new BidsScreen());
            this.Controls.Add(new BluetoothCurrentScreen());
            this.Controls.Add(new BluetoothGpsTestScreen());
            this.Controls.Add(new BluetoothHeadsetTestScreen());
            this.Controls.Add(new BluetoothScanScreen());
            this.Controls.Add(new BluetoothTypeScreen());
            this.Controls.Add(new BrightnessScreen());
            this.Controls.Add(new CancelNavigationScreen());
            this.Controls.Add(new CardSwipedScreen());
            this.Controls.Add(new CommandsScreen());
            this.Controls.Add(new CommsModeScreen());
            this.Controls.Add(new ConfigCommandsScreen());
            this.Controls.Add(new ConfigJobActionsScreen());
            this.Controls.Add(new ConfigMapScreen());
            this.Controls.Add(new ConfigPulseCountScreen());
            this.Controls.Add(new ConfigPulseScreen());
            this.Controls.Add(new ConfigShortcutsScreen());
            this.Controls.Add(new ConfirmNavigationScreen());
            this.Controls.Add(new ConfirmPrintScreen());
            this.Controls.Add(new CreditCardScreen());
            this.Controls.Add(new CurrentJobScreen());
            this.Controls.Add(new CustomDestinationLocationScreen());
            this.Controls.Add(new CustomDestinationsScreen());
            this.Controls.Add(new DelaySendScreen());
            this.Controls.Add(new DistanceUnitsScreen());
            this.Controls.Add(new DriverMessageEditScreen());
            this.Controls.Add(new DriverMessagesScreen());
            this.Controls.Add(new ExternalCardSynchroniseScreen());
            this.Controls.Add(new ExternalCreditCardProgressScreen());
            this.Controls.Add(new ExternalCreditCardScreen());
            this.Controls.Add(new ExternalCreditCardTransactionScreen());
            this.Controls.Add(new FareScreen());
            this.Controls.Add(new FeatureAccessScreen());
            this.Controls.Add(new FlightsScreen());
            this.Controls.Add(new FormRequestScreen());
            this.Controls.Add(new GprsInfoScreen());
            this.Controls.Add(new GpsInfoScreen());
            this.Controls.Add(new GsmNetworkScreen());
            this.Controls.Add(new JobPreviewScreen());
            this.Controls.Add(new JobsScreen());
            this.Controls.Add(new JobStageDetailsScreen());
            this.Controls.Add(new LanguageScreen());
            this.Controls.Add(new MapScreen());
            this.Controls.Add(new MapViewsScreen());
            this.Controls.Add(new MdtProgrammerScreen());
            this.Controls.Add(new MessagesScreen());
            this.Controls.Add(new MeterScreen());
            this.Controls.Add(new MeterDiagnosticsScreen());
            this.Controls.Add(new MeterLogScreen());
            this.Controls.Add(new MeterTotalsScreen());
            this.Controls.Add(new NavigateScreen());
            this.Controls.Add(new NavigationSoftwareScreen());
            this.Controls.Add(new ParametersProblemScreen());
            this.Controls.Add(new ParametersScreen());
            this.Controls.Add(new ParameterTypesScreen());
            this.Controls.Add(new PrintScreen());
            this.Controls.Add(new RadioTypeScreen());
            this.Controls.Add(new ReceivedJobScreen());
            this.Controls.Add(new SelectDestinationScreen());
            this.Controls.Add(new SignatureScreen());
            this.Controls.Add(new ThemeColoursScreen());
            this.Controls.Add(new ThemeFontsScreen());
            this.Controls.Add(new ThemeHomeScreen());
            this.Controls.Add(new TxStatsScreen());
            this.Controls.Add(new VersionScreen());
            this.Controls.Add(new VoiceModeScreen());
            this.Controls.Add(new VolumeScreen());
            this.Controls.Add(new ZonesScreen());
            this.Controls.Add(new ZonesSortScreen());
        }

        /// <summary>
        /// Maps three activation states to error message keys; every other state gives null, which
        /// OnSystemNak treats as a plain response timeout.
        /// </summary>
        private string GetActivationError(ActivationState aActivationState)
        {
            switch (aActivationState)
            {
                case ActivationState.NotAuthorised:
                    return "ActivationFailed.NotAuthorised";

                case ActivationState.Unavailable:
                    return "ActivationFailed.Unavailable";

                case ActivationState.WrongCustomer:
                    return "ActivationFailed.WrongCustomer";
            }
            return null;
        }

        private void HandleRecoveredMeterState()
        {
            // MeterScreen is only told when the meter data reports that it handled a recovered
            // meter state.
            if (TaxiDataSource.Current.MeterData.HandleRecoveredMeterState())
            {
                MeterScreen lMeterScreen = (MeterScreen)this.iWindowManager.GetScreen("MeterScreen");
                if (lMeterScreen != null)
                {
                    lMeterScreen.HandleRecoveredMeterState();
                }
            }
        }

        /// <summary>
        /// The headset test screen is shared: headset, meter, printer and Pia tests all retitle and
        /// pop up this one screen, while GPS has its own.
        /// </summary>
        private void PopupBluetoothTestScreen(string aTitle)
        {
            PopUp lPopUp = this.iWindowManager.GetPopUp("BluetoothHeadsetTestScreen");
            if (lPopUp != null)
            {
                lPopUp.Title = aTitle;
                this.iWindowManager.PopUp(lPopUp);
            }
        }

        /// <summary>
        /// Mirrors the title into the title bar, which stays null until StartUpMainForm creates it;
        /// Invalidate redraws it with the new text.
        /// </summary>
        public override void SetWindowTitle(string title, bool translate)
        {
            base.SetWindowTitle(title, translate);

            if (this.iTitleBar != null)
            {
                this.iTitleBar.TranslateTitle = translate;
                this.iTitleBar.Title = title;
                this.iTitleBar.Invalidate();
            }
        }

        #region IUserInterface Members

        void IUserInterface.BringToFront()
        {
            // The interface's BringToFront means restoring the minimised app, not just reordering
            // controls.
            Restore();
        }

        void IUserInterface.OnUpdateFinished(bool aSuccess)
        {
            // On success the generic update notice comes first, unless the activation screen is
            // up. The welcome screen is then told, or the parameters problem screen if no welcome
            // screen exists.
            if (aSuccess)
            {
                OnUpdateDownloaded();

                // Also see if we need to update UI items
                ActivationWelcomeScreen lActivationWelcomeScreen = (ActivationWelcomeScreen)this.iWindowManager.GetScreen(
                        "ActivationWelcomeScreen");
                if (lActivationWelcomeScreen != null)
                {
                    lActivationWelcomeScreen.OnUpdateDownloaded();
                }
                else
                {
                    ParametersProblemScreen lParametersProblemScreen =
                        (ParametersProblemScreen)this.iWindowManager.GetScreen(
                            "ParametersProblemScreen");

                    if (lParametersProblemScreen != null)
                    {
                        lParametersProblemScreen.OnUpdateDownloaded();
                    }
                }
            }

            // Automatically close activation screen
            ActivationScreen lActivationScreen = (ActivationScreen)this.iWindowManager.GetPopUpIfPoppedUp(
                    "ActivationScreen");

            if (lActivationScreen != null)
            {
                lActivationScreen.OnFinished(aSuccess);
            }
        }

        void IUserInterface.OnActivationError(CloudActivationStatus aError)
        {
            // Display error message
            ActivationScreen lActivationScreen = (ActivationScreen)this.iWindowManager.GetPopUp(
                    "ActivationScreen");

            if (lActivationScreen != null)
            {
                lActivationScreen.OnError(aError);
            }
        }

        void IUserInterface.OnStartupReceived(StartUpMessage aStartUp, bool aRestartRequired)
        {
            // Advanced booking times are refreshed on every start-up message; a required restart
            // reuses the update-downloaded notice.
            ZonesScreen lZonesScreen = (ZonesScreen)this.iWindowManager.GetScreen(
                    "ZonesScreen");

            if (lZonesScreen != null)
            {
                lZonesScreen.RefreshAdvancedBookingTimes();
            }

            if (aRestartRequired)
            {
                OnUpdateDownloaded();
            }
        }

        void IUserInterface.OnLocaleChanged()
        {
            // Fare and credit card data strings are re-translated before LocaleChanged runs, so
            // screens redrawn there get text in the new language.
            TaxiDataSource.Current.FareInformation.TranslateDataStrings();
            TaxiDataSource.Current.CreditCardInformation.TranslateDataStrings();
            LocaleChanged();
        }

        void IUserInterface.OnJobReceived(JobDataRow aJob)
        {
            // The offer flag is only set if the received job screen exists; the job is loaded into
            // it before the pop-up is shown.
            ReceivedJobScreen lReceivedJobScreen = (ReceivedJobScreen)this.iWindowManager.GetPopUp("ReceivedJobScreen");
            if (lReceivedJobScreen != null)
            {
                this.iJobBeingOffered = true;

                lReceivedJobScreen.DisplayJob(aJob);

                this.iWindowManager.PopUp(lReceivedJobScreen);
            }
        }

        void IUserInterface.OnJobModified(IEnumerable<JobInfoItem> aChanges)
        {
            // The current job screen is refreshed first, then the change summary is shown as a
            // message.
            CurrentJobScreen lCurrentJobScreen = (CurrentJobScreen)this.iWindowManager.GetScreen("CurrentJobScreen");

            // Refresh the screen
            if (lCurrentJobScreen != null)
            {
                lCurrentJobScreen.ShowSelectedJob(true);
            }

            // Show a user message about the changes
            TaggedInfoSummary lSummary = new TaggedInfoSummary();

            // A null change list throws here; each item is appended to the summary in order.
            foreach (JobInfoItem x in aChanges)
            {
                lSummary.Append(x);
            }

            string lMessage = Locale.Current.Translations["JobModified"] + "\n" + lSummary.Text;

            // Sent as Urgent with NoIndicator, so ShowUserMessage uses the urgent pop-up without
            // an indicator and never lights the title bar indicator for it.
            MessageDataRow lUserMessage = new MessageDataRow(lMessage, MessageDataRow.MessageType.Urgent);

            ((IUserInterface)this).ShowUserMessage(lUserMessage, UserMessagePopupMode.NoIndicator);
        }

        void IUserInterface.AcceptJob()
        {
            // Without an active offer the request is ignored.
            if (this.iJobBeingOffered)
            {
                ReceivedJobScreen lReceivedJobScreen = (ReceivedJobScreen)this.iWindowManager.GetPopUp("ReceivedJobScreen");
                if (lReceivedJobScreen != null)
                {
                    lReceivedJobScreen.AcceptJob();
                }
            }
        }

        /// <summary>
        /// Returns false when no offer is showing or the screen is missing; otherwise it returns
        /// the screen's ForceRejectJob result, and the offer flag is not cleared here.
        /// </summary>
        bool IUserInterface.RejectJob()
        {
            if (this.iJobBeingOffered)
            {
                ReceivedJobScreen lReceivedJobScreen = (ReceivedJobScreen)this.iWindowManager.GetPopUp("ReceivedJobScreen");
                if (lReceivedJobScreen != null)
                {
                    return lReceivedJobScreen.ForceRejectJob();
                }
            }

            return false;
        }

        void IUserInterface.OnRejectJobAckorNak(bool aAck)
        {
            // The acknowledgement only reaches the received job screen while it is actually popped
            // up; otherwise it is dropped.
            ReceivedJobScreen lReceivedJobScreen = (ReceivedJobScreen)this.iWindowManager.GetPopUpIfPoppedUp("ReceivedJobScreen");
            
            if (lReceivedJobScreen != null)
            {
                if (aAck)
                {
                    lReceivedJobScreen.ReceivedJobRejectAck();
                }
                else
                {
                    lReceivedJobScreen.ReceivedJobRejectNak();
                }
            }
        }

        void IUserInterface.OnMdtReject(byte aReason)
        {
        }

        void IUserInterface.OnJobDataChanged(JobDataRow aCurrentJob)
        {
            CurrentJobScreen lCurrentJobScreen = (CurrentJobScreen)this.iWindowManager.GetScreen("CurrentJobScreen");
            if (lCurrentJobScreen != null)
            {
                lCurrentJobScreen.OnJobDataChanged(aCurrentJob);
            }
        }

        void IUserInterface.OnJobStageCompleted(JobDataRow aJob)
        {
            CurrentJobScreen lCurrentJobScreen =
                (CurrentJobScreen)this.iWindowManager.GetScreen("CurrentJobScreen");

            if (lCurrentJobScreen != null)
            {
                // The window manager is passed along with the job, so the current job screen can
                // work with other screens.
                lCurrentJobScreen.OnJobStageCompleted(aJob, this.iWindowManager);
            }
        }

        void IUserInterface.OnFareUpdated(FareUpdateMessage aMessage)
        {
        }

        string IUserInterface.FormatPassengerMessage(string aMessage, MapPoint aLocation, bool aHadLocation)
        {
            // A non-empty message always wins and gets a translated prefix. An empty message with
            // a valid location not already known gives the location notice. Otherwise the result
            // is null, for example an empty message with aHadLocation true. A null aMessage throws
            // at Length.
            string lFullMessage = null;

            if (aMessage.Length > 0)
            {
                lFullMessage = Locale.Current.Translations["ReceivedMessageScreen.PassengerMessage"] + "\n" + aMessage;
            }
            else if (aLocation.Valid && !aHadLocation)
            {
                lFullMessage = Locale.Current.Translations["ReceivedMessageScreen.PassengerLocation"];
            }

            return lFullMessage;
        }

        void IUserInterface.ShowUserMessage(
            MessageDataRow aMessage, UserMessagePopupMode aMode)
        {
            // If the message cancels the job, cancel an existing job offer.
            if (this.iJobBeingOffered && aMode == UserMessagePopupMode.CancelJob)
            {
                // The offer is only cancelled, and the flag cleared, when the received job screen
                // can be found.
                ReceivedJobScreen lReceivedJobScreen =
                    (ReceivedJobScreen)this.iWindowManager.GetPopUp(
                        "ReceivedJobScreen");
                if (lReceivedJobScreen != null)
                {
                    lReceivedJobScreen.CancelJob();
                    this.iJobBeingOffered = false;
                }
            }

            // For example, with the configuration option on, mode Normal and an Urgent message,
            // this is true; Status messages and NoIndicator mode never ask for an indicator.
            bool lShowIndicator =
                Configuration.Current.Message.
                    ShowIndicatorWhenMessageNotDismaissed
                && aMode != UserMessagePopupMode.NoIndicator
                && aMessage.Type != MessageDataRow.MessageType.Status;

            bool lIndicatorShown = false;

            // Urgent messages use the dedicated urgent pop-up without a timer; every other type
            // goes through PopUpMessage with the caller's mode.
            if (aMessage.Type == MessageDataRow.MessageType.Urgent)
            {
                lIndicatorShown = ShowPopUpMessage(aMessage.Message, lShowIndicator, false, "ReceivedUrgentMessageScreen");
            }
            else
            {
                lIndicatorShown = PopUpMessage(aMessage.Message, lShowIndicator, aMode);
            }

            // Falls back to the title bar indicator when the pop-up did not show one, the mode
            // allows indicators, and the messages screen is not already in front, where the
            // message would already be visible.
            if (!lIndicatorShown && aMode != UserMessagePopupMode.NoIndicator && this.iWindowManager.FrontScreenName != "MessagesScreen")
            {
                // We can guarantee that this is the main form & title bar because this is called by the data layer.
                MainForm.Instance.TitleBar.ShowMessageIndicator = true;
            }

        }

        bool IUserInterface.CanSendCommand(int aLastCommandAckTime)
        {
            // The decision rests on SecondsTillAllowCommand alone: for example, 3 pops up the
            // delay screen and refuses the send, while 0 allows it.
            if (TaxiDataSource.Current.SecondsTillAllowCommand > 0)
            {
                this.iWindowManager.PopUp("DelaySendScreen");
                return false;
            }

            return true;
        }

        void IUserInterface.ShowAwaitResponse()
        {
            AwaitResponseScreen lAwaitResponseScreen = (AwaitResponseScreen)this.iWindowManager.GetPopUp("AwaitResponseScreen");

            if (lAwaitResponseScreen != null)
            {
                // The screen is put into its waiting state before it is popped up, so it never
                // shows stale state.
                lAwaitResponseScreen.AwaitResponse();
                this.iWindowManager.PopUp(lAwaitResponseScreen);
            }
        }

        void IUserInterface.HideAwaitResponse()
        {
            // Besides cancelling the await screen, any transmit retry pop-up is hidden, so neither
            // survives a finished exchange.
            CancelAwaitResponse();
            this.iWindowManager.HidePopUp("TransmitRetryScreen");
        }

        bool IUserInterface.OnSystemAck(AwaitDataMode aMode, MessageSource aSource)
        {
            bool lHandled = false;

            AwaitResponseScreen lAwaitResponseScreen = (AwaitResponseScreen)this.iWindowManager.GetPopUp(
                    "AwaitResponseScreen");

            if (lAwaitResponseScreen != null)
            {
                // The ack counts as handled only if the await screen accepts it for this mode;
                // with no await screen the result is false.
                lHandled = lAwaitResponseScreen.ReceivedAck(
                    aMode);
            }

            return lHandled;
        }

        bool IUserInterface.OnSystemNak(ActivationState aActivationState, MessageSource aSource)
        {
            // For example, WrongCustomer shows its error and returns true; any state without an
            // error key is handled as a response timeout with AwaitDataMode.None and returns
            // false.
            string lActivationError = GetActivationError(aActivationState);
            if (string.IsNullOrEmpty(lActivationError))
            {
                OnResponseTimeout(AwaitDataMode.None);
                return false;
            }

            PopUpError(
                lActivationError, true);
            return true;
        }

        void IUserInterface.OnDataTimeout(
            AwaitDataMode aMode)
        {
            OnResponseTimeout(aMode);
        }

        void IUserInterface.OnLoginPinRequest(int aPinLength)
        {
            // This and the next three requests are dropped, not queued, while a job offer is
            // showing.
            if (!this.iJobBeingOffered)
            {
                PopUpLoginPinScreen(aPinLength);
            }
        }

        void IUserInterface.OnFormRequest()
        {
            if (!this.iJobBeingOffered)
            {
                this.iWindowManager.PopUp("FormRequestScreen");
            }
        }

        void IUserInterface.OnSelectionList()
        {
            if (!this.iJobBeingOffered)
            {
                this.iWindowManager.PopUp("BidJobsListScreen");
            }
        }

        void IUserInterface.OnUserEnquiryReceived(EnquiryMessage aEnquiry)
        {
            if (!this.iJobBeingOffered)
            {
                PopUpEnquiryScreen(aEnquiry);
            }
        }

        void IUserInterface.OnCancelUserEnquiry(int aSequenceNumber)
        {
            CancelUserEnquiry();
        }

        void IUserInterface.OnNotification(byte aSubtype)
        {
        }

        bool IUserInterface.EnableVoiceMode(int aTimeout, byte aVoiceChannel, String aPhoneNumber)
        {
            // Returns true whether or not the voice mode screen exists; only the timeout and voice
            // channel are passed to it.
            VoiceModeScreen lVoiceModeScreen = (VoiceModeScreen)this.iWindowManager.GetPopUp(
                    "VoiceModeScreen");

            if (lVoiceModeScreen != null)
            {
                lVoiceModeScreen.VoiceModeEnabled(aTimeout, aVoiceChannel);
            }

            return true;
        }

        void IUserInterface.OnZonesUpdated(bool aJobCountUpdated)
        {
            // The beep only happens when the job counts changed and the configured mode allows it
            // for the front screen. For example, BidAndPlotScreens with ZonesScreen in front
            // beeps, and any unlisted mode stays silent.
            if (aJobCountUpdated)
            {
                bool lBeepEnabled = false;

                switch (Configuration.Current.Misc.BidBeepMode)
                {
                    case BidBeep.BidScreen:
                        lBeepEnabled = (this.iWindowManager.FrontScreenName == "BidsScreen");
                        break;
                    case BidBeep.BidAndPlotScreens:
                        lBeepEnabled = ((this.iWindowManager.FrontScreenName == "BidsScreen")
                            || (this.iWindowManager.FrontScreenName == "ZonesScreen"));
                        break;
                    case BidBeep.AllScreens:
                        lBeepEnabled = true;
                        break;
                }

                if (lBeepEnabled)
                {
                    SoundPlayer.Play(Sounds.NewJob, Volumes.Current.BidBeep.Level,false);
                }
            }
        }

        void IUserInterface.OnMeterTimetableReceived(bool aMeterEnabled)
        {
            MeterScreen lMeterScreen = (MeterScreen)this.iWindowManager.GetScreen("MeterScreen");
            if (lMeterScreen != null)
            {
                // The timetable is only applied when the meter is enabled, but the download state
                // is checked either way.
                if (aMeterEnabled)
                {
                    lMeterScreen.ReceivedTimetable();
                }

                lMeterScreen.CheckDownloadState();
            }
        }

        void IUserInterface.OnMeterTariffReceived()
        {
            MeterScreen lMeterScreen = (MeterScreen)this.iWindowManager.GetScreen(
                    "MeterScreen");

            if (lMeterScreen != null)
            {
                // A received tariff only triggers the meter screen's download-state check.
                lMeterScreen.CheckDownloadState();
            }
        }

        void IUserInterface.OnMeterHired()
        {
            MeterScreen lMeterScreen = (MeterScreen)this.iWindowManager.GetScreen(
                    "MeterScreen");

            if (lMeterScreen != null)
            {
                lMeterScreen.OnMeterHired();
            }
        }

        void IUserInterface.OnMeterForHire()
        {
            MeterScreen lMeterScreen = (MeterScreen)this.iWindowManager.GetScreen(
                    "MeterScreen");

            if (lMeterScreen != null)
            {
                lMeterScreen.OnMeterForHire();
            }
        }

        void IUserInterface.UpdateFareFromMeter(int aFare, int aExtras)
        {
        }

        void IUserInterface.OnPaymentInitialised(bool aPaymentAllowed, ExternalCardParameters aExternalCardParameters)
        {
        }

        void IUserInterface.OnPrintingComplete()
        {
            // The print screen is notified if it exists, and the print confirmation pop-up is
            // shown in every case.
            PrintScreen lPrintScreen =
                (PrintScreen)this.iWindowManager.GetPopUp("PrintScreen");
            if (lPrintScreen != null)
            {
                lPrintScreen.OnPrintingComplete();
            }

            this.iWindowManager.PopUp(
                "ConfirmPrintScreen");
        }

        void IUserInterface.OnBluetoothConnectionComplete(bool aSuccess, BluetoothPort.BluetoothDeviceType aType)
        {
            // GPS results go to the GPS test screen and every other device type to the shared
            // headset test screen, but only while that screen is popped up.
            bool lIsGps = aType == BluetoothPort.BluetoothDeviceType.Gps;

            BluetoothTestScreen lBluetoothTestScreen =
                (BluetoothTestScreen)this.iWindowManager.GetPopUpIfPoppedUp(
                    lIsGps ? "BluetoothGpsTestScreen" : "BluetoothHeadsetTestScreen");

            if (lBluetoothTestScreen != null)
            {
                if (aSuccess)
                {
                    lBluetoothTestScreen.Connected();
                }
                else
                {
                    lBluetoothTestScreen.ConnectionFailed();
                }
            }
        }

        void IUserInterface.TestBluetoothConnection(BluetoothPort.BluetoothDeviceType aType)
        {
            // GPS pops up its own screen with its existing title; the other listed types retitle
            // the shared screen, and any unlisted type does nothing.
            switch (aType)
            {
                case BluetoothPort.BluetoothDeviceType.Headset:
                    PopupBluetoothTestScreen("BluetoothHeadsetTestScreen.Title");
                    break;
                case BluetoothPort.BluetoothDeviceType.Gps:
                    this.iWindowManager.PopUp("BluetoothGpsTestScreen");
                    break;
                case BluetoothPort.BluetoothDeviceType.Meter:
                    PopupBluetoothTestScreen("BluetoothMeterTestScreen.Title");
                    break;
                case BluetoothPort.BluetoothDeviceType.Printer:
                    PopupBluetoothTestScreen("BluetoothPrinterTestScreen.Title");
                    break;
                case BluetoothPort.BluetoothDeviceType.Pia:
                    PopupBluetoothTestScreen("BluetoothPiaTestScreen.Title");
                    break;
            }
        }

        void IUserInterface.OnCardSwiped(bool aSuccessfulRead)
        {
            // While a job is offered, swipes are ignored completely, with no sound.
            if (!this.iJobBeingOffered)
            {
                if (aSuccessfulRead)
                {
                    SoundPlayer.Play(Sounds.CardSwiped, Volumes.Current.General.Level, false);
                    // Only the first enabled option applies, in this order: multiple card types,
                    // loyalty cards, credit cards. If none is enabled, only the swipe sound plays.
                    if (Configuration.Current.Swipe.UsingMultipleCardTypes)
                    {
                        this.iWindowManager.PopUp("CardSwipedScreen");
                    }
                    else if (Configuration.Current.Swipe.UsingLoyaltyCards)
                    {
                        TaxiDataSource.Current.DoLoyaltyCard();
                    }
                    else if (Configuration.Current.Swipe.UsingCreditCards)
                    {
                        TaxiDataSource.Current.ShowCreditCardScreen(false, CreditCardDataSource.SwipeType.SwipeCredit);
                    }
                }
                else
                {
                    SoundPlayer.Play(Sounds.BadCardSwipe, Volumes.Current.General.Level, false);
                }
            }
        }

        void IUserInterface.OnBackgroundTick()
        {
            // The title bar gets its periodic update on every tick once it exists.
            if (this.iTitleBar != null)
            {
                this.iTitleBar.OnUpdateTick();
            }

            if (this.iMinimised && File.Exists(RestoreFlagFile))
            {
                try
                {
                    // The flag file is deleted before restoring, so the next tick does not restore
                    // again. If the delete throws, Restore is skipped and the file is retried on a
                    // later tick.
                    File.Delete(RestoreFlagFile);
                    Restore();
                }
                catch (Exception)
                {
                    // Nothing to do here
                }
            }
        }

        void IUserInterface.OnEmergency(MapPoint aLocation)
        {
        }

        void IUserInterface.UpdateGprsStatus(GprsConnectionState aState)
        {
            // The same state colour drives both the hardware LED and the title bar icon.
            Color lColour = ModemStateColours.GetColour(aState);

            Device.Current.LED.SetColour(LED.GprsLed, lColour);
            TitleBar.UpdateGprsStatus(lColour);
        }

        void IUserInterface.UpdateGpsStatus(GpsReader.GpsState aState)
        {
            // As with GPRS, one colour taken from the GPS state goes to both the GPS LED and the
            // title bar.
            Color lColour = GpsStateColours.GetColour(aState);

            Device.Current.LED.SetColour(LED.GpsLed, lColour);
            TitleBar.UpdateGpsStatus(lColour);
        }

        void IUserInterface.UpdateAutoplotStatus(bool aAutoplotting)
        {
            // Change GPS icon colour to reflect whether actually autoplotting or not.
            Color lColour = aAutoplotting ? Color.FromArgb(0, 255, 0) : Color.Black;

            // Only the title bar changes here; unlike the GPRS and GPS updates, no LED is set.
            TitleBar.UpdateAutoplotStatus(lColour);
        }

        void IUserInterface.UpdateEmergencyStatus(
            EmergencyIndicatorFlags aMask, EmergencyIndicatorFlags aState)
        {
            TitleBar.UpdateEmergencyStatus(aMask, aState);
        }

        #endregion

        protected void SplashScreen_Closed(object aSender, EventArgs aArgs)
        {
            // The event may be raised off the form's thread, so the handler re-posts itself
            // through BeginInvoke and returns without waiting.
            if (IsInvokeRequired())
            {
                BeginInvoke(new EventHandler(SplashScreen_Closed), aSender, aArgs);
            }
            else
            {
                // The title bar is initialised and shown only now, after the splash screen has
                // gone.
                this.iTitleBar.Initialise();
                this.iTitleBar.Visible = true;

                // The data source is told before the form is restored, and the frame is then made
                // the Android content view.
                TaxiDataSource.Current.OnSplashScreenClosed();

                Restore();
                AndroidAppContext.SetContentView(Frame);
            }
        }
    }
}
