// Stand-in for Android.Content.ActivityFlags: how an intent starts an activity.
namespace Android.Content
{
    [global::System.Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }
}
