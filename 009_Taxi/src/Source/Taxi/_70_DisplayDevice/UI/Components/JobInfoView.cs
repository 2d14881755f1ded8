using System;
using System.Drawing;
using System.Collections.Generic;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Core.Gps;
using Zaltelio.Devices;
using Zaltelio.Data;

namespace Zaltelio.Taxi.UI.Controls
{
	/// <summary>
	/// Shows a job either as one old-format view, or as tabs with one details view per non-empty
	/// page.
	/// </summary>
	internal class JobInfoView : Panel, IDataSourceDisplay
	{
		private Tabs				infoTabs;
		private JobInfoOldFormatView	iOldFormatView;
		private int					iToolbarButtonsPerPage;
		private int					iListLabelVerticalMargin;
		private Font				iDetailsFont;
		private JobDataRow			iJob;
		private List<JobInfoDetailsView> iDetailsViews = new List<JobInfoDetailsView>();

		public JobDataRow Job
		{
			set
			{
				// Setting the same job again keeps the current tab and page. Null on either side
				// always rebuilds.
				if (iJob == null || value == null
				 || iJob.IdenticalTo(value) == false)
				{
					iJob = value;
					CreateTabs();
				}
			}
		}

		public JobInfoView(ScreenLogistics aScreen)
		{
			float detailsFontSize = 18;
			int cornerArcSize = 7;
			int tabsVMargin = aScreen.Height > 320 ?  5 : 1;
			int oldFormatViewHHMargin = 8;
			int oldFormatViewScrollButtonsGap = 5;
			int oldFormatViewScrollButtonsPadding = 8;

			iToolbarButtonsPerPage = 0;
			iListLabelVerticalMargin = 3;
			iDetailsFont = Zaltelio.UI.Drawing.FontFactory.DefaultFont;
			
			if (aScreen.IsPortrait)
			{
				// Integer division, e.g. a 640 px high screen gives 20.
				detailsFontSize = aScreen.Height / 32;
				cornerArcSize = 0;
				oldFormatViewScrollButtonsGap = 3;
				oldFormatViewScrollButtonsPadding = 3;

				if (aScreen.Width >= 480)
				{
					oldFormatViewHHMargin = 14;
				}
			}
			else
			{
				// The font size must fit the height of the view (for short screens) and the total line length (for narrow screens).
				detailsFontSize = Math.Min(aScreen.Height * 3 / 80, aScreen.Width * 2 / 75);
				
				// E.g. 800x480 gives min(18, 21) = 18, while 320x240 gives min(9, 8) = 8, raised
				// to 12.
				if (detailsFontSize < 12)
				{
					detailsFontSize = 12;
				}

				if (aScreen.Height < 480)
				{
					// Elsewhere zero is kept, so the views keep their own default page size.
					iToolbarButtonsPerPage = 6;
					iListLabelVerticalMargin = 1;
					oldFormatViewScrollButtonsGap = 3;
				}
			}

			InitializeComponent();
			this.iTheme = "JobInfoView";
			this.CornerArcSize = cornerArcSize;
			this.FrameThickness = 1;
			this.BackgroundFillDirection = Zaltelio.UI.Drawing.Painting.FillDirection.Vertical;
			
			// Set properties.
			iOldFormatView.ToolbarButtonsPerPage = iToolbarButtonsPerPage;
			iOldFormatView.HorizontalMargin = oldFormatViewHHMargin;
			iOldFormatView.ScrollButtonsGap = oldFormatViewScrollButtonsGap;
			iOldFormatView.ScrollButtonsPadding = oldFormatViewScrollButtonsPadding;
			infoTabs.Font = Zaltelio.UI.Drawing.FontFactory.CreateFont(detailsFontSize);
			infoTabs.VerticalMargin = tabsVMargin;
			infoTabs.Height = infoTabs.CalculateRequiredHeight();
		}

		public void ShowNextTab()
		{
			// Show the next info tab, if any.
			// Page through the current details view first; when it has no more pages, show the next tab.
			JobInfoDetailsView currentDetailsView = GetCurrentDetailsView();

			if (currentDetailsView == null
			 || currentDetailsView.ShowNextPage() == false)
			{
				infoTabs.SelectNextTab();
			}
		}
		
		public void OnJobDataChanged(JobDataRow aJob)
		{
			// Reference comparison: only changes to the job being shown update the display.
			if (iJob == aJob)
			{
				foreach (JobInfoDetailsView view in iDetailsViews)
				{
					view.OnJobDataChanged();
				}

				iOldFormatView.CreateLayout();
			}
		}

		public override void SetListViewFonts(Font aFont)
		{
			// Kept so that details views created later by AddDetailsView use this font.
			iDetailsFont = aFont;
			base.SetListViewFonts(aFont);
		}

		private void InitializeComponent()
		{
			this.infoTabs = new Tabs();
			this.iOldFormatView = new JobInfoOldFormatView(Device.Current.GeneralGraphicButtonSize);

			// infoTabs
			this.infoTabs.Theme = "JobInfoView.Tabs";
			this.infoTabs.AnchorTo = Control.Anchor.Top | Control.Anchor.LeftRight;
			this.infoTabs.Location = new Point(2, 2);
			this.infoTabs.Size = new Size(236, 40);
			this.infoTabs.CornerArcSize = 7;
			this.infoTabs.TabChanged += this.TabSelectionChanged;

			// iOldFormatView
            this.iOldFormatView.AnchorTo = Control.Anchor.All;
			this.iOldFormatView.Location = new Point(1, 1);
			this.iOldFormatView.Size = new Size(238, 316);
			this.iOldFormatView.Visible = false;

			// JobInfoView
			this.Location = new Point(0, 0);
			this.Size = new Size(240, 320);
			this.Controls.Add(this.infoTabs);
			this.Controls.Add(this.iOldFormatView);
		}

		private void CreateTabs()
		{
			// Remove the job info tabs.
			infoTabs.Items.Clear();
			infoTabs.Visible = false;

			// Remove the job info details views and repopulate the job info details views.
			iOldFormatView.Visible = false;
			foreach (JobInfoDetailsView view in iDetailsViews)
			{
				this.Controls.Remove(view);
			}
			iDetailsViews.Clear();

			if (iJob != null)
			{
				JobDataSource jobHistory;

				/// The old job format doesn't use tabs.
				if (iJob.OldFormatText.Length != 0)
				{
					// Add the item to the view.
					iOldFormatView.SetDataSource(iJob);
					iOldFormatView.Top = 1;
					iOldFormatView.Height = Height - iOldFormatView.Top;
					iOldFormatView.Visible = true;
					iOldFormatView.CreateLayout();

					// Setup the job selection when editing comments or passenger names.
					jobHistory = TaxiDataSource.Current.JobHistory;
					jobHistory.SelectedPickup = iJob.Pickup;
					jobHistory.SelectedDestination = iJob.Destination;
					jobHistory.SelectedPassenger = null;
					// Leaves the tabs hidden and no details views exist in this mode.
					return;
				}
				
				/// Setup the details for each tab.
				foreach (JobInfoItems page in iJob.Pages)
				{
					// Only add pages that have items.
					if (page.Count > 0)
					{
						AddDetailsView(page);
					}
				}
				
				// Make the tabs visible and select the first tab.
				infoTabs.Visible = true;
				infoTabs.SelectNextTab();
			}
		}
		
		private void AddDetailsView(JobInfoItems aPage)
		{
			JobInfoDetailsView infoDetailsView = new JobInfoDetailsView();

			// The DetailsView.
			infoDetailsView.Location = new Point(1, infoTabs.Bottom + 1);
			// Fills from just below the tabs to the bottom, so the tabs' height must already be
			// set.
			infoDetailsView.Size = new Size(Width - 2, Height - infoDetailsView.Top);

			// Properties.
			infoDetailsView.ListLabelVerticalMargin = iListLabelVerticalMargin;
			infoDetailsView.SetListViewFonts(iDetailsFont);
			infoDetailsView.ToolbarButtonsPerPage = iToolbarButtonsPerPage;

			// Setup the layout controls.
			infoDetailsView.SetDataSource(aPage);
			infoDetailsView.CreateLayout();
			// Starts hidden so that GetCurrentDetailsView only finds the view of the selected tab.
			infoDetailsView.Visible = false;
			
			// Add the control to the child control collections.
			this.Controls.Add(infoDetailsView);
			infoTabs.Items.Add(infoDetailsView, aPage.TranslatedTabLabel, false, false);
			
			// Keep track of the details view.
			iDetailsViews.Add(infoDetailsView);
		}

		private JobInfoDetailsView GetCurrentDetailsView()
		{
			// Returns null in old-format mode or when the job has no page with items.
			foreach (JobInfoDetailsView view in iDetailsViews)
			{
				if (view.Visible)
				{
					// Found a visible view.
					return view;
				}
			}

			// No view is visible.
			return null;
		}

		private void TabSelectionChanged(Tab aTab)
		{
			JobInfoDetailsView view = GetCurrentDetailsView();

			if (view != null)
			{
				view.OnSelected();
			}
		}

		#region IDataSourceDisplay Members
		
		public void UpdateDisplay(int updateRowPos, Zaltelio.Data.TableDataRow updateRow)
		{
			foreach (JobInfoDetailsView view in iDetailsViews)
			{
				view.CreateLayout();
			}

			iOldFormatView.CreateLayout();
		}
		
		public bool ScrollToItem(int aRowPos)
		{
			return false;
		}

		public void CheckScrollOffset()
		{
		}
		
		#endregion
	}
}
