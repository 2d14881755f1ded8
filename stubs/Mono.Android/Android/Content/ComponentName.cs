// Stand-in for Android.Content.ComponentName: names an activity or a service.
namespace Android.Content
{
    public sealed class ComponentName : Java.Lang.Object
    {
    }
}
