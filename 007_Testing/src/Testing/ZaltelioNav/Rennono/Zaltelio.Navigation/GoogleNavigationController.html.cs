/*
 * Drives turn-by-turn navigation in the com.google.android.apps.maps package directly instead of
 * through the generic controller. ShowNavigationSoftware launches one fixed activity class of that
 * package, and NavigateTo sends a google.navigation URI with the coordinates to the package.
 * ShowAndNavigateTo only navigates. Both start the activity in a new task and swallow any
 * exception, so a missing or different activity fails silently.
 */
using System;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Map;
using Android.Content;
using Android.Net;
using Uri = Android.Net.Uri;

namespace Zaltelio.Navigation
{
    public class GoogleNavigationController : NavigationAppController
    {
        const string KPackageName = "com.google.android.apps.maps";
        /// <summary>
        /// The activity is addressed by class name; if the installed app has no such class,
        /// StartActivity throws and the catch below absorbs it.
        /// </summary>
        const string KDestinationActivity = "com.google.android.maps.driveabout.app.DestinationActivity";
        public GoogleNavigationController()
        {           
        }

        public override void ShowNavigationSoftware()
        {   

            try
            {
                using(Intent launcher = new Intent(Intent.ActionMain))
                {
                    launcher.AddCategory(Intent.CategoryLauncher);
                    
                    //this one is hardcoded from the manifest of the googlemaps app
                    launcher.SetClassName(KPackageName,KDestinationActivity);
                    
                    launcher.SetFlags(ActivityFlags.NewTask);

                    AndroidAppContext.MainActivity.StartActivity(launcher);
                }
            }
            catch (Exception ex)
            {
                String s = ex.Message;
                DisposeUtils.DisposeIfNeeded(ex);
            }


        
            


        }

        public override void NavigateTo(MapPoint aMapPoint)
        {
            //open maps with localization on specific coordenates
            try
            {
                using (Uri locationUri = Uri.Parse(string.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "google.navigation:///?q={0},{1}", aMapPoint.LatitudeDegrees, aMapPoint.LongitudeDegrees)))
                using (Intent intentMaps = new Intent(Intent.ActionView, locationUri))
                {
                    
                    intentMaps.SetPackage(KPackageName);

                    intentMaps.SetFlags(ActivityFlags.NewTask);

                    AndroidAppContext.MainActivity.StartActivity(intentMaps);
                }
            }
            catch (Exception ex)
            {
                String s = ex.Message;
                DisposeUtils.DisposeIfNeeded(ex);
            }

        }

        public override void ShowAndNavigateTo(MapPoint aMapPoint)
        {
            NavigateTo(aMapPoint);
        }
    }
}
