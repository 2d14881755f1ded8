/*
 * Shows the job selected in the job history in one of two layouts: a single job info view with a
 * tab button, or, for multi-pickup jobs, a list of the job's stages with scroll controls.
 * ShowSelectedJob picks the layout, toggles the matching controls and stretches the meter to the
 * layout's right edge. BuildMultiPickupData refills the stage list from the job's pages and stores
 * that job in iJob, which OnJobStageCompleted and OnJobDataChanged compare against before passing
 * updates on. The selected stage is pushed to the separate JobStageDetailsScreen, looked up by
 * name through the window manager. iJobInfoView and iStageList are assigned only in
 * InitialiseScreen, so the constructor's use of them after BaseInitialise depends on that override
 * having run.
 */
using System;
using System.Drawing;

using Zaltelio.Data;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;

using Zaltelio.Locales;
using Zaltelio.UI.WindowManagement;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Application
{
	internal class CurrentJobScreen : BaseTaxiScreen
	{
		private JobInfoView iJobInfoView;
		private ListView iStageList;
		private SideBar iDynamicSideBar;
		private SideBar iScrollSideBar;
		private GraphicButton iTabButton;
        private GraphicButton iViewButton;

		/// <summary>
		/// The multi-pickup job last loaded into the stage list; it stays null until such a job is
		/// shown and is not cleared when a single-pickup job is shown afterwards.
		/// </summary>
		private JobDataRow iJob;
		
		#region Constructors

		public CurrentJobScreen() : base("CurrentJobScreen", "WindowHierarchy.CurrentJob")
		{
			BaseInitialise(true);

			TaxiDataSource.Current.CurrentJobActions.RegisterInterface(iJobInfoView);
			iStageList.DataSource = new JobStageDataSource();
		}
	
		#endregion

		#region Methods

		/// <summary>
		/// Reads the selected job without a null check, so a selected item must exist;
		/// IsValidToShow tests for this. "right" becomes the scroll side bar's left edge for
		/// multi-pickup jobs and the info view's right edge otherwise, and the landscape meter is
		/// stretched to it: with the meter at Left 10 and the scroll bar at Left 400, the meter
		/// width becomes 390.
		/// </summary>
		public void ShowSelectedJob(bool aRefreshStage)
		{
			JobDataRow job = TaxiDataSource.Current.JobHistory.SelectedItem;
			bool isMulti = job.IsMultiPickup;
			int right;

			if (isMulti)
            {
				BuildMultiPickupData(job);
				right = iScrollSideBar.Left;
			}
			else
            {
				iJobInfoView.Job = job;

				right = iJobInfoView.Right;

				// A single-pickup job has no stage list, so a stage details screen still in front
				// is covered by bringing this screen forward.
				if (TaxiDataSource.Current.WindowManager.FrontScreenName == "JobStageDetailsScreen")
                {
					TaxiDataSource.Current.WindowManager.BringToFront(this, false);
				}
			}

			iJobInfoView.Visible = !isMulti;
			iStageList.Visible = isMulti;

			iTabButton.Visible = !isMulti;
            // iViewButton is created only when the screen uses scroll top and bottom buttons, and
            // is null otherwise.
            if (iViewButton != null)
            {
				iViewButton.Visible = isMulti;
            }

			iScrollSideBar.Visible = isMulti;
			// Lays out the side bar again because the tab and view buttons on it have just changed
			// visibility.
			iDynamicSideBar.LayoutControls();

			if (GetMeter() != null && !Device.Current.ScreenLogistics.IsPortrait)
            {
				GetMeter().Width = right - GetMeter().Left;
			}

			if (aRefreshStage)
            {
				// Passing false hands the selected stage to the details screen without bringing
				// that screen to the front.
				ViewSelectedStage(false);
			}
		}

		/// <summary>
		/// Reacts only when aJob is the job loaded in the stage list. Rebuilding reselects
		/// aJob.CurrentStage. If the details screen returns true from its own OnJobStageCompleted
		/// and is in front, this screen is brought back over it.
		/// </summary>
		public void OnJobStageCompleted(JobDataRow aJob, WindowManager aWindowManager)
        {
			if (iJob != null && iJob == aJob)
            {
				BuildMultiPickupData(aJob);
				iStageList.Invalidate();

				JobStageDetailsScreen screen = (JobStageDetailsScreen)aWindowManager.GetScreen("JobStageDetailsScreen");
				if ((screen != null) && screen.OnJobStageCompleted())
                {
					if (aWindowManager.FrontScreenName == "JobStageDetailsScreen")
                    {
						aWindowManager.BringToFront(this, false);
					}
				}
			}
		}

		/// <summary>
		/// For multi-pickup jobs only the details screen is told, and only for the loaded job; the
		/// stage list is not rebuilt here. For any single-pickup job the info view is updated,
		/// whatever job is shown.
		/// </summary>
		public void OnJobDataChanged(JobDataRow aJob)
        {
			if (aJob.IsMultiPickup)
            {
				if (iJob == aJob)
                {
					JobStageDetailsScreen screen = (JobStageDetailsScreen)TaxiDataSource.Current.WindowManager.GetScreen("JobStageDetailsScreen");
					if (screen != null)
                    {
						screen.OnJobDataChanged();
					}
				}
			}
			else
            {
				iJobInfoView.OnJobDataChanged(aJob);
			}
		}
		
		#endregion

		#region BaseTaxiScreen Overrides

		public override void OnEnterScreen()
		{
			base.OnEnterScreen();
            // Entering refreshes the layout but does not push a stage to the details screen.
            ShowSelectedJob(false);
        }

		public override bool IsValidToShow()
        {
            return (TaxiDataSource.Current.JobHistory.SelectedItem != null);
        }
		#endregion

		#region PopUpScreen Overrides

		/// <summary>
		/// The info view and stage list share the main area and one of them is hidden at a time.
		/// The info view reaches the screen's right edge less one spacing: with Width 480, spacing
		/// 4 and a left edge of 4 after the inset, it is 472 wide.
		/// </summary>
		protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
			int spacing = aScreen.ControlSpacing;

			this.iJobInfoView = new JobInfoView(aScreen);

			iStageList = new ListView();

			aMainRect.Inflate(-spacing, -spacing);

			iJobInfoView.Location = aMainRect.Location;
			iJobInfoView.Size = new Size(this.Width - spacing - aMainRect.Left, aMainRect.Height);

			iStageList.Bounds = aMainRect;
			iStageList.TextWrappingMode = Zaltelio.UI.Drawing.Painting.Wrapping.EllipsisPath;
			int imageWidth = iStageList.CalculateColumWidth(aScreen.ListIconSize);
			// Widths of the text column and icon column add up to 100. The text column's header is
			// filled in later by BuildMultiPickupData.
			iStageList.Header.Columns.Add(String.Empty, 100 - imageWidth, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft, false);
			iStageList.Header.Columns.Add(String.Empty, imageWidth, Zaltelio.UI.Drawing.Painting.Alignment.MiddleLeft);

			Controls.Add(iJobInfoView);
			Controls.Add(iStageList);
		}

		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			iDynamicSideBar = GetSideBar(1);
			iScrollSideBar = GetSideBar(2);

			iDynamicSideBar.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
			iDynamicSideBar.AddGraphicButton("MiniBackButton", new OnButtonClickedDelegate(OnBackButtonClicked));
			if (Configuration.Current.Job.EnableJobTTS)
			{
				iDynamicSideBar.AddGraphicButton("CurrentJobScreen.SpeechButton", new OnButtonClickedDelegate(this.OnSpeechButtonClicked));
			}
			// The tab button is kept so ShowSelectedJob can hide it for multi-pickup jobs.
			iTabButton = iDynamicSideBar.AddGraphicButton("NextTabButton", new OnButtonClickedDelegate(OnTabButtonClicked));

            // With scroll top and bottom enabled, the view button goes on the dynamic side bar and
            // four scroll buttons go on the scroll side bar; otherwise the view button sits
            // between up and down on the scroll side bar and iViewButton is not set.
            if (aScreen.UseScrollTopAndBottom)
            {
				iViewButton = iDynamicSideBar.AddGraphicButton("ViewButton", new OnButtonClickedDelegate(OnViewButtonClicked));
				iScrollSideBar.AddGraphicButton("MiniScrollTopButton", new OnButtonClickedDelegate(OnScrollTopButtonClicked));
                iScrollSideBar.AddGraphicButton("MiniScrollUpButton", new OnButtonClickedDelegate(OnScrollUpButtonClicked));
                iScrollSideBar.AddGraphicButton("MiniScrollDownButton", new OnButtonClickedDelegate(OnScrollDownButtonClicked));
				iScrollSideBar.AddGraphicButton("MiniScrollBottomButton", new OnButtonClickedDelegate(OnScrollBottomButtonClicked));
            }
            else
            {
				iScrollSideBar.AddGraphicButton("MiniScrollUpButton", new OnButtonClickedDelegate(OnScrollUpButtonClicked));
				iScrollSideBar.AddGraphicButton("ViewButton", new OnButtonClickedDelegate(OnViewButtonClicked));
				iScrollSideBar.AddGraphicButton("MiniScrollDownButton", new OnButtonClickedDelegate(OnScrollDownButtonClicked));
			}

			iDynamicSideBar.LayoutControls();
			iScrollSideBar.LayoutControls();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Adds one stage row per page, selects the job's current stage, and sets the header to the
		/// translated stages label with the page count, e.g. a job with 3 pages shows the label
		/// followed by "(3)". The list then scrolls back to its start.
		/// </summary>
		private void BuildMultiPickupData(JobDataRow aJob)
		{
			TableDataSource ds = iStageList.DataSource;

			int pages = aJob.Pages.Count;

			ds.Clear();

            for (int i = 0; i < pages; i++)
            {
                ds.Add(new JobStageDataRow(aJob.Pages[i]));
            }

            ds.SelectItem(aJob.CurrentStage, true);

			iStageList.Header.Columns[0].Text = String.Format("{0} ({1})", Locale.Current.Translations["JobStageList.Header.Stages"], pages);
			iStageList.ScrollStart();

            iJob = aJob;
		}
		
		/// <summary>
		/// Does nothing when no stage is selected or the details screen is not found.
		/// </summary>
		private void ViewSelectedStage(bool aBringToFront)
		{
			JobStageDataRow jobStage = (JobStageDataRow)iStageList.DataSource.SelectedItem;
			if (jobStage != null)
            {
				JobStageDetailsScreen screen = (JobStageDetailsScreen)TaxiDataSource.Current.WindowManager.GetScreen("JobStageDetailsScreen");
				if (screen != null)
                {
					screen.SetDataSource(jobStage.Stage);
					if (aBringToFront)
                    {
						TaxiDataSource.Current.WindowManager.BringToFront(screen, true);
					}
				}
			}
		}

		private void OnSpeechButtonClicked()
		{
			TaxiDataSource.Current.SpeakCurrentJob();
		}

		private void OnTabButtonClicked()
		{
			iJobInfoView.ShowNextTab();
		}

		private void OnViewButtonClicked()
        {
			ViewSelectedStage(true);
		}

		private void OnScrollTopButtonClicked()
		{
			iStageList.ScrollStart();
		}

		private void OnScrollUpButtonClicked()
		{
			iStageList.PageUp();
		}

		private void OnScrollDownButtonClicked()
		{
			iStageList.PageDown();
		}

		private void OnScrollBottomButtonClicked()
		{
			iStageList.ScrollEnd();
		}

		#endregion
	}
}
