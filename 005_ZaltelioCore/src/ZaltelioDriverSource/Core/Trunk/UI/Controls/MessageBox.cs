namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// A scrolling text panel that its owner shows over its other controls, and that raises Closed when closed.
    /// </summary>
    public class MessageBox : ScrollingTextPanel
    {
        public event OnClosedDelegate Closed;

        public MessageBox()
        {
        }

        public void Close()
        {
            Visible = false;
            if (Closed != null)
            {
                Closed();
            }
        }
    }
}
