using System.Drawing;
using Zaltelio.UI.Events;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// Defines a button with a text face. The style of the button is integrated in the theme of the button.
    /// </summary>
    public class TextButton : Panel
    {
        #region Public Member Variables

        public event OnButtonClickedDelegate ButtonClicked;

        /// <summary>
        /// Callers set the base theme name. The state suffix (".Normal", ".Pressed", ".Disabled")
        /// is always appended here, so the stored theme is never the bare name.
        /// </summary>
        public override string Theme
        {
            get { return base.Theme; }
            set
            {
                iTextButtonTheme = value;
                base.Theme = iTextButtonTheme + ".Normal";
            }
        }

        /// <summary>
        /// Gets/sets the button text face.
        /// </summary>
        public string Text
        {
            get
            {
                // iText is used as a translation key. The lookup runs on every read, so a locale
                // change shows on the next paint.
                string t = Zaltelio.Locales.Locale.Current.Translations[iText];
                return t;
            }
            set { iText = value; }
        }

        /// <summary>
        /// Gets/sets the wrapping mode used when displaying the text over multiple lines.
        /// </summary>
        public UI.Drawing.Painting.Wrapping WrappingMode
        {
            get { return iWrappingMode; }
            set { iWrappingMode = value; }
        }

        /// <summary>
        /// Gets/sets whether the button text is displayed in a single line or multiple lines.
        /// </summary>
        public bool SingleLine
        {
            get { return iSingleLine; }
            set { iSingleLine = value; }
        }

        /// <summary>
        /// Gets/sets the font used when displaying the button text.
        /// </summary>
        public Font Font
        {
            get { return iFont; }
            set { iFont = value; }
        }

        /// <summary>
        /// Gets/sets the alignment of the button text.
        /// </summary>
        public UI.Drawing.Painting.Alignment TextAlignment
        {
            get { return iTextAlignment; }
            set { iTextAlignment = value; }
        }

        /// <summary>
        /// Gets the text colour from the theme.
        /// </summary>
        public Color TextColour
        {
            get { return GetThemeColour("Text"); }
        }

        /// <summary>
        /// Gets/sets the sound played when the button is clicked.
        /// </summary>
        public Core.Sound.Sounds ClickSound
        {
            get { return iClickSound; }
            set { iClickSound = value; }
        }
        #endregion

        #region Public Member Functions
        /// <summary>
        /// TextButton Constructor.
        /// </summary>
        public TextButton()
        {
            iTextButtonTheme    = "TextButton";
            // Sets the field directly with the same ".Normal" suffix the Theme setter would apply.
            iTheme              = iTextButtonTheme + ".Normal";
            
            // A margin of 0 lets the text use the whole button area; see OnPaint.
            iBorderMargin       = 0;
            iText               = string.Empty;
            iWrappingMode       = UI.Drawing.Painting.Wrapping.Shrink;
            iSingleLine         = true;
            iFont               = UI.Drawing.FontFactory.DefaultFont;
            iTextAlignment      = UI.Drawing.Painting.Alignment.Centre;
            iClickSound         = Core.Sound.Sounds.ButtonClick;

            CornerArcSize       = 0;
            FillCentre          = false;
            FillOutsideRect     = false;
            FrameThickness      = 0;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Update the visual look of the button when its enabled state is modified.
        /// </summary>
        /// <param name="enable">Whether to enable/disable the button.</param>
        private void EnableButton(bool enable)
        {
            if (enable)
            {
                iTheme = iTextButtonTheme + ".Normal";
            }
            else
            {
                iTheme = iTextButtonTheme + ".Disabled";
            }
            Invalidate(); 
        }
        /// <summary>
        /// Handle the state of the enable flag changing. Adjust the text button according to the theme.
        /// </summary>
        /// <param name="enable"></param>
        protected override void OnEnabled(bool enable)
        {
            base.OnEnabled(enable);

            // GlobalUiDisable forces the disabled look even when this button itself is enabled.
            EnableButton(enable && !GlobalUiDisable);
        }

	    /// <summary>
	    /// Handle left mouse button down events.
	    /// </summary>
	    /// <param name="x">The X co-ordinate within this control where the mouse was clicked.</param>
	    /// <param name="y">The Y co-ordinate within this control where the mouse was clicked.</param>
	    protected override void OnLeftMouseDown(int x, int y)
	    {
		    base.OnLeftMouseDown(x, y);
		    	    
            // The pressed look is applied on press and put back to ".Normal" on release.
            iTheme = iTextButtonTheme + ".Pressed";
            this.Invalidate();

            // No click sound is played until a volume setting exists.
            if( Core.Sound.Volumes.Current != null )
            {
                Core.Sound.SoundPlayer.Play( iClickSound, Core.Sound.Volumes.Current.General.Level, false );
            }
	    }

	    /// <summary>
	    /// Handle left mouse button up events.
	    /// </summary>
	    /// <param name="x">The X co-ordinate within this control where the mouse was clicked.</param>
	    /// <param name="y">The Y co-ordinate within this control where the mouse was clicked.</param>
	    protected override void OnLeftMouseUp(int x, int y)
	    {
		    base.OnLeftMouseUp(x, y);
		    
		    iTheme = iTextButtonTheme + ".Normal";
		    // The click only fires if the release lands inside the button. Pressing and then
		    // dragging off cancels it, and with no subscribers nothing is raised.
		    if( HitTest(x, y) && ButtonClicked != null )
		    {
			    ButtonClicked();
		    }
            Invalidate();
	    }

	    /// <summary>
	    /// Responds to the OnPaint event. By default, draws a solid background with rounded corners and texture overlay.
	    /// </summary>
	    /// <param name="graphics">The graphics buffer to draw to when the background is to be repainted.</param>
	    /// <param name="x">The X co-ordinate in graphics to draw the background to for 0 within this control.</param>
	    /// <param name="y">The Y co-ordinate in graphics to draw the background to for 0 within this control.</param>
	    protected override void OnPaint(Graphics graphics, int x, int y)
	    {	    
		    base.OnPaint(graphics, x, y);
		    
		    // The text area is inset by the border margin on every side. A 100x40 button with
		    // margin 4 gives a 92x32 area at (x+4, y+4).
		    RectangleF textRect = new RectangleF(x + iBorderMargin, y + iBorderMargin, Width - (iBorderMargin * 2), Height - (iBorderMargin * 2));
		    UI.Drawing.Painting.DrawText(graphics, Text, ref textRect, iFont, TextColour, iTextAlignment, iSingleLine, iWrappingMode);
	    }
	    #endregion

        #region Delegates
        /// <summary>
        /// Defines the method of a callback function for the text button click event.
        /// </summary>
	    public delegate void OnButtonClickedDelegate();
        #endregion

        #region Private Member Variables
        private string iTextButtonTheme;
        private int iBorderMargin;
        private string iText;
        private UI.Drawing.Painting.Wrapping iWrappingMode;
        private bool iSingleLine;
        private Font iFont;
        private UI.Drawing.Painting.Alignment iTextAlignment;
        private Core.Sound.Sounds iClickSound;
        #endregion
    }
}
