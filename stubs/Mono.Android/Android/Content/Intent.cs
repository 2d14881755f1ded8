// Stand-in for Android.Content.Intent: an action for an activity, a service or broadcast receivers.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly Dictionary<string, object> iExtras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; private set; }

        // The class of the activity or service the intent names.
        internal Type ComponentType { get; private set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            iExtras[name] = value;
            return this;
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object value;
            return (iExtras.TryGetValue(name, out value) && value is int) ? (int)value : defaultValue;
        }
    }
}
