// Stand-in for Android.Content.ContentResolver: access to content providers such as the system settings.
namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// The stand-in has no content providers, so every query finds nothing (null), as Android does for an unknown provider.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri aUri, string[] aProjection, string aSelection, string[] aSelectionArgs, string aSortOrder)
        {
            return null;
        }
    }
}
