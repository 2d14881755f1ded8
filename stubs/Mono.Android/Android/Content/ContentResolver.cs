// Stand-in for Android.Content.ContentResolver: access to content providers such as the system settings.
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
    }
}
