/*
 * Extends GraphicButton with a translated caption drawn above, below, left or right of the button
 * image. The Font setter recomputes the shared text height. The base GetImage uses that height to
 * shrink the image for top and bottom layouts, and GetTextRect places the text in the space that
 * is left. OnPaint draws the base image first, then the caption centred in its rectangle. For
 * side-by-side layouts, the text width is the control width minus three margins and the image
 * width.
 */
using System.Drawing;

using Zaltelio.UI.Drawing;
using Zaltelio.Locales;

namespace Zaltelio.UI.Controls
{
    public class GraphicTextButton : GraphicButton
    {
        private string iText;
        private Painting.Wrapping iWrappingMode;
        private bool iSingleLine;
        private Font iFont;

        public string Text
        {
            // The stored value is a translation key, looked up in the current locale on every
            // read.
            get { return Locale.Current.Translations[iText]; }
            set { iText = value; }
        }

        public Painting.Wrapping WrappingMode
        {
            get { return iWrappingMode; }
            set { iWrappingMode = value; }
        }

        public bool SingleLine
        {
            get { return iSingleLine; }
            set { iSingleLine = value; }
        }

        public Font Font
        {
            get
            {
                return iFont;
            }
            set
            {
                iFont = value;
                // Keeps the text height in step with the font, so the image shrink and the text
                // rectangle use the same height.
                iTextHeight = Painting.CalculateMaximumTextHeight(iFont);
            }
        }

        /// <summary>
        /// Exposes the protected orientation field. The new modifier is needed because the name
        /// matches the nested enum inherited from GraphicButton.
        /// </summary>
        public new ImageTextOrientation ImageTextOrientation
        {
            get { return iImageTextOrientation; }
            set { iImageTextOrientation = value; }
        }

        public int BorderMargin
        {
            get { return iBorderMargin; }
            set { iBorderMargin = value; }
        }

        public Color TextColour
        {
            get { return GetThemeColour("Text"); }
        }

        public GraphicTextButton()
            : base()
        {
            iTheme = "GraphicTextButton";

            iText = string.Empty;
            iWrappingMode = Painting.Wrapping.Shrink;
            iSingleLine = true;
            iFont = FontFactory.DefaultFont;
            iTextHeight = Painting.CalculateMaximumTextHeight(iFont);
        }

        private Size GetImageSize()
        {
            Bitmap image = GetImage(Width, Height);

            // With no image this gives Size.Empty, so side layouts reserve only the three margins.
            return (image == null) ? Size.Empty : image.Size;
        }

        private RectangleF GetTextRect(int x, int y)
        {
            RectangleF textRect = new RectangleF(0, 0, 0, 0);

            // ImageCentered_NoText matches no case and returns a zero-sized rectangle at 0,0.
            switch (iImageTextOrientation)
            {
                case ImageTextOrientation.ImageBottom_TextTop:
                    {
                        textRect.Width = Width - (iBorderMargin * 2);
                        textRect.Height = iTextHeight;
                        textRect.X = x + iBorderMargin;
                        textRect.Y = y + iBorderMargin;
                    }
                    break;
                case ImageTextOrientation.ImageTop_TextBottom:
                    {
                        textRect.Width = Width - (iBorderMargin * 2);
                        textRect.Height = iTextHeight;
                        textRect.X = x + iBorderMargin;
                        // Places the text one margin above the bottom edge. For example, a height
                        // of 60, a text height of 16 and a margin of 4 put the text top at y + 40.
                        textRect.Y = y + Height - iTextHeight - iBorderMargin;
                    }
                    break;
                case ImageTextOrientation.ImageRight_TextLeft:
                    {
                        textRect.Width = Width - ((iBorderMargin * 3) + GetImageSize().Width);
                        textRect.Height = Height - (iBorderMargin * 2);
                        textRect.X = x + iBorderMargin;
                        textRect.Y = y + iBorderMargin;
                    }
                    break;
                case ImageTextOrientation.ImageLeft_TextRight:
                    {
                        textRect.Width = Width - ((iBorderMargin * 3) + GetImageSize().Width);
                        textRect.Height = Height - (iBorderMargin * 2);
                        // Right-aligns the text after the image. For example, a width of 100, a
                        // margin of 4 and an image width of 32 give a text width of 56 and X = x +
                        // 40, which is just past 4 + 32 + 4.
                        textRect.X = x + Width - (iBorderMargin + textRect.Width);
                        textRect.Y = y + iBorderMargin;
                    }
                    break;
            }

            return textRect;
        }

        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            base.OnPaint(graphics, x, y);

            string text = Text;
            // When the translated text is empty, no text is drawn and only the image is shown.
            if (text.Length > 0)
            {
                RectangleF textRect = GetTextRect(x, y);
                Painting.DrawText(graphics, text, ref textRect, iFont, TextColour, Painting.Alignment.Centre, iSingleLine, iWrappingMode);
            }
        }
    }
}
