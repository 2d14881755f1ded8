using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Previews jobs requested from the dispatcher on every entry. OK releases the selected job,
	/// and View shows its details as text in place of the list.
	/// </summary>
	class JobPreviewScreen : Zaltelio.Taxi.UI.CommonScreens.BaseTaxiScreen
	{
		#region Private Fields

		Zaltelio.UI.Controls.ListView iListView;
		PleaseWaitPanel iPleaseWaitPanel;
		MessageBox iJobDetailsView;
		GraphicButton iViewButton;

		/// <summary>
		/// Field initialisers run before the base constructor, so this source exists before any
		/// constructor code touches it.
		/// </summary>
		JobPreviewDataSource iDataSource = new JobPreviewDataSource();

		#endregion

		#region Public Interface

		public JobPreviewScreen()
			: base("JobPreviewScreen", "WindowHierarchy.JobPreview")
		{
			// iListView is only assigned in InitialiseScreen, so it must exist before it is bound
			// below.
			BaseInitialise(true);

			// Bind up the data source for the main list
			iListView.DataSource = iDataSource;
			iDataSource.RegisterInterface(iListView);
			iDataSource.JobsUpdated += OnJobsUpdated;
		}

		public override void OnEnterScreen()
		{
			iPleaseWaitPanel.Visible = true;
			iListView.Visible = false;
			iJobDetailsView.Visible = false;

			UpdateViewButton();

			base.OnEnterScreen();

			// The request is sent only once the screen is in the please-wait state, so JobsUpdated
			// can reveal the list whenever it fires.
			iDataSource.RequestJobs();
		}

		#endregion

		#region BaseTaxiScreen Implementation

		protected override void InitialiseScreen(Zaltelio.Devices.ScreenLogistics aScreen, ref System.Drawing.Rectangle aMainRect)
		{
			iListView = new Zaltelio.UI.Controls.ListView();
			iPleaseWaitPanel = new PleaseWaitPanel(aScreen);
			iJobDetailsView = new MessageBox();

			int controlSpace = aScreen.ControlSpacing;
			// For example, (0,0,240,200) with spacing 4 becomes (4,4,232,192), and the caller sees
			// this through ref.
			aMainRect.Inflate(-controlSpace, -controlSpace);

			// Configure the main list
			iListView.Bounds = aMainRect;

			// Define the columns for the front page of the list
			iListView.Header.Columns.Add("JobPreviewList.Header.Date", 25, Painting.Alignment.Left);
			iListView.Header.Columns.Add("JobPreviewList.Header.Time", 25, Painting.Alignment.Left);
			iListView.Header.Columns.Add("JobPreviewList.Header.Job", 50, Painting.Alignment.Left);
			// Wrapping lets long job text take more than one line in a row.
			iListView.TextWrappingMode = Zaltelio.UI.Drawing.Painting.Wrapping.Enabled;

			// Configure the thingy
			iPleaseWaitPanel.Bounds = aMainRect;
			iPleaseWaitPanel.Title = "JobPreviewScreen.PleaseWaitTitle";

			// Configure the job detail view
			iJobDetailsView.Bounds = aMainRect;
			iJobDetailsView.FrameThickness = 1;
			iJobDetailsView.HeaderMargin = 5;
			// Message comes from BuildJobInfoText using job data, so it is shown as is rather than
			// translated.
			iJobDetailsView.TranslateMessage = false;
			iJobDetailsView.Closed += OnJobDetailsViewClosed;

			// Add the three widgets to the main window
			Controls.Add(iListView);
			Controls.Add(iPleaseWaitPanel);
			Controls.Add(iJobDetailsView);
		}

		protected override void InitialiseSidebars(Zaltelio.Devices.ScreenLogistics aScreen)
		{
			SideBar leftSidebar = GetSideBar(1);
			SideBar rightSideBar = GetSideBar(2);

			// Add the buttons that are on the left sidebar
			leftSidebar.AddGraphicButton("MiniHomeButton", OnHomeButtonClicked);
			leftSidebar.AddGraphicButton("MiniBackButton", OnBackButtonClicked);
			leftSidebar.AddGraphicButton("OkButton", OnReleaseButtonClicked);

			// Both branches assign iViewButton, which UpdateViewButton relies on.
			if (aScreen.UseScrollTopAndBottom)
			{
				iViewButton = leftSidebar.AddGraphicButton("ViewButton", OnViewButtonClicked);

				// These are the buttons on the sidebar when we have the scroll top and bottom buttons
				rightSideBar.AddGraphicButton("MiniScrollTopButton", OnScrollTopButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollBottomButton", OnScrollBottomButtonClicked);
			}
			else
			{
				// These are the buttons that are on the right sidebar
				// They only apply when we don't have the scroll top and bottom buttons
				rightSideBar.AddGraphicButton("MiniScrollUpButton", OnScrollUpButtonClicked);
				iViewButton = rightSideBar.AddGraphicButton("ViewButton", OnViewButtonClicked);
				rightSideBar.AddGraphicButton("MiniScrollDownButton", OnScrollDownButtonClicked);
			}

			leftSidebar.LayoutControls();
			rightSideBar.LayoutControls();
		}

		#endregion

		#region Private Implementation

		void UpdateViewButton()
		{
			iViewButton.Theme = iJobDetailsView.Visible ? "DriverMessagesScreen.ListButton" : "ViewButton";
			iViewButton.Invalidate();
		}

		#endregion

		#region Event Handlers

		void OnReleaseButtonClicked()
		{
			// With no selected job, OK does nothing.
			JobPreviewDataRow job = iDataSource.SelectedItem as JobPreviewDataRow;
			if (job != null)
				iDataSource.ReleaseJob(job.Number);
		}

		void OnViewButtonClicked()
		{
			if (iJobDetailsView.Visible)
			{
				iJobDetailsView.Close();
			}
			else
			{
				JobPreviewDataRow job = iDataSource.SelectedItem as JobPreviewDataRow;
				if (job != null)
				{
					iListView.Visible = false;
					// The text is set and the scroll reset before showing, so a new job never
					// opens at the previous job's scroll position.
					iJobDetailsView.Message = job.BuildJobInfoText();
					iJobDetailsView.ScrollStart();
					iJobDetailsView.Visible = true;
					iJobDetailsView.Invalidate();

					UpdateViewButton();
				}
			}
		}

		void OnScrollTopButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iListView.Visible)
			{
				iListView.ScrollStart();
			}
			else if (iJobDetailsView.Visible)
			{
				// Move the selection, close, then reopen for the new job. OnViewButtonClicked
				// toggles on Visible, so Close must hide the view first or the reopen would just
				// close it again.
				iDataSource.MoveSelectedTop();
				iJobDetailsView.Close();
				OnViewButtonClicked();
			}
		}

		void OnScrollUpButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iListView.Visible)
			{
				iListView.PageUp();
			}
			else if (iJobDetailsView.Visible)
			{
				iDataSource.MoveSelectedUp();
				iJobDetailsView.Close();
				OnViewButtonClicked();
			}
		}

		void OnScrollDownButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iListView.Visible)
			{
				iListView.PageDown();
			}
			else if (iJobDetailsView.Visible)
			{
				iDataSource.MoveSelectedDown();
				iJobDetailsView.Close();
				OnViewButtonClicked();
			}
		}

		void OnScrollBottomButtonClicked()
		{
			// Depending on what is currently being displayed, the scroll action may have to
			//	be conveyed to the appropriate data source
			if (iListView.Visible)
			{
				iListView.ScrollEnd();
			}
			else if (iJobDetailsView.Visible)
			{
				iDataSource.MoveSelectedBottom();
				iJobDetailsView.Close();
				OnViewButtonClicked();
			}
		}

		void OnJobsUpdated()
		{
			iPleaseWaitPanel.Visible = false;
			iListView.Visible = true;
			iListView.Invalidate();
		}

		void OnJobDetailsViewClosed()
		{
			iListView.Visible = true;
			iListView.Invalidate();
			UpdateViewButton();
		}

		#endregion
	}
}
