// Stand-in for Android.Util.DisplayMetrics (Mono.Android): the display's size in pixels.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}
