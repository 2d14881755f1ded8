using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;

namespace Zaltelio.UI.Application.Menus
{
	/// <summary>
	/// Implements the Tools menu screen (behind the tools password)
	/// </summary>
	internal class ToolsScreen : BaseMenuScreen
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="ToolsScreen"/> class.
		/// </summary>
		public ToolsScreen()
			: base( "ToolsScreen", "WindowHierarchy.Tools" )
		{
			// Complete base initialisation
			BaseInitialise( false );
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Add the menu buttons
		/// </summary>
		protected override void AddMenuButtons()
		{
			// Add system buttons
			iMenuButtons.Add( "HomeButton", "HomeButton", OnHomeButtonClicked );
			iMenuButtons.Add( "BackButton", "BackButton", OnBackButtonClicked );

			iMenuButtons.Add( "ToolsScreen.ParametersButton", "ParametersButton", OnParametersButtonClicked );
			iMenuButtons.Add( "ToolsScreen.ProgramButton", "ProgramButton", OnProgramButtonClicked );
			iMenuButtons.Add( "ToolsScreen.CalibrateButton", "CalibrateButton", OnCalibrateButtonClicked );
		}

		#endregion

		#region Private methods

		private void OnParametersButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront( "ParameterTypesScreen" );
		}

		private void OnProgramButtonClicked()
		{
			TaxiDataSource.Current.MdtProgram();
		}

		private void OnCalibrateButtonClicked()
		{
			MainForm.Instance.PopUpYesNoScreen( "CalibrateScreen.Question", true, "CalibrateScreen.Title", YesNoAction.CalibrateScreen, false );
		}

		#endregion
	}
}
