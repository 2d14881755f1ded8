// Stand-in for Android.Views.IWindowManager and Display (Mono.Android): the window service and its one display,
// 800 x 480 pixels unless the host sets another size.
namespace Android.Views
{
    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public sealed class Display : Java.Lang.Object
    {
        private static int sWidth = 800;
        private static int sHeight = 480;

        /// <summary>The host's part: the display's size in pixels.</summary>
        public static void SetHostSize(int aWidth, int aHeight)
        {
            sWidth = aWidth;
            sHeight = aHeight;
        }

        public void GetMetrics(Android.Util.DisplayMetrics aMetrics)
        {
            aMetrics.WidthPixels = sWidth;
            aMetrics.HeightPixels = sHeight;
        }
    }

    [Android.Content.SystemService("window")]
    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        private WindowManager()
        {
        }

        public Display DefaultDisplay { get; } = new Display();
    }
}
