/*
 * Lists the parameters of a single parameter group, with name and value columns. The group is
 * supplied through DataSource, which rebinds the list and scrolls back to the top. When brought to
 * front, the window title combines the screen title with the group's translated type name.
 * Selection changes decide whether Edit is enabled. Edit passes the selected parameter to the main
 * form.
 */
using Zaltelio;
using Zaltelio.Taxi.Data;
using Zaltelio.Locales;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	///    This screen displays details of the parameters that are configured.
	/// </summary>
	internal class ParametersScreen : BaseListScreen
	{
		private ParameterTypesDataRow iDataSource;
		
		private GraphicButton iEditButton;
		
		public ParameterTypesDataRow DataSource
		{
			get { return this.iDataSource; }
			// Assigning a group replaces the list contents and resets scrolling, so a new group
			// always starts at its first row.
			set
			{
				this.iDataSource = value;
				this.iListView.DataSource = iDataSource.Parameters;
				this.iListView.ResetScroll();
			}
		}
		
		public ParametersScreen() : base("ParametersScreen", "ParametersScreen.Title")
		{
			BaseInitialise(false /*aShowList*/);
			
			iListView.SelectionChanged += this.OnSelectionChanged;
		}
		
		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			
			// With no group assigned yet, the title is left as it was.
			if (iDataSource != null)
			{
				string title =
					string.Format("{0} - {1}", Locale.Current.Translations["ParametersScreen.Title"], Locale.Current.Translations[iDataSource.TypeName]);
			
				TaxiDataSource.Current.WindowManager.SetWindowTitle(title, false);
			}
		}

		#region Protected Methods
		
		protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
		{
			SideBar leftBar = GetSideBar(1);
			leftBar.AddGraphicButton("MiniBackButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			
			if (aUseScrollTopAndBottom)
			{
				// The created button is kept so that OnSelectionChanged can enable or disable it.
				iEditButton = leftBar.AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
			}
			else
			{
				iEditButton = GetSideBar(2).AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
			}
		}

		protected override ListView CreateList()
		{
			ListView list = new ListView();
			
			list.Header.Columns.Add("ParametersList.Header.Name",  65, Alignment.MiddleLeft);
			list.Header.Columns.Add("ParametersList.Header.Value", 35, Alignment.MiddleRight);
			
			return list;
		}

		#endregion
		
		private void OnEditButtonClicked()
		{
			Parameter param = DataSource.Parameters.SelectedItem;
			
			MainForm.Instance.EditParameter(param, false);
		}
		
		private void OnSelectionChanged()
		{
			// Relies on iEditButton having been created by AddSidebarButtons.
			Parameter param = DataSource.Parameters.SelectedItem;
			
			// With nothing selected, Edit keeps its previous state.
			if (param != null)
			{
				// Edit is disabled only when flagged parameters are locked from the UI and this
				// parameter is lockable. Every other combination enables it.
				iEditButton.Enabled = (!DeviceSecurity.Current.FlaggedParametersLockedFromUI || (! param.Lockable));
				iEditButton.Invalidate();
			}
		}
	}
}
