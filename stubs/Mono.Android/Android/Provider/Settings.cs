// Stand-in for Android.Provider.Settings: the system settings (kept in memory) and a stable android_id
// (kept in a file in the app's data folder).
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public static class System
        {
            public const string ScreenBrightnessMode = "screen_brightness_mode";
            public const string AirplaneModeOn = "airplane_mode_on";

            private static readonly Dictionary<string, int> sValues = new Dictionary<string, int>();

            public static bool PutInt(ContentResolver resolver, string name, int value)
            {
                lock (sValues)
                {
                    sValues[name] = value;
                }
                return true;
            }

            public static int GetInt(ContentResolver resolver, string name)
            {
                lock (sValues)
                {
                    int value;
                    // A missing setting gives 0 here; Android's GetInt throws
                    // Settings.SettingNotFoundException.
                    return sValues.TryGetValue(name, out value) ? value : 0;
                }
            }
        }

        public static class Secure
        {
            public const string AndroidId = "android_id";

            private static readonly object sLock = new object();

            public static string GetString(ContentResolver resolver, string name)
            {
                if (name != AndroidId)
                {
                    // Every other secure setting reads as null in this stub, unlike Android, which
                    // returns its stored value.
                    return null;
                }

                lock (sLock)
                {
                    string path = Path.Combine(Context.Folder("").AbsolutePath, "android_id");
                    if (!File.Exists(path))
                    {
                        File.WriteAllText(path, global::System.Guid.NewGuid().ToString("N").Substring(0, 16));
                    }
                    return File.ReadAllText(path).Trim();
                }
            }
        }
    }
}
