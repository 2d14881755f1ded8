// Stand-in for Android.OS.Build: the device's make and Android version (a stand-in device on Android 9).
namespace Android.OS
{
    public static class Build
    {
        public const string Manufacturer = "Zaltelio";
        public const string Model = "Stand-in";
        public const string Display = "stand-in";

        public static class VERSION
        {
            public const string Release = "9";

            public static BuildVersionCodes SdkInt
            {
                get { return BuildVersionCodes.P; }
            }
        }
    }
}
