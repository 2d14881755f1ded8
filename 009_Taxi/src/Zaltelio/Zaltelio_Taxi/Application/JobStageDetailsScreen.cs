using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// JobStageDetailsScreen represents an individual screen used to show the details of a single job stage.
	/// </summary>
	internal class JobStageDetailsScreen : BaseTaxiScreen
	{
		TitledPanel iPanel;
		JobInfoDetailsView iDetailsView;
		bool iCompleted;

		//---------------------------------------------------------------------
		// Constructor
		//---------------------------------------------------------------------

		/// <summary>
		/// Constructs the screen.
		/// </summary>
		public JobStageDetailsScreen()
			: base("JobStageDetailsScreen", "JobStageDetailsScreen.Title")
		{
			BaseInitialise(true);
		}

		//---------------------------------------------------------------------
		// Public methods
		//---------------------------------------------------------------------

		/// <summary>
		/// Sets the page to be shown on the screen.
		/// </summary>
		/// <param name="aPage">The page to show.</param>
		public void SetDataSource(JobInfoItems aPage)
		{
			// The panel title and theme are set from the page before the view is given the same
			// page, laid out and selected.
			UpdatePanel(aPage);

			iDetailsView.SetDataSource(aPage);
			iDetailsView.CreateLayout();
			iDetailsView.OnSelected();
		}

		/// <summary>
		/// Called when the job stage has been completed. This method returns true if and only if this function caused the job stage to be completed.
		/// </summary>
		/// <returns>True if the event has completed the job stage, otherwise false.</returns>
		public bool OnJobStageCompleted()
		{
			// Captured before UpdatePanel overwrites iCompleted, so only a change from not
			// completed to completed returns true. A repeat call for a stage that was already
			// completed returns false.
			bool oldCompleted = iCompleted;

			UpdatePanel(iDetailsView.DataSource);

			return iCompleted && !oldCompleted;
		}

		/// <summary>
		/// Called when the general job data (not the stage data) has changed.
		/// </summary>
		public void OnJobDataChanged()
		{
			iDetailsView.OnJobDataChanged();
		}

		//---------------------------------------------------------------------
		// Protected methods
		//---------------------------------------------------------------------

		/// <summary>
		/// Forms the screen, adding all of the necessary components.
		/// </summary>
		/// <param name="aScreen">The logistics of the screen device.</param>
		/// <param name="aMainRect">A reference to the rectangle to place all of the controls on the screen.</param>
		protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
			int margin = 3;
			int toolbarButtons = 0;

			// Only the 240x320 screen gets a 1-pixel list margin and 6 toolbar buttons per page.
			// Every other size uses a margin of 3 and 0 buttons.
			if (aScreen.GetScreenSize() == ScreenSize.Size_240x320)
			{
				margin = 1;
				toolbarButtons = 6;
			}

			int space = aScreen.ControlSpacing;

			iPanel = new TitledPanel();
			iDetailsView = new JobInfoDetailsView();

			// Shrinks the rectangle by the spacing on every side, e.g. 200 wide with spacing 4
			// becomes 192 wide.
			aMainRect.Inflate(-space, -space);

			iPanel.Theme = "JobStageDetailsView";
			iPanel.Bounds = aMainRect;
			iPanel.FrameThickness = 1;
			iPanel.HeaderMargin = 1;

			// Placed at the origin because it is a child of the panel's client area, not of the
			// screen.
			iDetailsView.Location = new Point(0, 0);
			iDetailsView.Size = iPanel.ClientArea.Size;
			iDetailsView.ListLabelVerticalMargin = margin;
			iDetailsView.ToolbarButtonsPerPage = toolbarButtons;

			Controls.Add(iPanel);

			iPanel.ClientArea.Controls.Add(iDetailsView);
		}

		/// <summary>
		/// Called when sidebars are posted.
		/// </summary>
		/// <param name="aScreen">The logistics of the screen device.</param>
		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			SideBar sideBar = GetSideBar(1);

			sideBar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			sideBar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
			sideBar.AddGraphicButton("NextTabButton", OnNextPageButtonClicked);

			sideBar.LayoutControls();
		}

		//---------------------------------------------------------------------
		// Private methods
		//---------------------------------------------------------------------

		private void UpdatePanel(JobInfoItems aPage)
		{
			// A null page leaves the title, theme and iCompleted unchanged.
			if (aPage != null)
			{
				bool completed = false;
				string theme = "TitledPanel.Title";

				// Any status other than Completed or Current keeps the default theme and counts as
				// not completed.
				switch (aPage.Status) 
				{
					case JobStageStatus.Completed:
						{
							completed = true;
							theme = "JobStageDetailsView.CompletedTitle";
						}
						break;

					case JobStageStatus.Current:
						theme = "JobStageDetailsView.CurrentTitle";
						break;
				}

				iPanel.Title = aPage.TranslatedTabLabel;
				// The label is shown as given rather than looked up as a translation key.
				iPanel.TranslateTitle = false;
				iPanel.TitleTheme = theme;

				iCompleted = completed;
			}
		}

		private void OnNextPageButtonClicked()
		{
			// When ShowNextPage returns false, the view is selected again instead.
			if (!iDetailsView.ShowNextPage()) 
			{
				iDetailsView.OnSelected();
			}
		}
	}
}
