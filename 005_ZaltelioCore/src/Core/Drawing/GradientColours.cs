/*
 * Immutable pair of gradient end colours, white to white by default, that reports whether the two
 * ends differ.
 */
using System.Drawing;

namespace Zaltelio.UI.Drawing
{
    public class GradientColours
    {
        private Color iTopLeft;
        private Color iBottomRight;

        public Color TopLeft
        {
            get { return iTopLeft; }
        }

        public Color BottomRight
        {
            get { return iBottomRight; }
        }


        public GradientColours()
        {
            iTopLeft = Color.White;
            iBottomRight = Color.White;
        }


        public GradientColours(Color start, Color end)
        {
            iTopLeft = start;
            iBottomRight = end;
        }


        /// <summary>
        /// Painting.DrawRoundedRectangle takes its gradient path only when this returns true;
        /// otherwise TopLeft is used as a solid colour.
        /// </summary>
        public bool IsGradient()
        {
            if (iTopLeft == iBottomRight)
            {
                return false;
            }

            return true;
        }
    }
}
