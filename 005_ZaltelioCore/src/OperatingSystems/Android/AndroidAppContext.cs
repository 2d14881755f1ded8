using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// The Android context of the app: its main activity, its system services, its broadcast receiver
    /// (battery) and its connection to the app's service.
    /// </summary>
    public static class AndroidAppContext
    {
        private static ContextWrapper iWrapper;
        private static View iContentView;

        public static Activity MainActivity { get; set; }

        /// <summary>
        /// The context for files, packages and services; the main activity unless another is set.
        /// </summary>
        public static ContextWrapper Wrapper
        {
            get { return iWrapper ?? MainActivity; }
            set { iWrapper = value; }
        }

        public static AppBroadcastReceiver BroadcastReceiver { get; } = new AppBroadcastReceiver();

        public static AppServiceConnection ServiceConnection { get; } = new AppServiceConnection();

        /// <summary>
        /// The app's service, once it is bound (see IAndroidAppService).
        /// </summary>
        public static IAndroidAppService AndroidAppService { get; private set; }

        public static Java.Lang.Object GetSystemService(string aName)
        {
            return Wrapper.GetSystemService(aName);
        }

        public static bool HavePermission(string aPermission)
        {
            return Wrapper.CheckSelfPermission(aPermission) == Permission.Granted;
        }

        public static void RunOnUiThread(Action aAction)
        {
            MainActivity.RunOnUiThread(aAction);
        }

        /// <summary>
        /// Shows the view in the main activity (from any thread); it is kept for a recreated activity.
        /// </summary>
        public static void SetContentView(View aView)
        {
            iContentView = aView;
            RunOnUiThread(() => MainActivity.SetContentView(aView));
        }

        /// <summary>
        /// Shows the kept view in a recreated main activity.
        /// </summary>
        public static void RestoreContentView()
        {
            if (iContentView != null)
            {
                MainActivity.SetContentView(iContentView);
            }
        }

        /// <summary>
        /// Takes the kept view out of the main activity that is being destroyed.
        /// </summary>
        public static void DetachContentView()
        {
            (iContentView?.Parent as ViewGroup)?.RemoveView(iContentView);
        }

        public class AppBroadcastReceiver : Android.Content.BroadcastReceiver
        {
            public bool OnExternalPower { get; private set; }

            public int BatteryLevel { get; private set; } = 100;

            public override void OnReceive(Context aContext, Intent aIntent)
            {
                if (aIntent.Action == Intent.ActionBatteryChanged)
                {
                    int lLevel = aIntent.GetIntExtra(BatteryManager.ExtraLevel, -1);
                    int lScale = aIntent.GetIntExtra(BatteryManager.ExtraScale, -1);

                    if (lLevel >= 0 && lScale > 0)
                    {
                        BatteryLevel = lLevel * 100 / lScale;
                    }
                    OnExternalPower = aIntent.GetIntExtra(BatteryManager.ExtraPlugged, 0) != 0;
                }
            }
        }

        public class AppServiceConnection : Java.Lang.Object, IServiceConnection
        {
            public void OnServiceConnected(ComponentName aName, IBinder aService)
            {
                AndroidAppBinder lBinder = aService as AndroidAppBinder;
                if (lBinder != null)
                {
                    AndroidAppService = lBinder.Service;
                }
            }

            public void OnServiceDisconnected(ComponentName aName)
            {
                AndroidAppService = null;
            }
        }
    }
}
