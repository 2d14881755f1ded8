/*
 * Sets up a TitledPanel whose client area holds one multi-line, auto-scrolling label that shows
 * Message.
 */
using System.Drawing;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A titled panel showing a message that wraps and scrolls (a tap on it scrolls towards the tap).
    /// </summary>
    public class ScrollingTextPanel : TitledPanel
    {
        private ScrollingLabel iMessageLabel;

        public string Message
        {
            get { return iMessageLabel.Text; }
            set
            {
                iMessageLabel.Text = value;
                // Redraws the label at once so the new text shows.
                iMessageLabel.Invalidate();
            }
        }

        public bool TranslateMessage
        {
            get { return iMessageLabel.TranslateText; }
            set { iMessageLabel.TranslateText = value; }
        }

        public ScrollingTextPanel()
        {
            iMessageLabel = new ScrollingLabel();
            iMessageLabel.AnchorTo = Control.Anchor.All;
            // Fills the client area, and Anchor.All keeps it filled after resizes.
            iMessageLabel.Bounds = new Rectangle(0, 0, ClientArea.Width, ClientArea.Height);
            iMessageLabel.Theme = "ScrollingTextPanel.Message";
            iMessageLabel.SingleLine = false;
            iMessageLabel.Margin = 5;
            iMessageLabel.AutoScroll = true;
            iMessageLabel.FillCentre = true;
            ClientArea.Controls.Add(iMessageLabel);
        }

        public void ScrollStart()
        {
            iMessageLabel.ScrollStart();
        }
    }
}
