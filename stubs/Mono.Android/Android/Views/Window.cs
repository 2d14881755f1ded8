// Stand-in for Android.Views.Window (with WindowFeatures, WindowManagerFlags, WindowManagerLayoutParams): records what the activity asks of its window.
using System;

namespace Android.Views
{
    public enum WindowFeatures
    {
        NoTitle = 1
    }

    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        DismissKeyguard = 0x400000
    }

    public class WindowManagerLayoutParams
    {
        /// <summary>0..1, or -1 for the user's preference.</summary>
        public float ScreenBrightness { get; set; } = -1;
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }
        public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();

        public bool RequestFeature(WindowFeatures featureId)
        {
            // Always true; Android throws when the content is already set.
            return true;
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            Flags = (Flags & ~mask) | (flags & mask);
        }
    }
}
