using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// A taxi screen showing a list, with scroll buttons on its second sidebar.
	/// </summary>
	public abstract class BaseListScreen : BaseTaxiScreen
	{
		protected ListView iListView;


		public BaseListScreen(string aName, string aTitle) : base(aName, aTitle)
		{
		}


		/// <summary>
		/// Creates the list the screen shows.
		/// </summary>
		protected abstract ListView CreateList();


		/// <summary>
		/// Adds the screen's own buttons to the sidebars.  With scroll top and bottom buttons the
		/// second sidebar is full; otherwise its buttons go between scroll up and scroll down.
		/// </summary>
		protected virtual void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
		}


		protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
			base.InitialiseScreen(aScreen, ref aMainRect);

			iListView = CreateList();
			iListView.Bounds = aMainRect;
			Controls.Add(iListView);
		}


		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			bool lUseScrollTopAndBottom = aScreen.UseScrollTopAndBottom;
			SideBar lSideBar2 = GetSideBar(2);

			// The list is made after the sidebars.
			if (lUseScrollTopAndBottom)
			{
				lSideBar2.AddGraphicButton("MiniScrollTopButton", () => iListView.ScrollStart());
			}
			lSideBar2.AddGraphicButton("MiniScrollUpButton", () => iListView.PageUp());

			AddSidebarButtons(lUseScrollTopAndBottom);

			lSideBar2.AddGraphicButton("MiniScrollDownButton", () => iListView.PageDown());
			if (lUseScrollTopAndBottom)
			{
				lSideBar2.AddGraphicButton("MiniScrollBottomButton", () => iListView.ScrollEnd());
			}

			GetSideBar(1).LayoutControls();
			lSideBar2.LayoutControls();
		}
	}
}
