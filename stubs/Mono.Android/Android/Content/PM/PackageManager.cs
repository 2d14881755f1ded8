// Stand-in for Android.Content.PM.PackageManager: the installed apps and the device's features
// (no other apps, no optional features on the stand-in).
using System.Collections.Generic;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public virtual Intent GetLaunchIntentForPackage(string packageName)
        {
            return null;
        }

        public bool HasSystemFeature(string name)
        {
            return false;
        }

        public virtual IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags)
        {
            return new List<PackageInfo>();
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    [global::System.Flags]
    public enum PackageInfoFlags
    {
    }
}
