/*
 * Drives the real MainWindow through its screens, past the activation step. It lays out and draws
 * the window's frame onto an 800x480 bitmap and feeds the frame touch events. The first
 * constructor run starts the main window on a separate thread, as the activity does, and waits up
 * to ten seconds for the activation welcome screen. It then clears the splash flag and keeps the
 * window and its data source in statics for every later test in the class; each later run only
 * puts that data source back as TaxiDataSource.Current. Tests find buttons by theme, tap their
 * centre in window coordinates, inject base messages as received packets, and check the front
 * screen's name, the open pop-ups and the drawn texts.
 */
using System.Threading;
using System.Linq;
using MotionEvent = Android.Views.MotionEvent;
using MotionEventActions = Android.Views.MotionEventActions;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.UI.Application;
using Zaltelio.UI.Controls;
using Zaltelio.UI.WindowManagement;
using Xunit;

namespace Zaltelio.Tests
{
    // The screens behind the activation check: the main window is started up as TaxiActivity does it, and the tests
    // bring the screens forward themselves (cloud activation stays in force, so the program stops before them).
    [Collection("Locale.Current")]
    public class ScreensTests
    {
        /// <summary>
        /// Guards the one-time start-up, since xUnit creates a new instance of the class for every
        /// test.
        /// </summary>
        private static readonly object sLock = new object();
        /// <summary>
        /// Set once the start-up thread has been joined; while it is null, the next constructor
        /// starts the window.
        /// </summary>
        internal static MainWindow sMainWindow;
        private static TaxiDataSource sDataSource;

        /// <summary>
        /// Drawn over on every Draw; its Texts collection holds what the last drawing put on it,
        /// which ScreenTexts reads.
        /// </summary>
        private readonly Android.Graphics.Bitmap iScreen = Android.Graphics.Bitmap.CreateBitmap(800, 480, Android.Graphics.Bitmap.Config.Argb8888);

        public ScreensTests()
        {
            TestAndroid.Start();
            UiTestDevice.Start();
            // Set on every run, not only when missing, so each test here sees UK texts whatever an
            // earlier test installed.
            Locale.Current = Locale.FromCountryCode(CountryCode.UK);
            Locale.Current.LoadTranslations(CountryCode.UK);
            lock (sLock)
            {
                if (sMainWindow == null)
                {
                    // As TaxiActivity: the splash screen, then the main window started on a thread of its own.
                    SplashScreen lSplash = new SplashScreen();
                    MainWindow lMainWindow = new MainWindow();
                    lMainWindow.SplashScreen = lSplash;
                    // StartUpMainForm runs on its own thread and Join waits for it to return; the
                    // screen it ends on is then waited for by polling.
                    Thread lStartup = new Thread(lMainWindow.StartUpMainForm);
                    lStartup.Start();
                    lStartup.Join();
                    sMainWindow = lMainWindow;
                    // Captured right after start-up, while Current is still the data source the
                    // main window created.
                    sDataSource = TaxiDataSource.Current;

                    // Behind the splash screen and the activation check: the cloud device's splash closes by itself and
                    // the program stops on the activation welcome screen.
                    Assert.True(SpinWait.SpinUntil(() => Windows.FrontScreenName == "ActivationWelcomeScreen", 10000));
                    Windows.SplashScreenActive = false;
                }

                // Other tests put a data layer of their own in.
                TaxiDataSource.Current = sDataSource;
            }
        }

        internal static WindowManager Windows
        {
            // Read through TaxiDataSource.Current, so it follows whichever data source the
            // constructor put back.
            get { return TaxiDataSource.Current.WindowManager; }
        }

        // The host's part: lay the main window out and draw it, as the screen shows it.
        private void Draw()
        {
            // Measure, Layout and Draw must run in this order: Layout sets the bounds that Draw
            // uses and that Tap reads to compute its coordinates.
            sMainWindow.Frame.Measure(0, 0);
            sMainWindow.Frame.Layout(0, 0, sMainWindow.Frame.MeasuredWidth, sMainWindow.Frame.MeasuredHeight);
            sMainWindow.Frame.Draw(new Android.Graphics.Canvas(iScreen));
        }

        /// <summary>
        /// Depth-first search in child order. A visible child of type T that matches is returned at
        /// once; any other child is searched into, so the children of an invisible control can
        /// still be found. Returns null when nothing matches.
        /// </summary>
        private static T Find<T>(Control aRoot, Func<T, bool> aMatch) where T : Control
        {
            for (int i = 0; i < aRoot.Controls.Count; i++)
            {
                Control lChild = aRoot.Controls[i];
                T lFound = (lChild is T lTyped && lChild.Visible && aMatch(lTyped)) ? lTyped : Find(lChild, aMatch);
                if (lFound != null)
                {
                    return lFound;
                }
            }
            return null;
        }

        /// <summary>
        /// Buttons are matched on their normal-state theme, so aTheme is given without the state
        /// suffix, e.g. "YesButton" matches the theme "YesButton.Normal".
        /// </summary>
        internal static GraphicButton Button(Control aScreen, string aTheme)
        {
            return Find<GraphicButton>(aScreen, b => b.Theme == aTheme + ".Normal");
        }

        // A finger down and up in the middle of the control, on the window.
        internal void Tap(Control aControl)
        {
            Draw();
            // Starts at the control's centre and adds Left and Top of the control and of each
            // parent to reach frame coordinates; e.g. a 100x40 button at 20,30 inside a panel at
            // 0,60 is tapped at 70,110.
            int lX = aControl.Width / 2;
            int lY = aControl.Height / 2;
            for (Control lControl = aControl; lControl != null; lControl = lControl.Parent)
            {
                lX += lControl.Left;
                lY += lControl.Top;
            }
            // A down and then an up at the same point, dispatched from the top of the frame's view
            // tree.
            sMainWindow.Frame.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, lX, lY, 0));
            sMainWindow.Frame.OnTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, lX, lY, 0));
        }

        private string[] ScreenTexts()
        {
            Draw();
            // Draws first so the texts belong to the current state of the screens.
            return iScreen.Texts.Select(t => t.Text).ToArray();
        }

        [Fact]
        public void MainWindowRegistersItsScreensByName()
        {
            foreach (string lScreen in new[] { "MainMenuScreen", "JobsScreen", "MessagesScreen", "ZonesScreen", "SettingsScreen", "ToolsScreen", "ParametersScreen" })
            {
                // Screens and pop-ups are looked up through different methods, so each list is
                // checked with its own.
                Assert.Equal(lScreen, Windows.GetScreen(lScreen).Name);
            }
            foreach (string lPopUp in new[] { "ReceivedJobScreen", "GenericNumericEntryScreen", "GenericYesNoScreen", "ReceivedMessageScreen", "ShutDownScreen" })
            {
                Assert.Equal(lPopUp, Windows.GetPopUp(lPopUp).Name);
            }
        }

        [Theory]
        [InlineData("JobsButton", "JobsScreen", "MiniHomeButton")]
        [InlineData("MessagesButton", "MessagesScreen", "MiniHomeButton")]
        [InlineData("ZonesButton", "ZonesScreen", "MiniHomeButton")]
        [InlineData("SettingsButton", "SettingsScreen", "HomeButton")]
        public void HomeMenuOpensAScreenAndHomeAndBackReturn(string aButton, string aScreen, string aHomeButton)
        {
            // Brought forward directly so the test does not depend on where an earlier test left
            // the window.
            Windows.BringToFront("MainMenuScreen");
            Tap(Button(Windows.GetScreen("MainMenuScreen"), aButton));
            Assert.Equal(aScreen, Windows.FrontScreenName);

            Tap(Button(Windows.GetScreen(aScreen), aHomeButton));
            Assert.Equal("MainMenuScreen", Windows.FrontScreenName);

            Tap(Button(Windows.GetScreen("MainMenuScreen"), aButton));
            // The second round leaves through the Back button, whose theme is the Home one with
            // Home swapped for Back: MiniHomeButton becomes MiniBackButton, HomeButton becomes
            // BackButton.
            Tap(Button(Windows.GetScreen(aScreen), aHomeButton.Replace("Home", "Back")));
            Assert.Equal("MainMenuScreen", Windows.FrontScreenName);
        }
        // A message from the base as the comms hand it to the data layer, on the UI thread: header (no flags), message id, data.
        private static void FromBase(Globals.BaseToMobileMessage aMessage, params byte[][] aData)
        {
            // The message id byte comes first, then all data parts joined in order; e.g.
            // UserMessage with "OK" gives the id followed by two ASCII bytes.
            byte[] lData = new byte[] { (byte)aMessage }.Concat(aData.SelectMany(d => d)).ToArray();
            // Eight zero bytes go in front, so the id sits at offset 8 and the control byte is
            // zero.
            byte[] lBytes = new byte[8].Concat(lData).ToArray();
            // Passed through sMainWindow.Invoke, so the data layer handles the packet on the
            // window's thread.
            sMainWindow.Invoke(new Action(() => TaxiDataSource.Current.OnRxMessage(new global::Comms.Packet(lBytes))));
        }

        [Fact]
        public void AJobOfferPopsUpAndTappingItAcceptsTheJob()
        {
            Windows.BringToFront("MainMenuScreen");
            // The app's service bound as TaxiActivity.OnStart binds it: the offer wakes the program, which it brings forward.
            AndroidAppContext.MainActivity.BindService(new Android.Content.Intent(AndroidAppContext.MainActivity, typeof(Zaltelio.Droid.ZaltelioService)),
                AndroidAppContext.ServiceConnection, Android.Content.Bind.AutoCreate);
            // Binding completes asynchronously, so this waits up to five seconds for the service
            // to be connected.
            Assert.True(SpinWait.SpinUntil(() => AndroidAppContext.AndroidAppService != null, 5000));
            // Logged returns the log written while the action runs. The data is the job type, the
            // address text, a three-byte tail and sixteen zero bytes.
            string lLog = TestAndroid.Logged(() => FromBase(Globals.BaseToMobileMessage.JobMessage, new[] { (byte)Globals.JobMessageTypes.OldFormatShowDetails },
                System.Text.Encoding.ASCII.GetBytes("12 High Street"), new byte[] { 0, 7, 0 }, new byte[16]));
            // The activity start in the log shows that the offer brought the program forward.
            Assert.Contains("I/ActivityManager: START Intent { act=android.intent.action.MAIN", lLog);

            PopUp lOffer = Windows.GetPopUpIfPoppedUp("ReceivedJobScreen");
            Assert.NotNull(lOffer);
            Assert.Contains("12 High Street", ScreenTexts());   // a job type that shows its details before it is accepted
            // The extra 100 ms makes sure the tap lands after the accept delay has run out.
            Thread.Sleep(Zaltelio.Parameters.Configuration.Current.Job.AcceptDelayTime + 100);
            // Taps the centre of the offer pop-up itself, not a button inside it.
            Tap(lOffer);

            Assert.Equal(TaxiDataSource.MdtJobStatus.Accepted, TaxiDataSource.Current.JobStatus);
            Assert.Equal("CurrentJobScreen", Windows.FrontScreenName);
            Assert.NotNull(Button(Windows.GetScreen("CurrentJobScreen"), "Shortcut.NoJob.Button"));   // the shipped CommandsMap's job actions
        }

        [Fact]
        public void TheTitleBarShowsTheZoneAndQueuePositionOfABaseStatus()
        {
            Windows.BringToFront("MainMenuScreen");
            // A zone list that names zone 7, so the status below can be shown by zone name.
            TaxiDataSource.Current.ReplaceZones(new[] { new ZoneDataRow(7, "Station", 0) }, new ZonePolygons(), 0);

            // Clear in zone 7, third in the queue at 10:30, vehicle V1 driven by D42.
            FromBase(Globals.BaseToMobileMessage.DefinedNewStatus, new byte[] { 10, 30 << 1, 7, 3, (2 << 3) | 3 },
                System.Text.Encoding.ASCII.GetBytes("V1D42"));

            // Assert.Contains on a string array needs a drawn text equal to the whole string, not
            // just containing it.
            Assert.Contains("Station", ScreenTexts());
            Assert.Contains("3", ScreenTexts());
        }

        // The user password through the numeric entry popup: the right one opens the user menu, an empty one does not.
        [Theory]
        [InlineData(true, "UserMenuScreen")]
        [InlineData(false, "MainMenuScreen")]
        public void NumericEntryReturnsItsValueToTheMainWindow(bool aEnterPassword, string aFrontScreen)
        {
            Windows.BringToFront("MainMenuScreen");
            // The ValueEntryAction tells the main window what to do with the value once OK is
            // pressed.
            sMainWindow.PopUpPasswordEntryScreen("PasswordEntryScreen.Title", 8, ValueEntryAction.UserMenuPassword, false);
            PopUp lEntry = Windows.GetPopUpIfPoppedUp("GenericNumericEntryScreen");
            // The first NumericKeypad in the pop-up; keys are given to it directly rather than
            // tapped.
            NumericKeypad lKeypad = Find<NumericKeypad>(lEntry, k => true);
            // In the false case the loop runs zero times, so OK is pressed on an empty entry.
            foreach (char lDigit in aEnterPassword ? Configuration.Current.Misc.UserPassword : string.Empty)
            {
                lKeypad.OnKeyPressed(lDigit);
            }

            Tap(Button(lEntry, "LargeOkButton"));

            Assert.Null(Windows.GetPopUpIfPoppedUp("GenericNumericEntryScreen"));
            Assert.Equal(aFrontScreen, Windows.FrontScreenName);
        }

        // The shift totals' reset asks through the yes/no popup; yes resets them (the metrology's shift totals) and closes it.
        [Fact]
        public void YesNoPopUpAnswersYes()
        {
            sMainWindow.ShowMeterTotals(true);
            Tap(Button(Windows.GetScreen("MeterTotalsScreen"), "ResetButton"));
            PopUp lQuestion = Windows.GetPopUpIfPoppedUp("GenericYesNoScreen");
            // Joined into one string so the question's key is found even when it is split over
            // several drawn texts.
            Assert.Contains("ConfirmResetShiftTotalsScreen.Question", string.Concat(ScreenTexts()));

            Tap(Button(lQuestion, "YesButton"));

            Assert.Null(Windows.GetPopUpIfPoppedUp("GenericYesNoScreen"));
            // After yes, the totals screen is in front again, not the main menu.
            Assert.Equal("MeterTotalsScreen", Windows.FrontScreenName);
        }

        [Fact]
        public void ShutDownAsksFirstAndNoKeepsTheProgramRunning()
        {
            Windows.BringToFront("MainMenuScreen");
            Tap(Button(Windows.GetScreen("MainMenuScreen"), "ShutDownButton"));
            Assert.NotNull(Windows.GetPopUpIfPoppedUp("ShutDownScreen"));

            // Looked up with GetPopUp, since the check above has already shown the pop-up is open.
            Tap(Button(Windows.GetPopUp("ShutDownScreen"), "NoButton"));

            Assert.Null(Windows.GetPopUpIfPoppedUp("ShutDownScreen"));
            Assert.Equal("MainMenuScreen", Windows.FrontScreenName);
        }

        [Fact]
        public void AReceivedTextMessagePopsUpWithItsText()
        {
            Windows.BringToFront("MainMenuScreen");
            FromBase(Globals.BaseToMobileMessage.UserMessage, System.Text.Encoding.ASCII.GetBytes("Road closed at the bridge"));

            Assert.NotNull(Windows.GetPopUpIfPoppedUp("ReceivedMessageScreen"));
            Assert.Contains("Road closed at the bridge", ScreenTexts());
        }

        [Fact]
        public void ParametersScreensListAGroupAndEditAValue()
        {
            // Starts on the groups list, whose rows are the Configuration's own groups.
            Windows.BringToFront("ParameterTypesScreen");
            Configuration lConfig = Configuration.Current;
            // Takes the first group whose first parameter is not a string, so editing it opens the
            // numeric edit pop-up used below.
            int lGroup = Enumerable.Range(0, lConfig.Count).First(i => ((ParameterTypesDataRow)lConfig[i]).Parameters.Count > 0
                && ((ParameterTypesDataRow)lConfig[i]).Parameters[0].ParameterType != Parameter.Type.String);
            // Selects the group that the Edit button acts on.
            lConfig.SelectItem(lGroup, true);
            Tap(Button(Windows.GetScreen("ParameterTypesScreen"), "EditButton"));

            Assert.Equal("ParametersScreen", Windows.FrontScreenName);
            ParametersDataSource lParameters = ((ParameterTypesDataRow)lConfig[lGroup]).Parameters;
            // The parameters screen's list shows that group's own ParametersDataSource instance.
            Assert.Same(lParameters, Find<ListView>(Windows.GetScreen("ParametersScreen"), l => true).DataSource);

            lParameters.SelectItem(0, true);
            Tap(Button(Windows.GetScreen("ParametersScreen"), "EditButton"));
            PopUp lEdit = Windows.GetPopUpIfPoppedUp("ParameterNumericEditScreen");
            NumericKeypad lKeypad = Find<NumericKeypad>(lEdit, k => true);
            // One backspace for each character of the current value empties the entry before 3 is
            // typed.
            foreach (char lKey in lParameters[0].GetValueString())
            {
                lKeypad.OnKeyPressed('\b');
            }
            lKeypad.OnKeyPressed('3');
            Tap(Button(lEdit, "LargeOkButton"));

            // The value set by OK is read back through the same row of the data source.
            Assert.Equal("3", lParameters[0].GetValueString());
        }
    }
}
