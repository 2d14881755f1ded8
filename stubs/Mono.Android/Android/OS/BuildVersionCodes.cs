// Stand-in for Android.OS.BuildVersionCodes: Android's API levels.
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        Gingerbread = 9,
        JellyBean = 16,
        P = 28,
    }
}
