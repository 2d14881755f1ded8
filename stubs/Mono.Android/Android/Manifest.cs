// Stand-in for Android.Manifest (Mono.Android): the permission names the program asks about.
namespace Android
{
    public sealed class Manifest
    {
        public static class Permission
        {
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
        }
    }
}
