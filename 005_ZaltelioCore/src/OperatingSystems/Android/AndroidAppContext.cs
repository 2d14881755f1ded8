using System;
using Android.App;
using Android.Content;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// The Android context of the app: its main activity and its system services.
    /// </summary>
    public static class AndroidAppContext
    {
        private static ContextWrapper iWrapper;

        public static Activity MainActivity { get; set; }

        /// <summary>
        /// The context for files, packages and services; the main activity unless another is set.
        /// </summary>
        public static ContextWrapper Wrapper
        {
            get { return iWrapper ?? MainActivity; }
            set { iWrapper = value; }
        }

        public static Java.Lang.Object GetSystemService(string aName)
        {
            return Wrapper.GetSystemService(aName);
        }

        public static void RunOnUiThread(Action aAction)
        {
            MainActivity.RunOnUiThread(aAction);
        }
    }
}
