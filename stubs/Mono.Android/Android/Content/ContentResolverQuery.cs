// Stand-in for Android.Content.ContentResolver.Query (Mono.Android): the stand-in has no content providers,
// so every query finds nothing (null), as Android does for an unknown provider. (An extension, outside any
// namespace so that callers find it as they find the member; ContentResolver itself is core's stand-in.)
public static class ContentResolverQuery
{
    public static Android.Database.ICursor Query(this Android.Content.ContentResolver aResolver, Android.Net.Uri aUri, string[] aProjection,
                                                 string aSelection, string[] aSelectionArgs, string aSortOrder)
    {
        return null;
    }
}
