/*
 * A titled, framed panel whose client area holds one slider with a range of 0 to 100. The
 * constructor sets up the slider and adds it to the client area. The slider's position and size
 * come only from SetSliderPadding, so call it once the panel has its final size.
 */
namespace Zaltelio.Taxi.UI.Controls
{
    using System.Drawing;

    using Zaltelio.UI.Controls;
    using static Zaltelio.UI.Drawing.Painting;

    #region BrightnessPanel

    internal class BrightnessPanel : TitledPanel
    {
        #region Instance Variables

        /// <summary>
        /// Created in the constructor and never replaced, so the Slider property always returns the
        /// same instance.
        /// </summary>
        private Slider iSlider;

        #endregion
        #region Properties

        public Slider Slider
        {
            get
            {
                return iSlider;
            }
        }

        #endregion
        #region Constructors

        public BrightnessPanel()
        {
            iSlider = new Slider();
            iSlider.AnchorTo = Control.Anchor.Top | Control.Anchor.Left | Control.Anchor.Right;
            iSlider.FrameThickness = 1;
            iSlider.CornerArcSize = 5;
            iSlider.MinValue = 0;
            iSlider.MaxValue = 100;

            FrameThickness = 1;
            FillCentre = true;
            TitleAlignment = Alignment.Centre;
            WrappingMode = Wrapping.WordWrap;
            ClientArea.Controls.Add(iSlider);
        }

        #endregion

        /// <summary>
        /// The width is taken from the whole panel but the height from the client area. For
        /// example, Width 200, ClientArea.Height 60 and padding 5 give Location (5,5) and Size
        /// 190x50.
        /// </summary>
        public void SetSliderPadding(int aPadding)
        {
            iSlider.Location = new Point(aPadding, aPadding);
            iSlider.Size = new Size(Width - aPadding * 2, ClientArea.Height - aPadding * 2);
        }
    }

    #endregion
}
