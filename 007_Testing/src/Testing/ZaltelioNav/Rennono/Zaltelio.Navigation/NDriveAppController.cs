/*
 * Finds an installed app by package-name prefix once at construction and drives it with intents.
 * NavigateTo converts the point's milliarcsecond coordinates to degrees and sends a geo: URI
 * through the app's launch intent, switched to a view action. Both public methods do nothing when
 * no matching package was found.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Core.Gps;
using Zaltelio.Taxi.Map;
using Zaltelio.OperatingSystems;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Uri = Android.Net.Uri;

namespace Zaltelio.Navigation
{
	public class NDriveAppController : NavigationAppController
	{
		/// <summary>
		/// Milliarcseconds per degree, 3,600 arcseconds times 1,000; for example, 185,400,000 mas
		/// divided by 3.6e6 is 51.5 degrees.
		/// </summary>
		const double NDRIVE_MILLIARCSECONDS_TO_DECIMALDEGREES_FACTOR = 3.6e+6;

		private string iPackageName = null;

		public NDriveAppController ()
		{
			iPackageName = FindPackage ("com.ndrive.");
		}
		
		public override void ShowNavigationSoftware()
		{					
			if(!String.IsNullOrEmpty(iPackageName))
			{
				using(Intent launcher = GetLaunchIntent())
				{
					AndroidAppContext.MainActivity.StartActivity(launcher);
				}
			}			
		}

		public override void NavigateTo(MapPoint aMapPoint)
		{
			if(!String.IsNullOrEmpty(iPackageName))
			{
				//convert millarcsec to degree
				double latDeg = aMapPoint.LatitudeMilliArcSeconds / NDRIVE_MILLIARCSECONDS_TO_DECIMALDEGREES_FACTOR;
            	double lonDeg = aMapPoint.LongitudeMilliArcSeconds / NDRIVE_MILLIARCSECONDS_TO_DECIMALDEGREES_FACTOR;

				string uriStr = String.Format(System.Globalization.NumberFormatInfo.InvariantInfo, "geo:{0},{1}", latDeg, lonDeg);
				using(Intent launcher = GetLaunchIntent())				
				{
					launcher.SetAction(Intent.ActionView);
					launcher.SetData(Uri.Parse(uriStr));								
					AndroidAppContext.MainActivity.StartActivity(launcher);
				}
			}
		}

		private String FindPackage(String aPrefix)
		{
			// The first package in the installed list whose name starts with the prefix wins; null
			// means none, and that disables both public methods.
			IList<PackageInfo> pkgs = AndroidAppContext.MainActivity.PackageManager.GetInstalledPackages(0);
			
			foreach(PackageInfo pkg in pkgs)
			{
				if(pkg.PackageName.StartsWith(aPrefix))
					return pkg.PackageName;
			}

			return null;
		}

		private Intent GetLaunchIntent()
		{
			return AndroidAppContext.MainActivity.PackageManager.GetLaunchIntentForPackage(iPackageName);
		}
	}
}
