// Stand-in for Android.OS.Bundle: saved instance state (the host passes null).
namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
    }
}
