using System;
using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.UI.Drawing;
using Zaltelio.UI.Controls;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// Base for screens placed by a screen controller. Each one fills the area below the title bar
	/// and starts hidden.
	/// </summary>
	public class ManagedScreen : Control
	{
        private string iName;
        private string iTitle;
        /// <summary>
        /// The flag defaults to true, while Title returns the stored text unchanged; only the flag
        /// records whether the title should be translated.
        /// </summary>
        private bool iTranslateTitle = true;

        public string Name
        {
            get { return iName; }
            set { iName = value; }
        }
        
        public string Title
        {
            get { return iTitle; }
            set { iTitle = value; }
        }
        
        public bool TranslateTitle
        {
        	get { return iTranslateTitle; }
        	set { iTranslateTitle = value; }
        }
		
        ///<summary>
        /// Instruct the screen that it is now visible on top of all other screens that are also
        /// visible.
        /// Useful for graphics that need to be kept up-to-date such as running totals or
        /// volatile information.
        /// Can be overridden by sub-classes that need
        /// to do additional processing when their screen comes to the foreground.
        /// NB If a new screen is displayed over the top of the current screen this event will
        /// also be fired.
        ///</summary>
        public virtual void OnBroughtToFront() {}

        ///<summary>
        /// Instruct the screen that it is no longer visible on top of all other screens that are also
        /// visible.
        /// Can be overridden by sub-classes that need
        /// to do additional processing when their screen goes to the background.
        /// NB Because we are aloowing transparent screens this event is only fired
        /// when all other screens are hidden and the start screen becomes visible.
        ///</summary>
        public virtual void OnSentToBack() {}

        /// <summary>
        /// Instruct the screen that it is becoming
        /// the focus of the user interaction. Because of different back and front
        /// handling needs, these are different methods.
        /// </summary>
        public virtual void OnEnterScreen() {}

        /// <summary>
        /// Instruct the screen that it is at the start of a transition
        /// to a new screen. Because of different back and front
        /// handling needs, these are different methods.
        /// </summary>
        public virtual void OnLeaveScreen() {}
        
        ///<summary>
        /// Return false if the screen is not ready to be displayed (e.g. when building a menu where
        /// it cannot display because no items have been added to it) so the controller can move
        /// to the next valid screen in the navigation chain.
        ///</summary>
        public virtual bool IsValidToShow()
        {
            // By default a screen is always ready to show, so the controller never skips it.
            return true;
        }
        
        ///<summary>
        /// If the previous screen set up a particular screen name using a layout manager then
        /// it knows this information. Screens different from the HomeScreen will be replaced so
        /// the previous screen has to tell them what their name is.
        ///</summary>
        public virtual void SetPreviousScreenName(String aName)
        {
        }

		/// <summary>
		/// Position and size are taken once, from the device's current screen logistics. For
		/// example, a 320 x 240 screen with a 24 px title bar gives location (0, 24) and size 320 x
		/// 216.
		/// </summary>
		public ManagedScreen(String aName, String aTitle)
		: base()
		{
			iName = aName;
			iTitle = aTitle;

    		ScreenLogistics screenLogistics = Device.Current.ScreenLogistics;

			// managed screens are positioned below the title bar and expand to fill the available space
			this.Location = new Point(0, screenLogistics.TitleBarHeight);
			this.Size = new Size(screenLogistics.Width, screenLogistics.Height - screenLogistics.TitleBarHeight);
			// The screen starts hidden, so it draws nothing until something makes it visible.
			this.Visible = false;
		}
	}
}
