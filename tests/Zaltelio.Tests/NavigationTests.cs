using Android.App;
using Android.Content;
using Android.Content.PM;
using System.Globalization;
using System.Reflection;
using System.Text;
using Zaltelio.Core.Gps;
using Zaltelio.Geographic;
using Zaltelio.Locales;
using Zaltelio.Navigation;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Map;
using Zaltelio.Taxi.Application;
using Zaltelio.UI.Application;
using Zaltelio.UI.Settings;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    // The built-in map reads Locale.Current and DeviceSecurity.Current.
    [Collection("Locale.Current")]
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

        private readonly NavigationActivity iActivity = new NavigationActivity();

        public NavigationTests()
        {
            TestAndroid.Start();
            DeviceSecurity.Current ??= new DeviceSecurity();
            if (Locale.Current == null)
            {
                Locale.Current = Locale.FromCountryCode(CountryCode.UK);
                Locale.Current.LoadTranslations(CountryCode.UK);
            }
        }

        // Runs aAction with the activity that keeps the intents it starts as the app's main activity.
        private void WithNavigationActivity(System.Action aAction)
        {
            Activity lMain = AndroidAppContext.MainActivity;
            AndroidAppContext.MainActivity = iActivity;
            try
            {
                aAction();
            }
            finally
            {
                AndroidAppContext.MainActivity = lMain;
            }
        }

        // MainWindow picks the navigation app by the map parameter as it creates the map control; navigation goes to it.
        [Theory]
        [InlineData(NavSoftware.GoogleNavigation, "com.google.android.apps.maps", "google.navigation:///?q=51.5,-0.125")]
        [InlineData(NavSoftware.GoogleMaps, "com.google.android.apps.maps", "geo:51.5,-0.125?z=18")]
        [InlineData(NavSoftware.Osmand, "net.osmand.plus", "geo:51.5,-0.125?z=18")]
        [InlineData(NavSoftware.NDrive, "com.ndrive.android", "geo:51.5,-0.125")]
        public void EachNavigationChoiceStartsItsAppWithTheDestination(NavSoftware aChoice, string aPackage, string aData)
        {
            Configuration.Current = new Configuration();
            Configuration.Current.SetParameter((ushort)ParameterIds.Map_NavigationSoftware, ((byte)aChoice).ToString());
            UiTestDevice.Start();
            MainForm lPreviousMain = MainForm.Instance;
            MainWindow lMain = new MainWindow();
            try
            {
                WithNavigationActivity(() =>
                {
                    typeof(MainWindow).GetMethod("CreateMapControl", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lMain, null);
                    Assert.True(lMain.Navigate(MapPoint.FromDegrees(51.5, -0.125), false));
                });
            }
            finally
            {
                NavigationAppController.Instance = null;
                MainForm.Instance = lPreviousMain;
            }

            Intent lIntent = iActivity.Started.Last();
            Assert.Equal(Intent.ActionView, lIntent.Action);
            Assert.Equal(aPackage, lIntent.Package);
            Assert.Equal(aData, lIntent.Data.ToString());
        }

        // The built-in map on the map "Town" in the maps folder (its projection and address file), which the
        // configuration names.
        private static ZaltelioNavigationControl CreateMap()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            string lMapDirectory = Path.Combine(FileSystem.Current.MapsDirectory, "Town");
            Directory.CreateDirectory(lMapDirectory);
            new MapInfo(185000000, 186000000, -400000, -300000).Save(Path.Combine(lMapDirectory, "MapInfo.dat"));
            AddressLookupTests.WriteAddressFile(Path.Combine(lMapDirectory, "AddressData_v2.35.bin"));
            Configuration.Current = new Configuration();
            Configuration.Current.SetParameter((ushort)ParameterIds.Map_MapWorkingDirectory, "Town");

            return new ZaltelioNavigationControl(FileSystem.Current.MapsDirectory, "Town",
                FileSystem.Current.NavigationVoicesDirectory, FileSystem.Current.LogsDirectory);
        }

        [Fact]
        public void TheMapEnginesMessagesDriveTheRoute()
        {
            ZaltelioNavigationControl lMap = CreateMap();
            Assert.True(lMap.CreatedSuccessfully);
            List<string> lEvents = new List<string>();
            lMap.NavigateDestinationSet += s => lEvents.Add("set " + s);
            lMap.RouteCalculated += (s, r) => lEvents.Add("route " + s + " " + r);
            lMap.OffRoute += () => lEvents.Add("off route");

            // The engine's messages (WM_USER + n, lParam, route serial) come through 014's handler.
            MobileMapMessageHandler.OnReceivedMessage(0x402, 1, 0);     // destination set: route 1 asked for
            MobileMapMessageHandler.OnReceivedMessage(0x403, 7, 0);     // an earlier route's: ignored
            MobileMapMessageHandler.OnReceivedMessage(0x403, 7, 1);
            MobileMapMessageHandler.OnReceivedMessage(0x400, 0, 1);     // off route: route 2 asked for
            MobileMapMessageHandler.OnReceivedMessage(0x403, -1, 2);    // no route found

            Assert.Equal(new[] { "set True", "route True False", "off route", "route False True" }, lEvents);
        }

        [Fact]
        public void AnAddressChosenInTheMapsAddressFileIsNavigatedTo()
        {
            // As MainWindow does for the built-in map: the map, its address searcher, and navigation to the address.
            ZaltelioNavigationControl lMap = CreateMap();
            AddressSearcher lSearcher = (AddressSearcher)System.Activator.CreateInstance(
                typeof(AddressSearcher).Assembly.GetType("Zaltelio.UI.Addresses.ZaltelioAddressSearcher"), lMap);
            lSearcher.AddressSelected += (lat, lon) => new GoogleMapsAppController().ShowAndNavigateTo(
                new MapPoint(GlobalPositioning.DegreesToMilliArcSeconds(lat), GlobalPositioning.DegreesToMilliArcSeconds(lon)));

            lSearcher.Order = AddressSearcher.SelectionOrder.PostcodeOnly;
            lSearcher.PageSize = 10;
            lSearcher.Reset();
            AddressLookupDataRow lPostcode = lSearcher.Search("ab3").Single();
            WithNavigationActivity(() => lSearcher.Confirm(lPostcode.Id, "ab3", 0).ToList());

            // AB3 4EF is at 185410000, -350000 milliarcseconds
            string[] lLatLon = iActivity.Started.Single().Data.ToString().Substring(4).Split('?')[0].Split(',');
            Assert.Equal(185410000, GlobalPositioning.DegreesToMilliArcSeconds(double.Parse(lLatLon[0], CultureInfo.InvariantCulture)));
            Assert.Equal(-350000, GlobalPositioning.DegreesToMilliArcSeconds(double.Parse(lLatLon[1], CultureInfo.InvariantCulture)));
        }
    }
}
