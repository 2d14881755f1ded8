// Stand-in for Android.OS.Environment: the state of the external (removable) storage, here always mounted.
namespace Android.OS
{
    public static class Environment
    {
        public const string MediaChecking = "checking";
        public const string MediaMounted = "mounted";
        public const string MediaMountedReadOnly = "mounted_ro";

        public static string ExternalStorageState
        {
            get { return MediaMounted; }
        }
    }
}
