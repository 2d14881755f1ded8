/*
 * Paints the panel as one rectangle that is either rounded or square. The properties hold the
 * frame and fill settings, and the constructor gives their defaults. OnPaint passes these
 * settings, with the border and background colours, to Painting.DrawRoundedRectangle in a single
 * call.
 */
using System.Drawing;

using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A control that paints a frame and a background from its theme, and holds other controls.
    /// </summary>
    public class Panel : Control
    {
        /// <summary>
        /// The corner radius passed to the painter, but only while iUseRoundedCorners is true;
        /// otherwise OnPaint passes 0.
        /// </summary>
        private int iCornerArcSize;
        private bool iFillCentre;
        private bool iFillOutsideRect;
        private int iFrameThickness;
        private bool iUseRoundedCorners;
        private Painting.FillDirection iBackgroundFillDirection;

        public int CornerArcSize
        {
            get { return iCornerArcSize; }
            set { iCornerArcSize = value; }
        }

        public bool FillCentre
        {
            get { return iFillCentre; }
            set { iFillCentre = value; }
        }

        public bool FillOutsideRect
        {
            get { return iFillOutsideRect; }
            set { iFillOutsideRect = value; }
        }

        public int FrameThickness
        {
            get { return iFrameThickness; }
            set { iFrameThickness = value; }
        }

        public bool UseRoundedCorners
        {
            get { return iUseRoundedCorners; }
            set { iUseRoundedCorners = value; }
        }

        public Painting.FillDirection BackgroundFillDirection
        {
            get { return iBackgroundFillDirection; }
            set { iBackgroundFillDirection = value; }
        }

        public Panel()
        {
            // Theme lookups build their keys from this name, so this panel's colours and images
            // are read under keys that begin with "Panel.".
            iTheme = "Panel";
            // Defaults: corners with an arc of 4, a frame of thickness 1, a filled centre, nothing
            // painted outside the corners, and a left-to-right background fill.
            iCornerArcSize = 4;
            iFillCentre = true;
            iFillOutsideRect = false;
            iFrameThickness = 1;
            iUseRoundedCorners = true;
            iBackgroundFillDirection = Painting.FillDirection.LeftToRight;
        }

        protected override void OnPaint(Graphics g, int x, int y)
        {
            // Outside the rounded corners shows what the parent is filled with.
            Color outsideColour = Parent != null ? Parent.BackgroundColours.TopLeft : BackgroundColours.TopLeft;

            // Turning UseRoundedCorners off keeps CornerArcSize but sends 0 in its place. With the
            // defaults, the call draws an arc of 4, a frame of 1 in BorderColour, and a centre
            // filled from BackgroundColours from left to right.
            Painting.DrawRoundedRectangle(g, new Rectangle(x, y, Width, Height), iUseRoundedCorners ? iCornerArcSize : 0, iFrameThickness,
                BorderColour, iFillCentre, BackgroundColours, iBackgroundFillDirection, iFillOutsideRect, outsideColour);
        }
    }
}
