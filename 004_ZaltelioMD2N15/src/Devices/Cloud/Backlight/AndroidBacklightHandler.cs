/*
 * Controls screen brightness by changing the main activity's window brightness, not the
 * system-wide setting, scaling an integer value against a maximum of 100.
 */
using Android.Provider;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Devices.Backlight
{
    class AndroidBacklightHandler : BacklightHandler
    {
        private const int KMaxBrightness = 100;

        public AndroidBacklightHandler()
            : base(6, 100)
        {
            Settings.System.PutInt(AndroidAppContext.MainActivity.ContentResolver, Settings.System.ScreenBrightnessMode, 0);
        }

        protected override bool SetBrightness(int aValue)
        {
            // The window attributes are changed on the UI thread, so true is returned before the
            // change is applied.
            AndroidAppContext.MainActivity.RunOnUiThread(() =>
            {
                var attributes = AndroidAppContext.MainActivity.Window.Attributes;
                // Window brightness is a float fraction, so 60 becomes 60 / 100 = 0.6f; the 1f
                // factor forces float division, because integer division would give 0.
                attributes.ScreenBrightness = 1f * aValue / KMaxBrightness;
                AndroidAppContext.MainActivity.Window.Attributes = attributes;
            });

            return true;
        }
    }
}
