/*
 * Hosts the app as a single full-screen launcher activity. On first creation it builds the
 * process-wide OS and device objects, loads the UI settings and shows a splash screen while a
 * background thread starts the main window. On later creations it reuses those objects and
 * restores the existing content view. While it is alive, it listens for Bluetooth discovery and
 * battery broadcasts through the shared receiver, and it binds the background service each time it
 * starts.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Zaltelio.Core;
using Zaltelio.Core.Threading;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.UI.CommonScreens;
using System.Threading;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Application;
using Zaltelio.Devices;
using Zaltelio.UI.Settings;
using Zaltelio.UI.Controls;
using Zaltelio.Droid;

namespace Zaltelio.Droid
{

    [Activity(Label = "@string/ApplicationName", Icon = "@drawable/zalteliologo", MainLauncher = true, LaunchMode = LaunchMode.SingleTask, ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Orientation)]
    public class TaxiActivity : Activity
    {
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate(bundle);

            AndroidAppContext.MainActivity = this;

            // A null OpSystem.Current means no app state exists yet, so everything is built;
            // otherwise the activity is being recreated and keeps the existing objects.
            if (OpSystem.Current == null)
            {
                OpSystem.Current = new AndroidOS();
                Device.Current = new AndroidDevice(true);
                UserInterfaceSettings.Load();

                // SetupWindow runs before any content view is set, because Android rejects
                // Window.RequestFeature once content has been added.
                SetupWindow();

                StartUpMainForm();
            }
            else
            {
                SetupWindow();
                AndroidAppContext.RestoreContentView();
            }

            // The receiver is registered on every creation and unregistered in OnDestroy, so
            // registrations stay paired across recreation; battery broadcasts feed the values
            // AndroidDevice reads.
            IntentFilter lIntentFilter = new IntentFilter();
            lIntentFilter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
            lIntentFilter.AddAction(BluetoothDevice.ActionFound);
            lIntentFilter.AddAction(Intent.ActionBatteryChanged);
            RegisterReceiver(AndroidAppContext.BroadcastReceiver, lIntentFilter);
        }

        protected override void OnDestroy()
        {
            UnregisterReceiver(AndroidAppContext.BroadcastReceiver);
            AndroidAppContext.DetachContentView();

            base.OnDestroy();

            // Only a real finish ends the whole process, so static state does not carry over; a
            // destroy for recreation keeps the process and its objects.
            if (IsFinishing)
            {
                System.Environment.Exit(0);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // AutoCreate starts the service if it is not running; ServiceConnection receives the
            // binder.
            Intent lIntent = new Intent(ApplicationContext, typeof(ZaltelioService));
            BindService(lIntent, AndroidAppContext.ServiceConnection, Bind.AutoCreate);
        }

        /// <summary>
        /// Back never closes the activity: base is not called, and the only action is calling
        /// OnResume when the main form exists but is hidden.
        /// </summary>
        public override void OnBackPressed()
        {
            MainForm lMainForm = MainForm.Instance;
            if (lMainForm != null && !lMainForm.Visible)
            {
                OnResume();
            }
        }

        /// <summary>
        /// Returning true consumes every long key press, so none reaches the default handling.
        /// </summary>
        public override bool OnKeyLongPress(Keycode keyCode, KeyEvent e)
        {
            return true;
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnResume()
        {
            // Invalidating the main form makes it redraw when the activity comes back to the
            // foreground.
            MainForm lMainForm = MainForm.Instance;
            if (lMainForm != null)
            {
                lMainForm.Invalidate();
            }
            base.OnResume();
        }

        private void SetupWindow()
        {
            ScreenOrientation lOrientation = GetOrientation();

            if (RequestedOrientation != lOrientation)
            {
                RequestedOrientation = lOrientation;
            }

            Window.RequestFeature(WindowFeatures.NoTitle);
            Window.SetFlags(WindowManagerFlags.Fullscreen | WindowManagerFlags.DismissKeyguard | WindowManagerFlags.KeepScreenOn, WindowManagerFlags.Fullscreen | WindowManagerFlags.DismissKeyguard | WindowManagerFlags.KeepScreenOn);
        }

        private ScreenOrientation GetOrientation()
        {
            // Bit 0 of the orientation setting selects landscape: a value of 3 gives 3 & 1 = 1,
            // which is landscape, and 2 gives 0, which is portrait.
            var lIsLandscape = (((int)UserInterfaceSettings.Orientation & 1) == 1);
            Device.Current.FixScreenOrientation(!lIsLandscape);

            // Gingerbread and later get the sensor variants, which allow flipping within the
            // chosen orientation; older versions get the fixed one.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Gingerbread)
            {
                if (lIsLandscape)
                {
                    return ScreenOrientation.SensorLandscape;
                }

                return ScreenOrientation.SensorPortrait;
            }

            if (lIsLandscape)
            {
                return ScreenOrientation.Landscape;
            }

            return ScreenOrientation.Portrait;
        }

        private void StartUpMainForm()
        {
            // The splash screen is shown at once on the UI thread. The startup thread waits one
            // second, starts logging, then creates the main window and hands it the splash screen.
            SplashScreen lSplashScreen = new SplashScreen();
            AndroidAppContext.SetContentView(lSplashScreen.Frame);

            ZaltelioThread lThread = new ZaltelioThread("Startup", delegate()
            {
                System.Threading.Thread.Sleep(1000);
                ZaltelioThread.StartLogging();

                MainWindow lMainWindow = new MainWindow();
                lMainWindow.SplashScreen = lSplashScreen;
                lMainWindow.StartUpMainForm();
            });

            lThread.Start();
        }
    }
}
