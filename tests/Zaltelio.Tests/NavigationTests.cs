using Android.App;
using Android.Content;
using Android.Content.PM;
using Zaltelio.Core.Gps;
using Zaltelio.Navigation;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Map;
using Xunit;

namespace Zaltelio.Tests
{
    public class NavigationTests
    {
        // An activity on a device with NDrive installed that keeps the intents it starts.
        private class NavigationActivity : Activity
        {
            public readonly List<Intent> Started = new List<Intent>();

            private class Packages : PackageManager
            {
                public override IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags)
                {
                    return new List<PackageInfo> { new PackageInfo { PackageName = "com.ndrive.android" } };
                }

                public override Intent GetLaunchIntentForPackage(string packageName)
                {
                    return new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetPackage(packageName);
                }
            }

            public override PackageManager PackageManager { get; } = new Packages();

            public override void StartActivity(Intent intent)
            {
                Started.Add(intent);
            }
        }

        public NavigationTests()
        {
            TestAndroid.Start();
        }

        [Theory]
        [InlineData(typeof(GoogleNavigationController), "com.google.android.apps.maps", "google.navigation:///?q=51.5,-0.125")]
        [InlineData(typeof(GoogleMapsAppController), "com.google.android.apps.maps", "geo:51.5,-0.125?z=18")]
        [InlineData(typeof(OsmandAppController), "net.osmand.plus", "geo:51.5,-0.125?z=18")]
        [InlineData(typeof(NDriveAppController), "com.ndrive.android", "geo:51.5,-0.125")]
        public void EachNavigationAppIsStartedWithTheDestination(System.Type aController, string aPackage, string aData)
        {
            Activity lMain = AndroidAppContext.MainActivity;
            NavigationActivity lActivity = new NavigationActivity();
            AndroidAppContext.MainActivity = lActivity;
            try
            {
                NavigationAppController lController = (NavigationAppController)System.Activator.CreateInstance(aController);
                lController.ShowAndNavigateTo(MapPoint.FromDegrees(51.5, -0.125));

                Intent lIntent = lActivity.Started.Last();
                Assert.Equal(Intent.ActionView, lIntent.Action);
                Assert.Equal(aPackage, lIntent.Package);
                Assert.Equal(aData, lIntent.Data.ToString());
            }
            finally
            {
                AndroidAppContext.MainActivity = lMain;
            }
        }
    }
}
