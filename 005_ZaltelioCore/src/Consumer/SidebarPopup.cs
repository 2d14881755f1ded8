using System;
using System.Drawing;
using Zaltelio.Devices;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A popup with up to two sidebars of buttons, laid out like the taxi screens: the sidebars first, then the
    /// content in the space they leave.
    /// </summary>
    public class SidebarPopup : PopUp
    {
        private SideBar iSideBar1 = null;
        private SideBar iSideBar2 = null;

        public SidebarPopup(String aName, String aTitle)
            : base(aName, aTitle)
        {
        }

        /// <summary>
        /// Called during initialisation, to create the content in the main rectangle.
        /// </summary>
        protected virtual void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
        }

        /// <summary>
        /// Called during initialisation, to create the sidebars (with GetSideBar) and their buttons.
        /// </summary>
        protected virtual void InitialiseSidebars(ScreenLogistics aScreen)
        {
        }

        /// <summary>
        /// Initialises the popup.
        /// </summary>
        protected void BaseInitialise()
        {
            ScreenLogistics lScreen = Device.Current.ScreenLogistics;

            InitialiseSidebars(lScreen);

            Rectangle lMainRect = new Rectangle(0, 0, Width, Height);
            if (iSideBar1 != null)
            {
                iSideBar1.ExcludeFromRect(ref lMainRect);
            }
            if (iSideBar2 != null)
            {
                iSideBar2.ExcludeFromRect(ref lMainRect);
            }

            InitialiseScreen(lScreen, ref lMainRect);

            Controls.Add(iSideBar1);
            Controls.Add(iSideBar2);
        }

        /// <summary>
        /// Provides access to the requested sidebar (1 or 2), creating it in its place.
        /// </summary>
        protected SideBar GetSideBar(int aIndex)
        {
            switch (aIndex)
            {
                case 1:
                    if (iSideBar1 == null)
                    {
                        iSideBar1 = new SideBar();
                        iSideBar1.SetPosition(aIndex, false);
                    }
                    return iSideBar1;
                case 2:
                    if (iSideBar2 == null)
                    {
                        iSideBar2 = new SideBar();
                        iSideBar2.SetPosition(aIndex, false);
                    }
                    return iSideBar2;
                default:
                    return null;
            }
        }
    }
}
