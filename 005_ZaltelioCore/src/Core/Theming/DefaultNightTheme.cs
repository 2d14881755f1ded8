/*
 * Night theme read from the Default_Night theme file; it sets NightMap after the base constructor
 * has loaded that file.
 */
namespace Zaltelio.UI.Theming
{
    public class DefaultNightTheme : Theme
    {
        #region Construction

        public DefaultNightTheme()
            : base("Default_Night")
        {
            this.NightMap = true;
            this.ThemeId = ThemeIdentifier.DefaultNight;
        }

        #endregion Construction
    }
}
