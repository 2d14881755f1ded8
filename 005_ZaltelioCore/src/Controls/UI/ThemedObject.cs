using System.Drawing;

using Zaltelio.UI.Imaging;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// An object whose colours and images come from the current theme, under the name of its theme.
    /// </summary>
    public class ThemedObject
    {
        protected string iTheme;

        public virtual string Theme
        {
            get { return iTheme; }
            set { iTheme = value; }
        }

        protected Color GetThemeColour(string aName)
        {
            return Zaltelio.UI.Theming.Theme.Current.GetColour(iTheme + "." + aName);
        }

        protected Bitmap GetThemeImage(string aName)
        {
            return ImageLoader.Images.GetImage(iTheme + "." + aName);
        }

        protected Bitmap GetThemeImage(string aName, int aWidth, int aHeight)
        {
            return ImageLoader.Images.GetImage(iTheme + "." + aName, aWidth, aHeight);
        }
    }
}
