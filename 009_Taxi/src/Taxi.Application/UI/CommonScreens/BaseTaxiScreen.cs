using System.Drawing;
using Zaltelio.Taxi.Data;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.UI.CommonScreens
{
	/// <summary>
	/// Generic format for any UI screen for the taxi application.
	/// </summary>
	public class BaseTaxiScreen : ManagedScreen
	{
		private Zaltelio.Taxi.UI.Controls.Meter iMeter = null;
		private SideBar iSideBar1 = null;
		private SideBar iSideBar2 = null;
		/// <summary>
		/// Stays empty until SetPreviousScreenName is called; Back then passes an empty name.
		/// </summary>
		private string iPreviousScreenName = string.Empty;


		/// <summary>
		/// Construtor.
		/// </summary>
		public BaseTaxiScreen(string aName, string aTitle) : base(aName, aTitle)
		{
		}


		/// <summary>
		/// Sets the name of the screen that was being viewed when this screen was raised or
		/// brought in to view.
		/// </summary>
		/// <param name="aName">The other screen's name.</param>
		public override void SetPreviousScreenName(string aName)
		{
			// The screen's own name is ignored, so raising it again never makes Back return to
			// itself.
			if (aName != Name)
			{
				iPreviousScreenName = aName;
			}
		}


		/// <summary>
		/// Called during initialisation.  Intended to be overridden by descendant classes to
		/// initialise their content.
		/// </summary>
		protected virtual void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
		}


		/// <summary>
		/// Called during initialisation.  Intended to be overridden by descendant classes to
		/// initialise their content.
		/// </summary>
		protected virtual void InitialiseSidebars(ScreenLogistics aScreen)
		{
		}


		/// <summary>
		/// Initialises the screen.
		/// </summary>
		protected void BaseInitialise(bool aShowMeter)
		{
			ScreenLogistics lScreen = Device.Current.ScreenLogistics;

			// We want to initialise the meter first, as the created controls need to adapt to its
			// layout.  Ordinary screens are in landscape mode, and will therefore get the meter
			// on the side.  Only certain screens are horizontal-only, so we need to initialise
			// a smaller meter and exclude its area from the rest of the screen.
			Rectangle lRect;
			// In portrait the meter is built against the full screen before the sidebars.
			// GetMainRect then removes MeterHeight from the top.
			if (aShowMeter && lScreen.IsPortrait)
			{
				// Horizontally-fixed screens will ignore the overlap between the status bar and
				// the caller.  Controls can move out of the way of the meter if the work out the
				// space available by removing rectangles from the overall area that they're
				// allowed to go.
				lRect = new Rectangle(0, 0, Width, Height);
				iMeter = Zaltelio.Taxi.UI.Controls.Meter.CreateSmallMeter(ref lRect);
			}

			// Sidebars created here through GetSideBar are excluded by GetMainRect below. Sidebars
			// created later are not.
			InitialiseSidebars(lScreen);
			Rectangle lMainRect = GetMainRect();		// This may have changed by the InitialiseSidebars() method.

			int lSpacing = lScreen.ControlSpacing;
			if (aShowMeter && !lScreen.IsPortrait)
			{
				// Initialise the meter next, as the created controls may move out of the way of
				// the meter.
				if (iSideBar1 == null)
				{
					// The location of the menu is the same as the current location.
					lMainRect.Inflate(-lSpacing, 0);
					// No sidebars: the rect is inset by the spacing on both sides for the meter,
					// then widened again by the same amount.
					iMeter = Zaltelio.Taxi.UI.Controls.Meter.CreateSmallMeter(ref lMainRect);
					lMainRect.Inflate(lSpacing, 0);
				}
				else if (iSideBar2 == null)
				{
					// The location of the bigger meter is the opposite of the sidebar.
					lMainRect.Width -= lSpacing;
					// One sidebar: the spacing is taken off the right edge only, then given back.
					iMeter = Zaltelio.Taxi.UI.Controls.Meter.CreateSmallMeter(ref lMainRect);
					lMainRect.Width += lSpacing;
				}
				else
				{
					// Both sidebars: the rect is passed unchanged.
					iMeter = Zaltelio.Taxi.UI.Controls.Meter.CreateSmallMeter(ref lMainRect);
				}
			}

			// Descendants receive the rect as left after the meter has adjusted it.
			InitialiseScreen(lScreen, ref lMainRect);

			// Runs after InitialiseScreen, so the meter and sidebars are added after the screen's
			// own controls.
			BaseInitialise();
		}


		/// <summary>
		/// Initialises the screen.
		/// </summary>
		protected void BaseInitialise()
		{
			Controls.Add(iMeter);
			Controls.Add(iSideBar1);
			Controls.Add(iSideBar2);
		}


		/// <summary>
		/// Provides access to the meter.
		/// </summary>
		protected Zaltelio.Taxi.UI.Controls.Meter GetMeter()
		{
			return iMeter;
		}


		/// <summary>
		/// Provides access to the requested sidebar.
		/// </summary>
		/// <param name="aIndex">The requested sidebar.</param>
		/// <returns>The requested sidebar.</returns>
		protected SideBar GetSideBar(int aIndex)
		{
			// The position is fixed when a sidebar is first created, using whether a meter exists
			// at that moment. Later calls return the same instance.
			bool lMeter = (iMeter != null);
			switch (aIndex)
			{
			case 1:
				if (iSideBar1 == null)
				{
					iSideBar1 = new SideBar();
					iSideBar1.SetPosition(aIndex, lMeter);
				}
				return iSideBar1;
			case 2:
				if (iSideBar2 == null)
				{
					iSideBar2 = new SideBar();
					iSideBar2.SetPosition(aIndex, lMeter);
				}
				return iSideBar2;
			// Only 1 and 2 are valid; any other index gives null.
			default: return null;
			}
		}


		/// <summary>
		/// Provides access to the area of the screen that this screen can use once the sidebars
		/// and any other screen features are initialised.
		/// </summary>
		/// <returns>The rectangle of usuable space.</returns>
		protected Rectangle GetMainRect()
		{
			ScreenLogistics lScreen = Device.Current.ScreenLogistics;
			Rectangle lRect = new Rectangle(0, 0, Width, Height);

			// E.g. with Height 800 and MeterHeight 200, the rect becomes Y 200, Height 600.
			if (lScreen.IsPortrait && (iMeter != null))
			{
				lRect.Y += lScreen.MeterHeight;
				lRect.Height -= lScreen.MeterHeight;
			}

			if (iSideBar1 != null)
			{
				if (lScreen.IsPortrait)
				{
					// The sidebars are the same height as a standard control.  As we don't have
					// anywhere else to put the side bars in portrait mode, I've decided to make
					// the screen just ever so slightly shorter to reserve some space for the
					// sidebars.  Behind the sidebars is nothing and the background is transparent,
					// so the space reserved is barely noticeable.
					lRect.Inflate(0, -5);
				}
				iSideBar1.ExcludeFromRect(ref lRect);
			}

			// The second sidebar is excluded from whatever the first one left.
			if (iSideBar2 != null)
			{
				iSideBar2.ExcludeFromRect(ref lRect);
			}

			return lRect;
		}


		/// <summary>
		/// Sets the title, and the current title in the windows manager is this is the front-most
		/// screen.
		/// </summary>
		protected void ChangeTitle(string aTitle)
		{
			Title = aTitle;

			// The window manager's title changes only while this screen is visible. Otherwise only
			// Title is stored.
			if (Visible == true)
			{
				TaxiDataSource.Current.WindowManager.SetWindowTitle(aTitle, true);
			}
		}


		/// <summary>
		/// Called when the user wants to view the home screen.
		/// </summary>
		protected void OnHomeButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("MainMenuScreen", false);
		}


		/// <summary>
		/// Called when the User wants to view the previous screen.
		/// </summary>
		protected void OnBackButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront(iPreviousScreenName, false);
		}


		/// <summary>
		/// Called when the User wants to shutdown the program.
		/// </summary>
		protected void OnShutDownButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.PopUp("ShutDownScreen");
		}
	}
}
