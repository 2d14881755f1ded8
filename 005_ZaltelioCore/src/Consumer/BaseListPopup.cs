using System;
using System.Drawing;
using Zaltelio.Devices;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A popup showing a list, with Ok and Cancel buttons on its first sidebar and scroll buttons on its second.
    /// </summary>
    public abstract class BaseListPopup : SidebarPopup
    {
        protected ListView iList;

        private GraphicButton iOkButton;
        private GraphicButton iCancelButton;

        public BaseListPopup(String aName, String aTitle)
            : base(aName, aTitle)
        {
        }

        /// <summary>
        /// Creates the list the popup shows.
        /// </summary>
        protected abstract ListView CreateList();

        /// <summary>
        /// Adds the popup's own buttons to the sidebars, after Ok and Cancel.
        /// </summary>
        protected virtual void AddSidebarButtons(bool aUseScrollTopAndBottom, SideBar aSideBar1, SideBar aSideBar2)
        {
        }

        /// <summary>
        /// Closes the popup; popups act on the selection first.
        /// </summary>
        protected virtual void OkClicked()
        {
            Visible = false;
        }

        protected void EnableOkButton(bool aEnable)
        {
            iOkButton.Enabled = aEnable;
        }

        protected void ShowCancelButton(bool aShow)
        {
            iCancelButton.Visible = aShow;
        }

        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            iList = CreateList();
            iList.Bounds = aMainRect;
            Controls.Add(iList);
        }

        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar lSideBar1 = GetSideBar(1);
            SideBar lSideBar2 = GetSideBar(2);

            iOkButton = lSideBar1.AddGraphicButton("OkButton", OkClicked);
            iCancelButton = lSideBar1.AddGraphicButton("CancelButton", OnCancelButtonClicked);

            // The list is made after the sidebars.
            if (aScreen.UseScrollTopAndBottom)
            {
                lSideBar2.AddGraphicButton("MiniScrollTopButton", () => iList.ScrollStart());
            }
            lSideBar2.AddGraphicButton("MiniScrollUpButton", () => iList.PageUp());
            lSideBar2.AddGraphicButton("MiniScrollDownButton", () => iList.PageDown());
            if (aScreen.UseScrollTopAndBottom)
            {
                lSideBar2.AddGraphicButton("MiniScrollBottomButton", () => iList.ScrollEnd());
            }

            AddSidebarButtons(aScreen.UseScrollTopAndBottom, lSideBar1, lSideBar2);

            lSideBar1.LayoutControls();
            lSideBar2.LayoutControls();
        }
    }
}
