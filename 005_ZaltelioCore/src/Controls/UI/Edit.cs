/*
 * A ScrollingLabel under another name, adding no behaviour of its own.
 */
namespace Zaltelio.UI.Controls
{
    public class Edit : ScrollingLabel
    {
        public Edit()
            : base()
        {
        }
    }
}
