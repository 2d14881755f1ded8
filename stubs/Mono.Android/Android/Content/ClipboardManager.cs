// Stand-in for Android.Content.ClipboardManager and ClipData (Mono.Android): nothing puts a clip on the clipboard.
using System.Collections.Generic;

namespace Android.Content
{
    [SystemService("clipboard")]
    public class ClipboardManager : Java.Lang.Object
    {
        private ClipboardManager()
        {
        }

        public bool HasPrimaryClip
        {
            get { return PrimaryClip != null; }
        }

        public ClipData PrimaryClip { get; private set; }
    }

    public class ClipData : Java.Lang.Object
    {
        private readonly List<Item> iItems = new List<Item>();

        /// <summary>
        /// No item is ever added, so any index throws ArgumentOutOfRangeException.
        /// </summary>
        public Item GetItemAt(int aIndex)
        {
            return iItems[aIndex];
        }

        public class Item : Java.Lang.Object
        {
            public string Text { get; private set; }
        }
    }
}
