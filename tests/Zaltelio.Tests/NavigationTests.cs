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
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.CustomDestinations;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Application;
using Zaltelio.UI.Settings;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    // The built-in map reads Locale.Current and DeviceSecurity.Current.
    [Collection("Locale.Current")]
    public class NavigationTests : System.IDisposable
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

        // The sample map shipped with the program (its projection and address file), as README points the terminal at it.
        private static readonly string sSampleMap = Path.Combine(AppContext.BaseDirectory, "Assets", "Maps", "Sample");

        // The built-in map chosen in the configuration: the shipped sample map.
        private static void ChooseTheBuiltInMap(Configuration aConfiguration)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            aConfiguration.SetParameter((ushort)ParameterIds.Map_NavigationSoftware, ((byte)NavSoftware.Zaltelio).ToString());
            aConfiguration.SetParameter((ushort)ParameterIds.Map_MapWorkingDirectory, sSampleMap);
        }

        [Fact]
        public void TheMapEnginesMessagesDriveTheRoute()
        {
            Configuration.Current = new Configuration();
            ChooseTheBuiltInMap(Configuration.Current);
            ZaltelioNavigationControl lMap = new ZaltelioNavigationControl(FileSystem.Current.MapsDirectory, sSampleMap,
                FileSystem.Current.NavigationVoicesDirectory, FileSystem.Current.LogsDirectory);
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

        // The started main window (ScreensTests) creates its map control with the built-in map chosen.
        private static ScreensTests StartWithTheBuiltInMap()
        {
            ScreensTests lScreens = new ScreensTests();
            MainWindow lMain = ScreensTests.sMainWindow;
            ChooseTheBuiltInMap(Configuration.Current);
            lMain.Invoke(new System.Action(() => typeof(MainWindow).GetMethod("CreateMapControl", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(lMain, null)));
            return lScreens;
        }

        public void Dispose()
        {
            if (BaseMainForm.Map != null)
            {
                ScreensTests.sMainWindow.Controls.Remove(BaseMainForm.Map);
                MapControl.Instance = BaseMainForm.Map = null;
            }
        }

        // A postcode chosen on the address lookup screen: AB1 2CD and AB3 4EF are listed, the first selected; the driver
        // moves down to AB3 4EF (185410000, -350000 milliarcseconds, in Mill Lane) and sends it.
        private static void ChooseAB34EF(ScreensTests aScreens, AddressSearcher.AddressSelectionAction aAction)
        {
            ScreensTests.sMainWindow.StartAddressLookup(AddressSearcher.SelectionOrder.PostcodeOnly, aAction);
            TaxiDataSource.Current.LookupAddresses.MoveSelectedDown();
            aScreens.Tap(ScreensTests.Button(ScreensTests.Windows.GetPopUp("AddressLookupScreen"), "SendButton"));
        }

        [Fact]
        public void AnAddressChosenOnTheLookupScreenIsNavigatedToOnTheMap()
        {
            ScreensTests lScreens = StartWithTheBuiltInMap();

            // NavigateScreen's postcode search: the map screen asks to confirm the destination.
            ChooseAB34EF(lScreens, AddressSearcher.AddressSelectionAction.Navigate);
            Assert.Equal("ConfirmNavigationScreen", ScreensTests.Windows.FrontScreenName);
            ManagedScreen lMapScreen = ScreensTests.Windows.GetScreen("MapScreen");
            MapPoint lDestination = (MapPoint)lMapScreen.GetType().GetField("iDestination", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lMapScreen);
            Assert.Equal((185410000, -350000), (lDestination.LatitudeMilliArcSeconds, lDestination.LongitudeMilliArcSeconds));

            lScreens.Tap(ScreensTests.Button(ScreensTests.Windows.GetScreen("ConfirmNavigationScreen"), "OkButton"));
            object lEngine = typeof(ZaltelioNavigationControl).GetField("iMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(MapControl.Instance);
            Assert.NotNull(lEngine.GetType().GetProperty("Destination").GetValue(lEngine));
        }

        [Fact]
        public void APostcodeChosenAsTheDestinationIsSelectedWithItsStreet()
        {
            ScreensTests lScreens = StartWithTheBuiltInMap();

            // SelectDestinationScreen's postcode search: the data layer's chosen destination, named by its street.
            ChooseAB34EF(lScreens, AddressSearcher.AddressSelectionAction.SelectDestination);
            FavouriteAddressDataRow lChosen = (FavouriteAddressDataRow)typeof(TaxiDataSource).GetField("iChosenDestination", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(TaxiDataSource.Current);
            Assert.Equal(("MILL LANE", 185410000, -350000), (lChosen.Street, lChosen.Coordinate.LatitudeMilliArcSeconds, lChosen.Coordinate.LongitudeMilliArcSeconds));
            Assert.False(ScreensTests.Windows.GetPopUp("AddressLookupScreen").Visible);
        }

        [Fact]
        public void ACustomDestinationPlacedOnTheMapIsNavigatedTo()
        {
            ScreensTests lScreens = StartWithTheBuiltInMap();
            MapControl.Instance.LockMapTo(-350000, 185410000);     // the driver has moved the map to AB3 4EF

            // Added on the custom destinations screen: named, then placed where the map stands.
            ScreensTests.Windows.BringToFront("CustomDestinationsScreen");
            lScreens.Tap(ScreensTests.Button(ScreensTests.Windows.GetScreen("CustomDestinationsScreen"), "CustomDestinationsScreen.AddButton"));
            PopUp lName = ScreensTests.Windows.GetPopUpIfPoppedUp("CustomDestinationNameScreen");
            lName.GetType().GetProperty("Value").SetValue(lName, "Depot");
            lScreens.Tap(ScreensTests.Button(lName, "LargeOkButton"));
            Assert.Equal("CustomDestinationLocationScreen", ScreensTests.Windows.FrontScreenName);
            lScreens.Tap(ScreensTests.Button(ScreensTests.Windows.GetScreen("CustomDestinationLocationScreen"), "OkButton"));

            // Chosen in the list and navigated to: the map screen asks to confirm it.
            CustomDestinationDataSource lDestinations = TaxiDataSource.Current.CustomDestinations;
            lDestinations.SelectItem(Enumerable.Range(0, lDestinations.Count).Single(i => lDestinations[i].Name == "Depot"), true);
            lScreens.Tap(ScreensTests.Button(ScreensTests.Windows.GetScreen("CustomDestinationsScreen"), "CustomDestinationsScreen.NavigateButton"));
            Assert.Equal("ConfirmNavigationScreen", ScreensTests.Windows.FrontScreenName);
            ManagedScreen lMapScreen = ScreensTests.Windows.GetScreen("MapScreen");
            MapPoint lDestination = (MapPoint)lMapScreen.GetType().GetField("iDestination", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lMapScreen);
            // (back from the map's grid: within 100 milliarcseconds, 3 m)
            Assert.InRange(lDestination.LatitudeMilliArcSeconds, 185409900, 185410100);
            Assert.InRange(lDestination.LongitudeMilliArcSeconds, -350100, -349900);
        }
    }
}
