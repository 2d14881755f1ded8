/*
 * Drives an Android navigation app, chosen by package name, through intents.
 * ShowNavigationSoftware starts the package's launch intent, NavigateTo opens a geo: URI at zoom
 * 18 restricted to that package, and ShowAndNavigateTo only navigates. Any exception while
 * building or starting an intent is caught and dropped, so a missing app gives the caller no
 * error.
 */
using System;
using System.Globalization;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Map;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Uri = Android.Net.Uri;

namespace Zaltelio.Navigation
{
    public class AndroidNavigationAppController : NavigationAppController
    {
        private string iPackageName;
        
        public AndroidNavigationAppController(string aPackageName)
        {
            iPackageName = aPackageName;
        }

        public override void ShowNavigationSoftware()
        {
            try
            {
                PackageManager pkgManager = AndroidAppContext.MainActivity.PackageManager;
                using (Intent launcher = pkgManager.GetLaunchIntentForPackage(iPackageName))
                {
                    AndroidAppContext.MainActivity.StartActivity(launcher);
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                DisposeUtils.DisposeIfNeeded(ex);
            }
        }

        public override void NavigateTo(MapPoint aMapPoint)
        {
            //open maps with localization on specific coordenates
            try
            {
                // Invariant formatting keeps a dot as the decimal separator whatever the device
                // locale; for example, 51.5 and -0.12 give geo:51.5,-0.12?z=18.
                using (Uri locationUri = Uri.Parse(string.Format(NumberFormatInfo.InvariantInfo, "geo:{0},{1}?z=18", aMapPoint.LatitudeDegrees, aMapPoint.LongitudeDegrees)))
                using (Intent intentMaps = new Intent(Intent.ActionView, locationUri))
                {
                    // Restricting the intent to the package stops Android from offering other map
                    // apps for the same URI.
                    intentMaps.SetPackage(iPackageName);
                    intentMaps.SetFlags(ActivityFlags.NewTask);
                    AndroidAppContext.MainActivity.StartActivity(intentMaps);
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                DisposeUtils.DisposeIfNeeded(ex);
            }

        }

        public override void ShowAndNavigateTo(MapPoint aMapPoint)
        {
            NavigateTo(aMapPoint);
        }
    }
}
