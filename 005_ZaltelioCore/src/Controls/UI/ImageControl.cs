/*
 * A control that draws a named image obtained from the shared ImageLoader at control size, placed
 * by one of nine alignments. GetImageLeft and GetImageTop split the alignment into its horizontal
 * and vertical parts, and OnPaint combines them and blits the image with the transparent colour.
 * OnPaint does not call the base paint. When the loader returns no image, nothing is drawn.
 */
using System.Drawing;

using Zaltelio.UI.Drawing;
using Zaltelio.UI.Imaging;

namespace Zaltelio.UI.Controls
{
    public class ImageControl : Control
    {
        private string iImage;
        private Painting.Alignment iImageAlignment;

        public string Image
        {
            get { return iImage; }
            set { iImage = value; }
        }

        public Painting.Alignment ImageAlignment
        {
            get { return iImageAlignment; }
            set { iImageAlignment = value; }
        }

        public ImageControl()
            : base()
        {
            iTheme = "ImageControl";
            iImage = string.Empty;
            iImageAlignment = Painting.Alignment.Centre;
        }

        public Bitmap GetImage(int displayWidth, int displayHeight)
        {
            return ImageLoader.Images.GetImage(iImage, displayWidth, displayHeight);
        }

        private int GetImageLeft(int x, Bitmap image)
        {
            switch (iImageAlignment)
            {
                case Painting.Alignment.TopLeft:
                case Painting.Alignment.Left:
                case Painting.Alignment.BottomLeft:
                    {
                        return x;
                    }
                case Painting.Alignment.Top:
                case Painting.Alignment.Centre:
                case Painting.Alignment.Bottom:
                    {
                        // Centres the image horizontally using integer halves. For example, a
                        // width of 100 and an image width of 30 give x + 50 - 15 = x + 35.
                        return x + (Width / 2) - (image.Width / 2);
                    }
                case Painting.Alignment.TopRight:
                case Painting.Alignment.Right:
                case Painting.Alignment.BottomRight:
                    {
                        return x + Width - image.Width;
                    }
                default:
                    {
                        // Any other alignment value returns 0 as an absolute position that ignores
                        // x.
                        return 0;
                    }
            }
        }

        private int GetImageTop(int y, Bitmap image)
        {
            switch (iImageAlignment)
            {
                case Painting.Alignment.TopLeft:
                case Painting.Alignment.Top:
                case Painting.Alignment.TopRight:
                    {
                        return y;
                    }
                case Painting.Alignment.Left:
                case Painting.Alignment.Centre:
                case Painting.Alignment.Right:
                    {
                        // Centres the image vertically. For example, a height of 60 and an image
                        // height of 20 give y + 30 - 10 = y + 20.
                        return y + (Height / 2) - (image.Height / 2);
                    }
                case Painting.Alignment.BottomLeft:
                case Painting.Alignment.Bottom:
                case Painting.Alignment.BottomRight:
                    {
                        return y + Height - image.Height;
                    }
                default:
                    {
                        // Any other alignment value returns 0 and ignores y.
                        return 0;
                    }
            }
        }

        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            // The loader receives the control size and may return null.
            Bitmap image = GetImage(Width, Height);
            if (image != null)
            {
                int left = GetImageLeft(x, image);
                int top = GetImageTop(y, image);

                Rectangle imageRect = new Rectangle(left, top, image.Width, image.Height);
                Painting.TransparentBlt(graphics, image, imageRect, Painting.TransparentColour);
            }
        }
    }
}
