/*
 * Day theme loaded from the Default_Day theme file, with night mapping off.
 */
namespace Zaltelio.UI.Theming
{
    public class DefaultDayTheme : Theme
    {
        public DefaultDayTheme()
            : base("Default_Day")
        {
            this.NightMap = false;
            this.ThemeId = ThemeIdentifier.DefaultDay;
        }
    }
}
