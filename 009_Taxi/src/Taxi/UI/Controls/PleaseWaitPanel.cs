/*
 * Builds a titled panel holding a wait image with a translated label below it. The label font and
 * image size are chosen from the screen at construction, and both are laid out again whenever the
 * panel is resized.
 */
using System.Drawing;

using Zaltelio.UI.Drawing;
using Zaltelio.UI.Controls;
using Zaltelio.Locales;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.UI.Controls
{
    //=========================================================================
    ///	<summary>A control that displays a please wait message and animation </summary>
    public class PleaseWaitPanel : TitledPanel
    {
        private ImageControl    iPleaseWaitImage    = new ImageControl();
        private Label           iPleaseWaitLabel    = new Label();
        private int             iImageSize          = 128;
        //---------------------------------------------------------------------
        public PleaseWaitPanel(ScreenLogistics aScreen)
        {
            // Apply the default size
            float pleaseWaitLabelSize = 18;   
            // Small screens get a 64-pixel image instead of 128: portrait screens narrower than
            // 300 and landscape screens shorter than 400. The font size uses integer division, so
            // a 640-high portrait screen gives 24 and a 480-high landscape screen gives 20.
            iImageSize = 128;      

            if (aScreen.IsPortrait == true)
            {
                pleaseWaitLabelSize = aScreen.Height * 3 / 80;                
                if (aScreen.Width < 300)
                {
                    iImageSize = 64;
                }                
            }
            else
            {
                pleaseWaitLabelSize = (aScreen.Height + 40) / 26;
                if (aScreen.Height < 400)
                {
                    iImageSize = 64;
                }
            }           

            Theme = @"AirportsScreen.PleaseWaitPanel";
            FrameThickness = 1;
            HeaderMargin = 5;
            TitleAlignment = Painting.Alignment.Left;

            iPleaseWaitImage.ImageAlignment = Painting.Alignment.Centre;
            iPleaseWaitImage.Image = @"AirportsScreen.PleaseWaitImage";

            iPleaseWaitLabel.Theme      = @"AirportsScreen.PleaseWait";
            // The text is set to the same key as the label theme, with TranslateText enabled
            // below.
            iPleaseWaitLabel.Text       = @"AirportsScreen.PleaseWait";
            iPleaseWaitLabel.Font       = FontFactory.CreateFont(pleaseWaitLabelSize, FontStyle.Regular);
            iPleaseWaitLabel.TextAlignment = Painting.Alignment.Top;
            iPleaseWaitLabel.Margin     = 0;
            iPleaseWaitLabel.FrameThickness = 0;
            iPleaseWaitLabel.CornerArcSize  = 0;
            iPleaseWaitLabel.FillCentre     = false;
            iPleaseWaitLabel.TranslateText  = true;

            ClientArea.Controls.Add(iPleaseWaitImage);
            ClientArea.Controls.Add(iPleaseWaitLabel);
        }

        //---------------------------------------------------------------------
        protected override void OnResized(Size newSize, Size oldSize)
        {
            base.OnResized(newSize, oldSize);
            
            if ((iPleaseWaitImage != null) && (iPleaseWaitLabel != null))
            {
                // x and y are the free space left around the image. For a 300x260 panel with a 128
                // image: x is 172 and y is 132, the image goes at (86, 33), and the label at (10,
                // 172) sized 280x66. The image is centred horizontally with the label beneath it.
                int x = newSize.Width - iImageSize;
                int y = newSize.Height - iImageSize;                

                iPleaseWaitImage.Location    = new Point(x/2, y/4);
                iPleaseWaitImage.Size        = new Size(iImageSize, iImageSize);
                             
                iPleaseWaitLabel.Location = new Point(10, (y / 3) + iImageSize);
                iPleaseWaitLabel.Size     = new Size(newSize.Width - 20, y/2);
            }
        }
    }
}
