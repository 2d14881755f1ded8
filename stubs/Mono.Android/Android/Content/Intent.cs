// Stand-in for Android.Content.Intent: an action for an activity, a service or broadcast receivers.
using System;
using System.Collections.Generic;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionAirplaneModeChanged = "android.intent.action.AIRPLANE_MODE";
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

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The packageContext is ignored and only the type is kept, whereas Android builds the
        /// intent's component from the context's package and the class.
        /// </summary>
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

        public Android.Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            Type = null;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public ActivityFlags Flags { get; private set; }

        public Intent AddCategory(string category)
        {
            // A category added twice is listed twice here; Android keeps categories in a set, so
            // it drops the duplicate.
            Categories.Add(category);
            return this;
        }

        public IList<string> Categories { get; } = new List<string>();

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public string Package { get; private set; }

        public Intent SetClassName(string packageName, string className)
        {
            // The package name also becomes Package here; Android puts both names into the
            // component only and leaves Package as it was.
            Package = packageName;
            ClassName = className;
            return this;
        }

        internal string ClassName { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            iExtras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, long value)
        {
            iExtras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            iExtras[name] = value;
            return this;
        }

        // As Android writes an intent in its log.
        public override string ToString()
        {
            string text = "Intent {";
            if (Action != null) text += " act=" + Action;
            if (Categories.Count > 0) text += " cat=[" + string.Join(",", Categories) + "]";
            if (Data != null) text += " dat=" + Data;
            if (Type != null) text += " typ=" + Type;
            if (Flags != 0) text += " flg=0x" + ((int)Flags).ToString("x");
            if (Package != null) text += " pkg=" + Package;
            if (ClassName != null) text += " cmp=" + Package + "/" + ClassName;
            return text + " }";
        }

        public int GetIntExtra(string name, int defaultValue)
        {
            object value;
            return (iExtras.TryGetValue(name, out value) && value is int) ? (int)value : defaultValue;
        }
    }
}
