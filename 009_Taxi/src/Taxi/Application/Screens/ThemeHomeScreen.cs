/*
 * Lets the user choose the home screen from a list backed by a data source that this screen owns.
 */
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;

using Zaltelio.Taxi.Data.Themes;


namespace Zaltelio.Taxi.Application
{
    internal class ThemeHomeScreen
        : BaseListScreen
    {
        /// <summary>
        /// A single instance kept for the life of the screen, so SaveSelection acts on the same
        /// rows the list shows.
        /// </summary>
        HomeScreenDataSource iDataSource = new HomeScreenDataSource();


        public ThemeHomeScreen()
            : base("ThemeHomeScreen", "WindowHierarchy.ThemeHome")
        {
            BaseInitialise(false);
            iListView.DataSource = iDataSource;
        }


        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar aSideBar1 = GetSideBar(1);
            aSideBar1.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
            aSideBar1.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
            aSideBar1.AddGraphicButton("SaveButton", OnSaveButtonClicked);
        }

        protected override ListView CreateList()
        {
            ListView aList = new ListView();
            aList.Header.Columns.Add("HomeScreenList.Header.Theme", 100, Alignment.MiddleLeft);
            aList.TextWrappingMode = Wrapping.DotTerminatedWordWrap;

            return aList;
        }


        private void OnSaveButtonClicked()
        {
            // Only when the data source reports that the selection was saved is the main form told
            // and the screen closed; on false the user stays here to choose again.
            if (iDataSource.SaveSelection() == true)
            {
                MainForm.Instance.OnHomeScreenChanged();
                OnBackButtonClicked();
            }
        }
    }
}
