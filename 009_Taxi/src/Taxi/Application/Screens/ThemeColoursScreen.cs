/*
 * Lists the available themes and lets the user apply the selected one. The list is bound to the
 * shared theme collection in the constructor. Selecting tells that collection to switch to its
 * selected row and then tells the main form, so it can redraw with the new theme.
 */
using System.Drawing;

using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Devices;

using Zaltelio.Taxi.Data;


namespace Zaltelio.Taxi.Application
{
    internal class ThemeColoursScreen
        : BaseListScreen
    {
        public ThemeColoursScreen()
            : base("ThemeColoursScreen", "WindowHierarchy.ThemeColours")
        {
            BaseInitialise(false);
            iListView.DataSource = TaxiDataSource.Current.Themes;
        }


        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar aSideBar1 = GetSideBar(1);
            aSideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            aSideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);

            // When scroll top and bottom are in use, the select button shares the first sidebar;
            // otherwise it goes on the second sidebar.
            if (aUseScrollTopAndBottom)
            {
                aSideBar1.AddGraphicButton("ThemeColoursScreen.SelectButton", OnSelectButtonClicked);
            }
            else
            {
                SideBar aSideBar2 = GetSideBar(2);
                aSideBar2.AddGraphicButton("ThemeColoursScreen.SelectButton", OnSelectButtonClicked);
            }
        }

        protected override ListView CreateList()
        {
            ListView aList = new ListView();
            // The column widths 17 and 83 add up to 100, the same total the single-column screens
            // use.
            aList.Header.Columns.Add("ThemesList.Header.Icon", 17, Alignment.MiddleLeft);
            aList.Header.Columns.Add("ThemesList.Header.Theme", 83, Alignment.MiddleLeft);
            return aList;
        }


        private void OnSelectButtonClicked()
        {
            TaxiDataSource.Current.Themes.ChangeThemeToSelected();
            MainForm.Instance.ThemeChanged();
        }
    }
}
