using System.Drawing;
using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A panel that has a header with arbitrary text above its main client area.
    /// Use CornerArcSize == 0 to make the seam above the client area straight.
    /// </summary>
    public class TitledPanel : Panel
    {
        // The panel on which to place child controls.
        public Panel ClientArea
        {
            get
            {
                return iClientArea;
            }
        }

        // The panel on which to place the header.
        public Panel Header
        {
            get
            {
                return iHeader;
            }
        }

        // The font the title text should have.
        public Font TitleFont
        {
            get
            {
                return iTitle.Font;
            }
            set
            {
                iTitle.Font = value;
                // A font change alters the text height, so the header and client area are resized.
                // Setting Title does not resize them.
                CalculateHeaderHeight();
            }
        }

        // The theme the header should have.
        public string TitleTheme
        {
            set
            {
                // The theme is applied to both the header and the title label. This property is
                // write-only.
                iHeader.Theme = value;
                iTitle.Theme = value;
            }
        }

        // Whether the title text should be translated using the current locales.
        public bool TranslateTitle
        {
            get
            {
                return iTitle.TranslateText;
            }
            set
            {
                iTitle.TranslateText = value;
            }
        }

        // The title of the panel (i.e. the text to display above the client
        // area).
        public string Title
        {
            get
            {
                return iTitle.Text;
            }
            set
            {
                iTitle.Text = value;
            }
        }

        // The edge at which to align text.
        public Painting.Alignment TitleAlignment
        {
            get
            {
                return iTitle.TextAlignment;
            }
            set
            {
                iTitle.TextAlignment = value;
            }
        }

        // How the text should wrap if it doesn't fit within the header.
        public Painting.Wrapping WrappingMode
        {
            get
            {
                return iTitle.WrappingMode;
            }
            set
            {
                iTitle.WrappingMode = value;
            }
        }

        // The amount of space in the header between the title text and the
        // edge.
        public int HeaderMargin
        {
            get
            {
                return iTitle.Margin;
            }
            set
            {
                iTitle.Margin = value;
                // The margin is applied above and below the text, so it adds twice to the header
                // height.
                CalculateHeaderHeight();
            }
        }

        // The height of the header.
        public int HeaderHeight
        {
            get
            {
                return iHeaderHeight;
            }
        }


        // The height of the header.
        private int iHeaderHeight;

        // The panel on which to place child controls.
        private Panel iClientArea;

        // The header panel.
        private Panel iHeader;

        // The title of the panel (i.e. the text to display above the client
        // area).
        private Label iTitle;


        // The constructor.
        public TitledPanel()
        {
            InitializeComponent();
            iCustomChildPainting = true;
            // Runs after InitializeComponent because it resizes iClientArea, iHeader and iTitle,
            // which must already exist.
            CalculateHeaderHeight();
        }

        // Called when the header height has changed.
        // aReservedSpace is the space on the right of the header to reserve
        // because some button or other child control is now visible.
        protected virtual void OnHeaderHeightChanged(int aReservedSpace)
        {
            // The client area sits below the header and is inset by the frame on the left, right
            // and bottom. Example: 200x200 with frame 2 and header 30 gives location (2, 30) and
            // size 196x168.
            iClientArea.Location = new Point(FrameThickness, iHeaderHeight);
            iClientArea.Size = new Size(Width - FrameThickness * 2, Height - (FrameThickness + iHeaderHeight));

            iHeader.Size = new Size(Width, iHeaderHeight);
            // Only the title shrinks to leave aReservedSpace; the header keeps the full width.
            // Within this class the value is always 0.
            iTitle.Size = new Size(Width - aReservedSpace, iHeaderHeight);
        }

        // Initializes the control.
        private void InitializeComponent()
        {
            Zaltelio.Devices.ScreenLogistics logistics = Zaltelio.Devices.Device.Current.ScreenLogistics;

            float fontSize = 20.0f; // always assume 800x480 or 480x800

            if (logistics.IsPortrait)
            {
                fontSize = logistics.Height / 24.0f;
            }
            else
            {
                fontSize = (logistics.Height + 220) / 41.0f;
            }

            iClientArea = new Panel();
            iHeader = new Panel();
            iTitle = new Label();

            this.iClientArea.AnchorTo = Control.Anchor.Left | Control.Anchor.Top | Control.Anchor.Right | Control.Anchor.Bottom;
            this.iClientArea.Location = new System.Drawing.Point(0, iHeaderHeight);
            this.iClientArea.Size = new System.Drawing.Size(200, 200 - iHeaderHeight);
            this.iClientArea.CornerArcSize = 0;
            this.iClientArea.FillCentre = false;
            this.iClientArea.FillOutsideRect = false;
            this.iClientArea.FrameThickness = 0;

            this.iHeader.AnchorTo = Control.Anchor.Left | Control.Anchor.Top | Control.Anchor.Right;
            this.iHeader.Location = new System.Drawing.Point(0, 0);
            this.iHeader.Size = new System.Drawing.Size(200, iHeaderHeight);
            this.iHeader.FillCentre = true;
            
            this.iTitle.AnchorTo = Control.Anchor.Left | Control.Anchor.Top | Control.Anchor.Right;
            this.iTitle.Location = new System.Drawing.Point(0, 0);
            this.iTitle.Size = new System.Drawing.Size(200, iHeaderHeight);
            this.iTitle.FillCentre = false;
            
            Theme = "TitledPanel";
            TitleTheme = "TitledPanel.Title";
            Location = new System.Drawing.Point(0, 0);
            Size = new System.Drawing.Size(200, 200);
            CornerArcSize = logistics.IsPortrait ? 0 : 4;

            TitleFont = Zaltelio.UI.Drawing.FontFactory.CreateFont(fontSize, FontStyle.Regular);
            TitleAlignment = Painting.Alignment.Left;
            WrappingMode = Painting.Wrapping.Shrink;

            this.Controls.Add(iClientArea);
            this.Controls.Add(iHeader);
            iHeader.Controls.Add(iTitle);
        }

        // Recalculates the height of the header.
        private void CalculateHeaderHeight()
        {
            int height = Zaltelio.UI.Drawing.Painting.CalculateMaximumTextHeight(TitleFont);
            
            // Example: a text height of 24 with a margin of 4 gives a header height of 32.
            iHeaderHeight = height + HeaderMargin * 2;

            OnHeaderHeightChanged(0);
        }

        // Paints the child controls.
        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            // A bitmap the size of the control is allocated on every paint and disposed
            // afterwards, so children are composed off-screen before one copy.
            using (Bitmap bitmap = new Bitmap(Width, Height))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // Fill transparent background with background gradient.
                    Rectangle background = new Rectangle(0, 0, Width, Height);
                    // The background is painted before the children so that their transparent
                    // parts show the gradient.
                    Painting.GradientFill(g, background, this.BackgroundColours, Painting.FillDirection.LeftToRight);
                    
                    // Paint children into off-screen bitmap.
                    PaintChildren (g, 0, 0, x, y);

                    // Copy to screen applying thick round corners.
                    Rectangle destinationArea = new Rectangle(x, y, Width, Height);
                    // The copy is done last, after the children are drawn, so the corners and
                    // frame are applied to the finished image. A CornerArcSize of 0 gives square
                    // corners.
                    Painting.CopyIntoRoundedRectangle (graphics, destinationArea, bitmap, g, CornerArcSize, FrameThickness, BorderColour);
                }
            }
        }
    }
}
