// Stand-in for Android.Content.IntentFilter: the broadcast actions a receiver takes.
using System.Collections.Generic;

namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> iActions = new List<string>();

        public void AddAction(string action)
        {
            iActions.Add(action);
        }

        public bool HasAction(string action)
        {
            return iActions.Contains(action);
        }
    }
}
