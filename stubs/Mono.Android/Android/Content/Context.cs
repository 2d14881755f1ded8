// Stand-in for Android.Content.Context: the app's environment; its files are folders under the host's
// data folder (environment variable ANDROID_DATA, else a folder in the temporary folder).
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content.PM;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string AudioService = "audio";
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";
        public const string WifiService = "wifi";

        private static readonly ContentResolver sContentResolver = new ContentResolver();
        private static readonly PackageManager sPackageManager = new PackageManager();

        public virtual ContentResolver ContentResolver
        {
            get { return sContentResolver; }
        }

        public virtual PackageManager PackageManager
        {
            get { return sPackageManager; }
        }

        /// <summary>
        /// This gives the context itself, whereas on Android an activity's ApplicationContext is
        /// the app's single application object.
        /// </summary>
        public virtual Context ApplicationContext
        {
            get { return this; }
        }

        public virtual string PackageName
        {
            get { return "com.zaltelio.taxi"; }
        }

        public virtual Java.IO.File FilesDir
        {
            get { return Folder("files"); }
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return Folder(type == null ? Path.Combine("external", "files") : Path.Combine("external", "files", type));
        }

        // The stand-in manager marked [SystemService(name)], or null when the stand-in has none.
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (sServices)
            {
                Java.Lang.Object service;
                if (!sServices.TryGetValue(name, out service))
                {
                    foreach (Type type in typeof(Context).Assembly.GetTypes())
                    {
                        SystemServiceAttribute attribute = (SystemServiceAttribute)Attribute.GetCustomAttribute(type, typeof(SystemServiceAttribute));
                        if (attribute != null && attribute.Name == name)
                        {
                            service = (Java.Lang.Object)Activator.CreateInstance(type, true);
                        }
                    }
                    sServices[name] = service;
                }
                return service;
            }
        }

        private static readonly Dictionary<string, Java.Lang.Object> sServices = new Dictionary<string, Java.Lang.Object>();

        // Every permission the app asks for is granted.
        public virtual Permission CheckSelfPermission(string permission)
        {
            return Permission.Granted;
        }

        // No other app runs here: the intent is written to the log, as Android's activity manager does.
        public virtual void StartActivity(Intent intent)
        {
            Android.Util.Log.Info("ActivityManager", "START " + intent);
        }

        // As on Android, the sticky battery broadcast (here: full, on mains power) is delivered at once.
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (sReceivers)
            {
                sReceivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }

            if (!filter.HasAction(Intent.ActionBatteryChanged))
            {
                return null;
            }

            Intent battery = new Intent(Intent.ActionBatteryChanged)
                .PutExtra(BatteryManager.ExtraLevel, 100)
                .PutExtra(BatteryManager.ExtraScale, 100)
                .PutExtra(BatteryManager.ExtraPlugged, 1);
            // The receiver gets the battery intent synchronously on the caller's thread, before
            // this returns. Android delivers the sticky intent later on the main thread.
            receiver.OnReceive(this, battery);
            return battery;
        }

        public virtual void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (sReceivers)
            {
                sReceivers.RemoveAll(r => r.Key == receiver);
            }
        }

        public virtual void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> receivers = new List<BroadcastReceiver>();
            lock (sReceivers)
            {
                foreach (KeyValuePair<BroadcastReceiver, IntentFilter> r in sReceivers)
                {
                    if (r.Value.HasAction(intent.Action))
                    {
                        receivers.Add(r.Key);
                    }
                }
            }

            // Receivers are called at once on the sender's thread, after the matching ones are
            // copied out of the lock. Android queues each delivery on the receiver's main thread.
            foreach (BroadcastReceiver receiver in receivers)
            {
                receiver.OnReceive(this, intent);
            }
        }

        // Creates the service the intent names and tells the connection on the UI thread.
        public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags)
        {
            // Each call creates a new service instance and ignores the flags, and the connection
            // gets an empty ComponentName. Android reuses a service that is already running.
            Android.App.Service instance = (Android.App.Service)Activator.CreateInstance(service.ComponentType);
            IBinder binder = instance.OnBind(service);
            Looper.MainLooper.Post(() => conn.OnServiceConnected(new ComponentName(), binder));
            return true;
        }

        private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> sReceivers =
            new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        // A folder of the app's data folder (ANDROID_DATA, else one in the temporary folder), made if missing.
        internal static Java.IO.File Folder(string relative)
        {
            string data = global::System.Environment.GetEnvironmentVariable("ANDROID_DATA");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Path.GetTempPath(), "zaltelio-android");
            }

            string path = Path.Combine(data, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
