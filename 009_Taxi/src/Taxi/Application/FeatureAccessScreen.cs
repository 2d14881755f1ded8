/*
 * Lets the user turn features on or off with a check list. Each time the screen is entered the
 * check marks are reloaded from the configuration, so cancelled edits do not carry over. Save
 * writes every row back into the configuration, saves the parameters and leaves; Cancel leaves
 * without writing anything.
 */
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.User;
using Zaltelio.UI.Controls;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Application
{
    /// <summary>
    /// Screen to configure feature access
    /// </summary>
    class FeatureAccessScreen : BaseListScreen
    {
        private FeatureDataSource iDataSource;

        /// <summary>
        /// Constructor
        /// </summary>
        public FeatureAccessScreen()
            : base("FeatureAccessScreen", "FeatureAccessScreen.Title")
        {
            BaseInitialise(false);

            iDataSource = new FeatureDataSource();
            iListView.DataSource = iDataSource;
        }

        /// <summary>
        /// Custom enter
        /// </summary>
        public override void OnEnterScreen()
        {
            // Update data sources
            for (int i = 0; i < iDataSource.Count; i++)
            {
                // Assumes every row of FeatureDataSource is a FeatureDataRow; any other row type
                // would make this cast throw.
                FeatureDataRow row = (FeatureDataRow)iDataSource[i];
                row.Checked = Configuration.Current.Misc.IsFeatureAvailable(row.Feature);
            }
        }

        /// <summary>
        /// Add our buttons to the sidebar
        /// </summary>
        /// <param name="aUseScrollTopAndBottom"></param>
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar sideBar1 = GetSideBar(1);

            sideBar1.AddGraphicButton("SaveButton", OnSaveButtonClicked);
            sideBar1.AddGraphicButton("CancelButton", OnBackButtonClicked);
        }

		/// <summary>
		/// Create the listview
		/// </summary>
		protected override Zaltelio.UI.Controls.ListView CreateList()
		{
			CheckListView listView = new CheckListView();

			// CheckListView supplies the check mark for each row; column widths 80 and 20 add up
			// to 100.
			listView.Header.Columns.Add("FeatureAccessScreen.Header.Name", 80, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);
			listView.Header.Columns.Add("", 20, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);

			return listView;
		}
        
        #region events

        private void OnSaveButtonClicked()
        {
            // Update parameters
            for (int i = 0; i < iDataSource.Count; i++)
            {
                FeatureDataRow row = (FeatureDataRow)iDataSource[i];
                // Every row is written, changed or not.
                Configuration.Current.Misc.SetFeatureAvailable(row.Feature, row.Checked);
            }
            // Saved once, after all features are updated.
            TaxiDataSource.Current.SaveParameters(Configuration.Current);

            OnBackButtonClicked();
        }

        #endregion
    }
}
