/*
 * Base for launching and driving an external navigation program. Subclasses supply how to show it
 * and how to navigate to a point. This class tracks the one process it started, under iLock, and
 * can bring that process's main window to the front. A single shared instance is set and read
 * through Instance.
 */
using Zaltelio.Core.Gps;
using Zaltelio.Core.Threading;
using Zaltelio.OperatingSystems;
using System;
using System.Diagnostics;
using System.IO;

namespace Zaltelio.Taxi.Map
{
    public abstract class NavigationAppController
    {

        private const Int32 WM_ACTIVATE = 6;
        private const Int32 WA_ACTIVE = 1;

        private static NavigationAppController iInstance;
        protected Object iLock = new Object();
        private Process iNavigationApp;

        public event SimpleAction NavigationHiding;

        public abstract void ShowNavigationSoftware();
        public abstract void NavigateTo(MapPoint aMapPoint);

        public static NavigationAppController Instance
        {
            get
            {
                return iInstance;
            }

            set
            {
                iInstance = value;
            }
        }

        /// <summary>
        /// Raises NavigationHiding first and then calls the OnNavigationHidden hook, so listeners
        /// run before subclass handling.
        /// </summary>
        public void HideNavigationSoftware()
        {
            if (NavigationHiding != null)
            {
                NavigationHiding();
            }
            OnNavigationHidden();
        }

        public virtual void ShowAndNavigateTo(MapPoint aMapPoint)
        {
            // Shows the program before navigating.
            ShowNavigationSoftware();
            NavigateTo(aMapPoint);
        }

        public virtual void OnNavigationHidden() { }

        /// <summary>
        /// Starts the program only if the file exists. A newly started process replaces the tracked
        /// one, and closing the old Process object releases its handle without ending that program.
        /// </summary>
        protected Boolean StartNavigationApp(String aPath, String aArgs)
        {
            if (File.Exists(aPath))
            {
                Process startedProcess = Process.Start(aPath, aArgs);
                if (startedProcess != null)
                {
                    lock(iLock)
                    {
                        if (iNavigationApp != null) { iNavigationApp.Close(); }
                        iNavigationApp = startedProcess;
                    }
                    return true;
                }
            }
            return false;
        }

        protected void BringNavigationAppToFront()
        {
            Process navigationApp = GetNavigationApp();
            if (navigationApp != null)
            {
                // Sends WM_ACTIVATE with WA_ACTIVE to the main window; nothing is sent when there
                // is no running tracked program.
                OpSystem.Current.SendMessage(navigationApp.MainWindowHandle, WM_ACTIVATE, WA_ACTIVE, 0);
            }
        }

        protected Process GetNavigationApp()
        {
            lock (iLock)
            { 
                // An exited process is reported as null, although it stays tracked until replaced.
                if (iNavigationApp != null && !iNavigationApp.HasExited)
                {
                    return iNavigationApp;
                }
                else
                {
                    return null;
                }

            }
        }
    }
}
