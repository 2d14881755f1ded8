namespace Zaltelio.UI.WindowManagement
{
    using System.Collections.Generic;
    using Zaltelio.UI.Controls;
    using System.Drawing;

    public class WindowManager
    {
        // Format:    [Screen's Name]ScreenTitle = "Screen Title Text"

        // Entries for the WindowHierarchy Dictionary.
        private const string WindowHierarchyFile_ItemStart = "[";
        private const string WindowHierarchyFile_ItemEnd = "]";

        // Entries for the WindowHierarchyTitles Dictionary.
        private const string WindowHierarchyFile_Owner = "Owner";
        private const string WindowHierarchyFile_Text = "DisplayText";
        private const string WindowHierarchyFile_Icon = "Icon";

        private Window iOwnerWindow = null;
        private Dictionary<string, ManagedScreen> iScreens = null;
        private PopUpCollection iPopUps = null;
        private string iFrontScreenName = string.Empty;
        private bool iSplashScreenActive = true;

        public bool PopUpsVisible
        {
            get { return iPopUps.PopUpsVisible; }
        }
        public bool SplashScreenActive
        {
            get { return iSplashScreenActive; }
            set { iSplashScreenActive = value; }
        }

        public string FrontScreenName
        {
            get { return iFrontScreenName; }
        }

        public WindowManager(Window ownerWindow)
        {
            iOwnerWindow = ownerWindow;
            iScreens = new Dictionary<string, ManagedScreen>();
            iPopUps = new PopUpCollection();
        }

        public void SetWindowTitle(string title, bool translate)
        {
            if (iOwnerWindow != null)
            {
                this.iOwnerWindow.SetWindowTitle(title, translate);
            }
        }

        /// <summary>
        /// Add a new screen to our collection.
        /// Only allowed to add screens during the apps startup period, and only previously unadded screens.
        /// </summary>
        /// <param name="screen"></param>
        public void Add(ManagedScreen screen)
        {
            // If this is the first addition to our collection...
            if (iFrontScreenName == string.Empty)
            {
                // The fist screen added will be the first visible screen.
                iFrontScreenName = screen.Name;
            }

            iScreens.Add(screen.Name, screen);
        }

        public void Add(PopUp popUp)
        {
            iPopUps.Add(popUp.Name, popUp);
            popUp.Hidden += new PopUp.OnHiddenDelegate(PopUp_Hidden);
        }

        /// <summary>
        /// Sets the current screen.
        /// Only allowed after the app has hidden the splash screen.
        /// ONLY USE THIS FUNCTION IF NOT SHOWING AN ACTIVATED SCREEN.
        /// </summary>
        /// <param name="aScreenName">Screen to use as the front window.</param>
        public bool SetActiveWindow(string aScreenName)
        {
            // Ignore if we haven't finished starting the app.
            if (iSplashScreenActive == false)
            {
                // Get the managed screen.
                ManagedScreen screen = this.GetScreen(aScreenName);

                // Ignore if we can't find the screen or aren't allowed to show it.
                return DoSetActiveWindow(screen, true);
            }

            return false;
        }

        /// <summary>
        /// Brings a screen to the front of the display.
        /// Only allowed after the app has hidden the splash screen.
        /// </summary>
        /// <param name="screenName">The name of the screen to bring forward.</param>
        /// <returns>True if the screen could be brought forward, otherwise false.</returns>
        public bool BringToFront(string screenName)
        {
            return this.BringToFront(this.GetScreen(screenName), true);
        }

        /// <summary>
        /// Brings a screen to the front of the display.
        /// Only allowed after the app has hidden the splash screen.
        /// </summary>
        /// <param name="aScreenName">The name of the screen to bring forward.</param>
        /// <returns>True if the screen could be brought forward, otherwise false.</returns>
        public bool BringToFront(string aScreenName, bool aNavigateForward)
        {
            return this.BringToFront(this.GetScreen(aScreenName), aNavigateForward);
        }


        /// <summary>
        /// Brings a screen to the front of the display.
        /// Only allowed after the app has hidden the splash screen.
        /// </summary>
        /// <param name="screen">The screen to bring forward.</param>
        /// <returns>True if the screen could be brought forward, otherwise false.</returns>
        public bool BringToFront(ManagedScreen aScreen, bool aNavigateForward)
        {
            // Ignore if we haven't finished starting the app.
            if (this.iSplashScreenActive == false)
            {
                // If we can bring the screen to the front...
                if (DoSetActiveWindow(aScreen, aNavigateForward) == true)
                {
                    // Hide all popups.
                    this.HideAllPopUps();

                    // Hide all the managed scrteens.
                    this.HideAllScreens();

                    // Show the chosen screen.
                    aScreen.Visible = true;

                    // Update the windows title.
                    if (this.iOwnerWindow != null)
                    {
                        this.iOwnerWindow.Invalidate();
                        this.SetWindowTitle(aScreen.Title, aScreen.TranslateTitle);
                        aScreen.OnBroughtToFront();
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ensures the window is in front of everything else when it regains focus.
        /// </summary>
        public void BringToFront()
        {
            if (this.iOwnerWindow != null)
            {
                this.iOwnerWindow.Visible = true;
                this.iOwnerWindow.BringToFront();
                this.iOwnerWindow.Refresh();
            }
        }

        /// <summary>
        /// Displays a PopUp with the specified name.
        /// Only allowed after the app has hidden the splash screen.
        /// </summary>
        /// <param name="popUpName">The name of the popup to show.</param>
        /// <returns>True if it was possible to display the popup, otherwise false.</returns>
        public bool PopUp(string aPopUpName)
        {
            return this.PopUp(this.GetPopUp(aPopUpName));
        }

        /// <summary>
        /// Displays a PopUp control.
        /// Only allowed after the app has hidden the splash screen.
        /// </summary>
        /// <param name="popUp">The popup to show.</param>
        /// <returns>True if it was possible to display the popup, otherwise false.</returns>
        public bool PopUp(PopUp aPopUp)
        {
            //Show the popup
            if (this.iSplashScreenActive == false)
            {
                return ShowPopUp(aPopUp, false);
            }

            return false;
        }

        /// <summary>
        /// Hides the specified popup.
        /// </summary>
        /// <param name="popUpName">The name of the popup to hide.</param>
        public void HidePopUp(string aPopUpName)
        {
            PopUp popup = this.GetPopUp(aPopUpName);
            if (popup != null)
            {
                popup.Visible = false;
                popup.OnSentToBack();
            }
        }

        /// <summary>
        /// Get a screen.
        /// </summary>
        /// <param name="screenName">The name of the screen to retreive.</param>
        /// <returns>The matching screen. Null if not found.</returns>
        public ManagedScreen GetScreen(string screenName)
        {
            ManagedScreen screen = null;
            if (iScreens.TryGetValue(screenName, out screen) == true)
            {
                return screen;
            }
            else
            {
                return null;
            }
        }

        public PopUp GetPopUp(string aPopUpName)
        {
            return iPopUps.GetPopUp(aPopUpName);
        }

        public PopUp GetPopUpIfPoppedUp(string aPopUpName)
        {
            if (iPopUps.IsPoppedUp(aPopUpName))
            {
                return iPopUps.GetPopUp(aPopUpName);
            }
            else
            {
                return null;
            }
        }

        public bool IsPoppedUp(PopUp aPopUp)
        {
            return aPopUp.Visible || iPopUps.IsPoppedUp(aPopUp.Name);
        }

        /// <summary>
        /// Common code for setting a screen to be visible.
        /// </summary>
        /// <param name="aScreen"></param>
        /// <returns></returns>
        private bool DoSetActiveWindow(ManagedScreen aScreen, bool aNavigateForward)
        {
            if (aScreen != null && aScreen.IsValidToShow() == true)
            {
                if (aNavigateForward)
                {
                    aScreen.SetPreviousScreenName(iFrontScreenName);
                    aScreen.OnEnterScreen();
                }
                else
                {
                    //Don't call OnLeaveScreen if the screen didn't change
                    //Cases where we don't navigate forward include restore after battery power, auto-logout, popup hide and receipt
                    if (iFrontScreenName != aScreen.Name)
                    {
                        ManagedScreen oldScreen = this.GetScreen(iFrontScreenName);
                        if (oldScreen != null)
                        {
                            oldScreen.OnLeaveScreen();
                        }
                    }
                }

                iFrontScreenName = aScreen.Name;

                return true;
            }

            return false;
        }

        private void HideAllScreens()
        {
            Dictionary<string, ManagedScreen>.ValueCollection values = this.iScreens.Values;
            foreach (ManagedScreen current in values)
            {
                if (current.Visible)
                {
                    current.Visible = false;
                    current.OnSentToBack();
                }
            }
        }

        private void HideAllPopUps()
        {
            iPopUps.HideAll();
            iPopUps.ResetPopUpZOrder();
        }

        private bool ShowPopUp(PopUp aPopUp, bool aRestoration)
        {
            if (aPopUp != null)
            {
                if (aPopUp.IsValidToShow())
                {
                    iPopUps.HideAll(); //Only one popup may be visible at once

                    //If a popup has been automatically hidden, it is restored without asking it if it wants to be shown first
                    //(the popup that is restored is always the most recently shown one that was automatically hidden)
                    if (!aRestoration)
                    {
                        iPopUps.PoppedUp(aPopUp.Name);
                        aPopUp.OnEnterScreen();
                    }

                    //Hide all the managed scrteens.
                    this.HideAllScreens();

                    //Show the popup
                    aPopUp.Visible = true;

                    //Update the windows title.
                    if (this.iOwnerWindow != null)
                    {
                        this.iOwnerWindow.SetWindowTitle(string.Empty, false);
                        this.iOwnerWindow.Invalidate();
                    }
                    this.SetWindowTitle(aPopUp.Title, aPopUp.TranslateTitle);
                    aPopUp.OnBroughtToFront();

                    return true;
                }
            }

            return false;
        }

        private void PopUp_Hidden(PopUp aPopup)
        {
            string restoreName = string.Empty;

            aPopup.OnLeaveScreen();

            //Restore next popup if there is still one to restore, otherwise restore the screen
            if (iPopUps.PopUpHidden(aPopup.Name, out restoreName))
            {
                ShowPopUp(GetPopUp(restoreName), true);
            }
            else
            {
                BringToFront(iFrontScreenName, false);
            }
        }
    }
}
