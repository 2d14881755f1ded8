/*
 * Launches the Navitel program from removable storage and hands it a destination. NavigateTo
 * stores the point and enables a one-second UI timer. On each tick the operating-system layer is
 * asked to go to the point's coordinates, and the timer stops only once that call returns true, so
 * delivery is retried every second until it succeeds.
 */
using System;
using System.IO;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Map;

namespace Zaltelio.Navigation
{
	public class NavitelAppController : NavigationAppController
	{
        private ZaltelioTimer iNavigateTimer;
        private MapPoint iMapPoint;
        
        public NavitelAppController():base()
		{
			iNavigateTimer = OpSystem.Current.CreateUiTimer(OnNavigateTimerTick, 1000);
        }

        public override void ShowNavigationSoftware()
        {
            string navitelPath = string.Concat(Zaltelio.Devices.Device.Current.GetRemovableStorageRootFolder(),
                                               Path.DirectorySeparatorChar,
                                               "Navitel",
                                               Path.DirectorySeparatorChar,
                                               "Navitel.exe");
            StartNavigationApp(navitelPath, string.Empty);
        }

        public override void NavigateTo(MapPoint aMapPoint)
        {
            // A new point while the timer is still running redirects the pending retries to the
            // newest destination.
            iMapPoint = aMapPoint;
            iNavigateTimer.Enabled = true;
        }

        private void OnNavigateTimerTick(object aSender, EventArgs aArgs)
        {
            if (OpSystem.Current.NavitelGoToLocation(iMapPoint.LatitudeDegrees, iMapPoint.LongitudeDegrees) == true)
            {
                iNavigateTimer.Enabled = false;
            }
        }

    }
}
