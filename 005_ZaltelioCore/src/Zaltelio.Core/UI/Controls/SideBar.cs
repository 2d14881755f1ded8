using System;
using System.Drawing;

using Zaltelio.UI.Imaging;

namespace Zaltelio.UI.Controls
{
	public class SideBar : Control
	{
        /// <summary>
        /// Margin above and below a vertical sidebar if the screen is in portrait.
        /// </summary>
        public const int PortraitVerticalMargin = 5;

        /// <summary>
        /// The index for SetPosition of the sidebar on the left (or bottom, in portrait), and of the one on the right.
        /// </summary>
        public const int REGION_CONTROL = 1;
        /// <summary>
        /// SetPosition compares against the literal 1 (REGION_CONTROL). Any other index is placed
        /// on the right.
        /// </summary>
        public const int REGION_RIGHT = 2;

        bool iVertical = true;

        public SideBar()
		{
		}

        public void SetPosition(int aIndex, bool aLeaveSpaceForMeter)
        {
            Zaltelio.Devices.ScreenLogistics logistics = Zaltelio.Devices.Device.Current.ScreenLogistics;
            // All heights below exclude the title bar.
            int height = logistics.Height - logistics.TitleBarHeight;

            // In portrait the control-side bar becomes a horizontal strip the width of the screen,
            // in the bottom-bar area.
            if (logistics.IsPortrait && aIndex == 1)
            {
                iVertical = false;
                //On Job/Decline buttons are laid out horizontally across the screen.
                this.Location = new Point(0, height - logistics.BottomBarHeight);
                this.Size = new Size(logistics.Width, logistics.BottomBarHeight);
            }
            else
            {
                //Normally, the left or right margins are bigger than the bottom margin. 
                //Reduce this margin in Portrait because we have width issues.
                int top = 0;
                if (logistics.IsPortrait)
                {
                    top = PortraitVerticalMargin;
                    // Example: screen 800, title 40, bottom bar 60 gives 760 - 60 - 10 = 690 high,
                    // starting at y 5. With the meter, both top and height shift by MeterHeight.
                    height -= logistics.BottomBarHeight + (2 * PortraitVerticalMargin);

                    if (aLeaveSpaceForMeter)
                    {
                        top += logistics.MeterHeight;
                        height -= logistics.MeterHeight;
                    }
                }

                iVertical = true;
                this.Location = new Point(aIndex == 1
                    ? 0
                    : logistics.Width - logistics.SideBarWidth, top);
                this.Size = new Size(logistics.SideBarWidth, height);
            }
        }

        public GraphicButton AddGraphicButton(String aTheme, OnButtonClickedDelegate aClickHandler)
		{
			GraphicButton button = new GraphicButton();
			button.Theme = aTheme;
            button.UseRoundedCorners = false;
			button.FrameThickness = 1;
			button.FillCentre = true;
			button.ButtonClicked += aClickHandler;

            this.Controls.Add(button);

			return button;
		}

        public void LayoutControls()
        {
            //Count the number of visible controls
            int numControls = this.Controls.Count;
            int numVisible = 0;
            // 1-based so that the k-th visible control ends at Height * k / numVisible. The last
            // one always ends exactly at the edge. With no visible controls the loop body never
            // runs, so there is no division by zero.
            int visibleCount = 1;
            for (int index = 0; index < numControls; index++)
                if (this.Controls[index].Visible)
                    numVisible++;

            Rectangle buttonPos = new Rectangle(0, 0, this.Width, this.Height);

            //Set new locations and adjust height for each button
            for (int index = 0; index < numControls; index++)
            {
                if (this.Controls[index].Visible)
                {
                    if (iVertical)
                    {
                        // Example: height 100 with 3 visible gives edges 33, 66, 100, so heights
                        // are 33, 33, 34.
                        int newY = (Height * visibleCount) / numVisible;
                        buttonPos.Height = newY - buttonPos.Y;
                        this.Controls[index].Bounds = buttonPos;
                        buttonPos.Y = newY;
                    }
                    else
                    {
                        int newX = (Width * visibleCount) / numVisible;
                        buttonPos.Width = newX - buttonPos.X;
                        this.Controls[index].Bounds = buttonPos;
                        buttonPos.X = newX;
                    }
                    visibleCount++;
                }
            }
        }

        public void ExcludeFromRect(ref Rectangle aRect)
        {
            if (iVertical)
            {
                // A vertical bar at x 0 is the left one, so the rect's start moves past it. A
                // right bar only narrows the rect.
                if (this.Left == 0)
                    aRect.X += this.Width;

                aRect.Width -= this.Width;
            }
            else
                aRect.Height -= this.Height;
        }
	}
}
