/*
 * A themed panel button that paints a theme image and raises ButtonClicked when a left press is
 * released inside its bounds. The Theme setter keeps a base name and appends a state suffix
 * (".Normal", ".Pressed" or ".Disabled"). Mouse down and up and enable changes swap that suffix,
 * then invalidate so the control repaints. On paint, the image is fetched at control size, reduced
 * in height for text-above or text-below layouts, and placed according to the orientation. The
 * protected margin, text height and orientation fields let subclasses lay out text around the
 * image.
 */
using System.Drawing;

using Zaltelio.Core.Sound;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    public class GraphicButton : Panel
    {
        public event OnButtonClickedDelegate ButtonClicked;

        private string iGraphicButtonTheme;

        protected ImageTextOrientation iImageTextOrientation;
        protected int iBorderMargin;
        protected int iTextHeight;
        protected Sounds iClickSound;

        /// <summary>
        /// The getter returns the suffixed name from the base, so setting "Ok" reads back as
        /// "Ok.Normal".
        /// </summary>
        public override string Theme
        {
            get { return base.Theme; }
            set
            {
                iGraphicButtonTheme = value;
                base.Theme = iGraphicButtonTheme + ".Normal";
            }
        }

        public Sounds ClickSound
        {
            get { return iClickSound; }
            set { iClickSound = value; }
        }

        /// <summary>
        /// Top, Below and BelowMiddle have the same value as ImageTop_TextBottom, so any switch
        /// case for that member matches them as well.
        /// </summary>
        public enum ImageTextOrientation { ImageTop_TextBottom, ImageBottom_TextTop, ImageLeft_TextRight, ImageRight_TextLeft, ImageCentered_NoText, Top = ImageTop_TextBottom, Below = ImageTop_TextBottom, BelowMiddle = ImageTop_TextBottom };

        public GraphicButton()
        {
            iGraphicButtonTheme = "GraphicButton";
            // Sets the starting theme to the Normal state directly, while the base name is kept
            // separately so state changes can rebuild the full name.
            iTheme = iGraphicButtonTheme + ".Normal";

            iImageTextOrientation = ImageTextOrientation.ImageCentered_NoText;
            iBorderMargin = 0;
            iClickSound = Sounds.ButtonClick;

            CornerArcSize = 0;
            FillCentre = false;
            FillOutsideRect = false;
            FrameThickness = 0;
        }

        public Bitmap GetImage(int displayWidth, int displayHeight)
        {
            int w = displayWidth;
            int h = displayHeight;

            switch (iImageTextOrientation)
            {
                case ImageTextOrientation.ImageTop_TextBottom:
                case ImageTextOrientation.ImageBottom_TextTop:
                    {
                        // This leaves three margins plus one text line for the text layouts. For
                        // example, a height of 60, a margin of 4 and a text height of 16 leave 60
                        // - (12 + 16) = 32 pixels for the image. Side-by-side and centred layouts
                        // keep the full size.
                        h -= (iBorderMargin * 3) + iTextHeight;
                    }
                    break;
            }

            // This may return null, in which case OnPaint draws no image.
            return GetThemeImage("Image", w, h);
        }

        private void EnableButton(bool enable)
        {
            if (enable)
            {
                iTheme = iGraphicButtonTheme + ".Normal";
            }
            else
            {
                iTheme = iGraphicButtonTheme + ".Disabled";
            }
            Invalidate();
        }

        private Rectangle GetImageRect(int x, int y, Bitmap image)
        {
            Rectangle imageRect = new Rectangle(0, 0, image.Width, image.Height);

            // Each case centres the image on the axis that the text does not use. For example,
            // with ImageTop_TextBottom, a height of 60, an image height of 32, a text height of 16
            // and a margin of 4, Y = y + (60 - 32 - 16 - 4) / 2 = y + 4.
            switch (iImageTextOrientation)
            {
                case ImageTextOrientation.ImageCentered_NoText:
                    {
                        imageRect.X = x + ((Width - image.Width) / 2);
                        imageRect.Y = y + ((Height - image.Height) / 2);
                    }
                    break;
                case ImageTextOrientation.ImageTop_TextBottom:
                    {
                        imageRect.X = x + ((Width - image.Width) / 2);
                        imageRect.Y = y + ((Height - image.Height - iTextHeight - iBorderMargin) / 2);
                    }
                    break;
                case ImageTextOrientation.ImageBottom_TextTop:
                    {
                        imageRect.X = x + ((Width - image.Width) / 2);
                        imageRect.Y = y + ((Height - image.Height + iTextHeight + iBorderMargin) / 2);
                    }
                    break;
                case ImageTextOrientation.ImageLeft_TextRight:
                    {
                        imageRect.X = x + iBorderMargin;
                        imageRect.Y = y + ((Height - image.Height) / 2);
                    }
                    break;
                case ImageTextOrientation.ImageRight_TextLeft:
                    {
                        // Right-aligns the image, keeping one margin from the right edge.
                        imageRect.X = x + Width - (iBorderMargin + image.Width);
                        imageRect.Y = y + ((Height - image.Height) / 2);
                    }
                    break;
            }

            return imageRect;
        }

        protected override void OnEnabled(bool enable)
        {
            base.OnEnabled(enable);
            // While GlobalUiDisable is set, the button shows the disabled theme even when it is
            // enabled.
            EnableButton(enable && !GlobalUiDisable);
        }

        protected override void OnLeftMouseDown(int x, int y)
        {
            base.OnLeftMouseDown(x, y);
            // The pressed look is shown at once. The click sound plays only when Volumes.Current
            // exists.
            iTheme = iGraphicButtonTheme + ".Pressed";
            Invalidate();

            if (Volumes.Current != null)
            {
                SoundPlayer.Play(iClickSound, Volumes.Current.General.Level, false);
            }
        }

        protected override void OnLeftMouseUp(int x, int y)
        {
            base.OnLeftMouseUp(x, y);
            // The normal theme is restored on every release. The click is raised only when the
            // release point passes HitTest, so a drag that ends outside the button does not click.
            iTheme = iGraphicButtonTheme + ".Normal";

            if (HitTest(x, y))
            {
                if (ButtonClicked != null)
                {
                    ButtonClicked();
                }
            }
            Invalidate();
        }

        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            base.OnPaint(graphics, x, y);

            // The image is requested for the full control size, and GetImage adjusts the height to
            // suit the orientation.
            Bitmap image = GetImage(Width, Height);
            if (image != null)
            {
                Rectangle imageRect = GetImageRect(x, y, image);
                Painting.TransparentBlt(graphics, image, imageRect, Painting.TransparentColour);
            }
        }
    }
}
