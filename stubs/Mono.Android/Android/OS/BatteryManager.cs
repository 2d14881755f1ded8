// Stand-in for Android.OS.BatteryManager: the extras of the battery changed broadcast.
namespace Android.OS
{
    public class BatteryManager : Java.Lang.Object
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
        public const string ExtraPlugged = "plugged";
    }
}
