// Stand-in for Android.Content.PM's LaunchMode, ConfigChanges and ScreenOrientation.
namespace Android.Content.PM
{
    public enum LaunchMode
    {
        SingleTask = 2,
    }

    [global::System.Flags]
    public enum ConfigChanges
    {
        Mcc = 1,
        Mnc = 2,
        Orientation = 0x80,
    }

    public enum ScreenOrientation
    {
        Landscape = 0,
        Portrait = 1,
        SensorLandscape = 6,
        SensorPortrait = 7,
    }
}
