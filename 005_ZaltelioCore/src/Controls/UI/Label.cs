/*
 * A panel that shows one block of text, translated through the current locale by default, inside
 * an equal margin on all four sides. The constructor zeroes the panel's frame and fill settings
 * and defaults to a single line, no wrapping, top-left alignment and the default font. Text, Font,
 * SingleLine and Margin are virtual so that subclasses can react when they change. OnPaint draws
 * the panel first, then the text.
 */
using System.Drawing;

using Zaltelio.UI.Drawing;
using Zaltelio.Locales;

namespace Zaltelio.UI.Controls
{
    public class Label : Panel
    {
        protected bool iTranslateText;
        protected string iText;
        protected Font iFont;
        protected Painting.Wrapping iWrappingMode;
        protected Painting.Alignment iTextAlignment;
        protected bool iSingleLine;
        protected int iMargin;

        public bool TranslateText
        {
            get { return iTranslateText; }
            set { iTranslateText = value; }
        }

        public virtual string Text
        {
            // When translation is on, the stored text is a translation key. Turning TranslateText
            // off shows the stored string as it is.
            get { return (iTranslateText) ? Locale.Current.Translations[iText] : iText; }
            set { iText = value; }
        }

        public virtual Font Font
        {
            get { return iFont; }
            set { iFont = value; }
        }

        public Painting.Wrapping WrappingMode
        {
            get { return iWrappingMode; }
            set { iWrappingMode = value; }
        }

        public Painting.Alignment TextAlignment
        {
            get { return iTextAlignment; }
            set { iTextAlignment = value; }
        }

        public virtual bool SingleLine
        {
            get { return iSingleLine; }
            set { iSingleLine = value; }
        }

        public virtual int Margin
        {
            get { return iMargin; }
            set { iMargin = value; }
        }

        public Color TextColour
        {
            get { return GetThemeColour("Text"); }
        }

        public Label()
            : base()
        {
            iTheme = "Label";

            CornerArcSize = 0;
            FillCentre = false;
            FillOutsideRect = false;
            FrameThickness = 0;

            iTranslateText = true;
            iText = string.Empty;
            iFont = FontFactory.DefaultFont;
            iWrappingMode = Painting.Wrapping.NoWrap;
            iTextAlignment = Painting.Alignment.TopLeft;
            iSingleLine = true;
            iMargin = 0;
        }

        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            base.OnPaint(graphics, x, y);

            RectangleF textRect = new RectangleF();
            textRect.X = x + iMargin;
            textRect.Y = y + iMargin;
            // For example, a width of 100 and a margin of 5 give a text area 90 wide starting at x
            // + 5. A margin larger than half the size gives a negative width or height.
            textRect.Width = Width - iMargin * 2;
            textRect.Height = Height - iMargin * 2;

            // Reads the Text property, so any translation is applied at paint time.
            Painting.DrawText(graphics, Text, ref textRect, iFont, TextColour, iTextAlignment, iSingleLine, iWrappingMode);
        }
    }
}
