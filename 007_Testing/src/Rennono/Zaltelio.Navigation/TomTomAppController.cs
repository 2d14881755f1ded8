/*
 * Starts the TomTom Navigator program, brings its window forward and sends it a destination, using
 * three UI timers. ShowNavigationSoftware raises a starting flag and arms a 500 ms timer; its
 * single tick launches or reuses the process, activates its window and clears the flag. NavigateTo
 * arms a one-second timer that waits for that flag to clear and then sends the route once. A 100
 * ms timer runs while the program is shown and hides it again if the process has exited, and
 * OnNavigationHidden stops that timer.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Threading;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Map;
using Zaltelio.UI.Controls;

namespace Zaltelio.Navigation
{
	public class TomTomAppController : NavigationAppController
	{
        private enum WMActivateType
        {
            WA_INACTIVE = 0,
            WA_ACTIVE = 1,
            WA_CLICKACTIVE = 2
        }

        private const int WM_ACTIVATE = 6;
        private const string KTomTomExe = "TomTom Navigator.exe";

        private ZaltelioTimer iTimerRestoreView;
        private ZaltelioTimer iTimerStartNavSoft;
        private ZaltelioTimer iTimerNav;
        private Process iNavSoftwareProcess;

        /// <summary>
        /// Set from ShowNavigationSoftware until the start tick finishes; while it is set,
        /// timerNav_Tick leaves its timer running and retries, so a destination is not sent before
        /// the launch.
        /// </summary>
        private bool iTTNAppStarting;
        /// <summary>
        /// Cleared once the program has been activated; the restore-view tick only hides the
        /// program while this is false.
        /// </summary>
        private bool iAppOnTop = true;
        private MapPoint iMapPoint = MapPoint.Invalid;

        public TomTomAppController()
        {
            iTimerStartNavSoft = OpSystem.Current.CreateUiTimer(timerStartNavSoft_Tick, 500);
            iTimerRestoreView = OpSystem.Current.CreateUiTimer(timerRestoreView_Tick, 100);
            iTimerNav = OpSystem.Current.CreateUiTimer(timerNav_Tick, 1000);
        }

        public override void ShowNavigationSoftware()
        {
            iTTNAppStarting = true;
            iTimerStartNavSoft.Enabled = true;
        }

        public override void NavigateTo(MapPoint aMapPoint)
        {
            iMapPoint = aMapPoint;
            iTimerNav.Enabled = true;
        }

        public override void OnNavigationHidden()
        {
            iTimerRestoreView.Enabled = false;
            iAppOnTop = true;
        }

        #region " Event Handlers "

        private void timerStartNavSoft_Tick(object sender, EventArgs e)
        {
            // Turned off first so this one-shot timer launches once per request, even though the
            // launch below can block for three seconds.
            iTimerStartNavSoft.Enabled = false;
            StartNavigationSoftware();
            ReallyShowNavigationSoftware();
            iTTNAppStarting = false;
        }

        private void timerRestoreView_Tick(object sender, EventArgs e)
        {
            if (!iAppOnTop && iNavSoftwareProcess != null && iNavSoftwareProcess.HasExited)
            {
                HideNavigationSoftware();
            }
        }

        private void timerNav_Tick(object sender, EventArgs e)
        {
            if (!iTTNAppStarting)
            {
                iTimerNav.Enabled = false;

                // The destination is sent at most once per NavigateTo call; if the process is
                // absent or has exited it is dropped, and any exception from the send is ignored.
                if (iNavSoftwareProcess != null && !iNavSoftwareProcess.HasExited)
                {
                    try
                    {
                        OpSystem.Current.NavigateToTomTomRoute(iMapPoint.LatitudeDegrees, iMapPoint.LongitudeDegrees);
                    }
                    catch
                    {
                        // Ignore these exceptions.
                    }
                }
            }
        }

        #endregion

        // Private methods.

        private void StartNavigationSoftware()
        {
            bool startProcess = false;

            // Start navigation software if not already running.
            if (iNavSoftwareProcess == null)
            {
                // An exited process object is kept and started again with its file name set anew,
                // rather than replaced.
                iNavSoftwareProcess = new Process();
                startProcess = true;
            }
            else if (iNavSoftwareProcess.HasExited)
                startProcess = true;

            if (startProcess)
            {
                string path;
                if (GetNavSoftwarePath(out path))
                {
                    iNavSoftwareProcess.StartInfo.FileName = path;
                    if (iNavSoftwareProcess.Start())
                    {
                        OpSystem.Current.ShowWaitCursor(true);
                        // This blocks the UI thread, so timers on that thread do not tick during
                        // the wait.
                        Thread.Sleep(3000);     // Wait until Tom Tom is up and running.
                        OpSystem.Current.ShowWaitCursor(false);
                    }
                    else
                        iNavSoftwareProcess = null;
                }
                else
                    iNavSoftwareProcess = null;
            }
        }

        /// <summary>
        /// Roots are tried in order: program files, removable storage, installation folder, and the
        /// first hit wins; on failure the caller drops the process object so the next request
        /// starts over.
        /// </summary>
        private bool GetNavSoftwarePath(out string aPath)
        {
            // Get the path to navsoftware directory.
            return GetNavSoftwarePath(OpSystem.Current.GetProgramFilesPath(), out aPath) ||
                     GetNavSoftwarePath(global::Zaltelio.Devices.Device.Current.GetRemovableStorageRootFolder(), out aPath) ||
                     GetNavSoftwarePath(Devices.Device.Current.GetInstallationRootFolder(), out aPath);
        }

        /// <summary>
        /// Tries aRoot\Navigator and then aRoot\TOMTOM; for example, root X gives
        /// X\Navigator\TomTom Navigator.exe first.
        /// </summary>
        private bool GetNavSoftwarePath(string aRoot, out string aPath)
        {
            aPath = aRoot + @"\Navigator\" + KTomTomExe;
            if (File.Exists(aPath))
                return true;

            aPath = aRoot + @"\TOMTOM\" + KTomTomExe;
            if (File.Exists(aPath))
                return true;

            return false;
        }

        private void ReallyShowNavigationSoftware()
        {
            if (iNavSoftwareProcess != null && !iNavSoftwareProcess.HasExited)
            {
                iTimerRestoreView.Enabled = true;
                OpSystem.Current.SendMessage(iNavSoftwareProcess.MainWindowHandle, WM_ACTIVATE, (int)WMActivateType.WA_ACTIVE, 0);
                iAppOnTop = false;

                try
                {
                    // TomTom brings it self to the front AFTER the WM_ACTIVATE message has been sent.
                    OpSystem.Current.BringTomTomToFront();
                }
                catch
                {
                }
            }
        }
	}
}
