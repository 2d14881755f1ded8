/*
 * A list view themed "CommandsList" with one centred column 100 wide. Its header is given as a
 * translation key.
 */
namespace Zaltelio.Taxi.UI.Controls
{
    using Zaltelio.Locales;
    using Zaltelio.Taxi.Data.Commands;
    using Zaltelio.UI.Controls;
    using static Zaltelio.UI.Drawing.Painting;

    #region CommandsList

    public class CommandsList : ListView
    {
        public CommandsList()
        {
            this.iTheme = "CommandsList";
            
            this.Header.Columns.Add("CommandsList.Header.Command", 100, Alignment.Centre);
        }
    }

    #endregion
}
