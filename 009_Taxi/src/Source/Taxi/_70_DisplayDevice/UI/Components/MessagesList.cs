/*
 * Shows the message history in one word-wrapped list under a row of filter tabs. All five tabs
 * share the same list view, so choosing a tab only changes the filter on the global message
 * history, then scrolls the list back to the start and refreshes it. Layout is recomputed whenever
 * the panel is resized or its layout resumes, and is skipped while layout is suspended. Scrolling
 * and data-display calls are passed straight through to the list view.
 */
using System;
using System.Collections.Generic;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Messages;
using System.Drawing;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Devices;
using Zaltelio.Data;

namespace Zaltelio.Taxi.UI.Controls
{
	public class MessagesList : Panel, IDataSourceDisplay
	{
		private ListView	messagesListView;
		private Tabs		tabs;

		private Tab			allTab;
		private Tab			normalTab;
		private Tab			globalTab;
		private Tab			urgentTab;
		private Tab			statusTab;
		
		public TableDataSource DataSource
		{ 
			get { return messagesListView.DataSource; }
			set { messagesListView.DataSource = value; }
		}
		
		public MessagesList()
		{
			this.InitializeComponent();
			this.CreateTabs();
			this.iTheme = "MessagesList";
			messagesListView.Header.Columns.Add("MessagesList.Header.Message", 100, Zaltelio.UI.Drawing.Painting.Alignment.CentreLeft);
		}
		
		public void ScrollStart()
		{
			messagesListView.ScrollStart();
		}
		
		public void ScrollEnd()
		{
			messagesListView.ScrollEnd();
		}
		
		public void PageUp()
		{
			messagesListView.PageUp();
		}
		
		public void PageDown()
		{
			messagesListView.PageDown();
		}
		
		public void SelectNextTab()
		{
			tabs.SelectNextTab();
		}

		/// <summary>
		/// RebuildLayout does nothing while layout is suspended, so any size changes made during
		/// suspension are applied here.
		/// </summary>
		protected override void OnLayoutResumed()
		{
			base.OnLayoutResumed();
			this.RebuildLayout();
		}

		protected override void OnResized(Size newSize, Size oldSize)
		{
			base.OnResized(newSize, oldSize);
			this.RebuildLayout();
		}

		private void InitializeComponent()
		{
			ScreenLogistics displaySizeLogistics = Device.Current.ScreenLogistics;
			int tabHMargin = displaySizeLogistics.Width > 320 ?  5 : 1;
			int tabVMargin = displaySizeLogistics.Height > 320 ?  5 : 1;
			float detailsFontSize = 14;
			
			if (displaySizeLogistics.IsPortrait)
			{
				detailsFontSize = displaySizeLogistics.Height / 32;
			}
			else
			{
				detailsFontSize = Math.Max(11, displaySizeLogistics.Height * 7 / 240);
			}
			
			messagesListView = new ListView();
			tabs = new Tabs();

			// tabs
			tabs.Theme = "MessagesList.Tabs";
			tabs.AnchorTo = Control.Anchor.Top | Control.Anchor.LeftRight;
			tabs.CornerArcSize = 7;
			tabs.Font = Zaltelio.UI.Drawing.FontFactory.CreateFont(detailsFontSize);
			tabs.HorizontalMargin = tabHMargin;
			tabs.VerticalMargin = tabVMargin;

			// messagesListView
			messagesListView.Theme = "MessagesList.List";
			messagesListView.TextWrappingMode = Wrapping.WordWrap;
			messagesListView.ShowHeader = false;
			messagesListView.FrameThickness = 0;
			this.CornerArcSize = messagesListView.CornerArcSize;

			// MessagesList
			this.Controls.Add(messagesListView);
			this.Controls.Add(tabs);
		}

		/// <summary>
		/// Every tab is bound to the same messagesListView; only the filter chosen in
		/// TabSelectionChanged differs between them.
		/// </summary>
		private void CreateTabs()
		{
			tabs.TabChanged += this.TabSelectionChanged;
			allTab = tabs.Items.Add(messagesListView, "MessagesScreen.AllFilter", true, true);
			normalTab = tabs.Items.Add(messagesListView, "MessagesScreen.NormalFilter", true, false);
			globalTab = tabs.Items.Add(messagesListView, "MessagesScreen.GlobalFilter", true, false);
			urgentTab = tabs.Items.Add(messagesListView, "MessagesScreen.UrgentFilter", true, false);
			statusTab = tabs.Items.Add(messagesListView, "MessagesScreen.StatusFilter", true, false);
		}

		/// <summary>
		/// The tabs are inset 2 pixels and the list starts 3 pixels below the tabs' height: Height
		/// 300 and tabs height 40 put the list at y=43 with height 257.
		/// </summary>
		private void RebuildLayout()
		{
			if (this.LayoutSuspended == false)
			{
				// Tabs.
				int tabsHeight = tabs.CalculateRequiredHeight();
				tabs.Size = new Size(this.Width - 4, tabsHeight);
				tabs.Location = new Point(2, 2);

				// Messages view.
				messagesListView.Location = new Point(1, tabsHeight + 3);
				messagesListView.Size = new Size(this.Width - 1, this.Height - (tabsHeight + 3));
			}
		}
		
		/// <summary>
		/// The All tab clears filtering by using MessageType.None. A tab matching none of the five
		/// leaves the filter as it was but still scrolls to the start and refreshes.
		/// </summary>
		private void TabSelectionChanged(Tab aTab)
		{
			if (allTab == aTab)
			{
				TaxiDataSource.Current.MessageHistory.SetFilter(MessageDataRow.MessageType.None);
			}
			else if (normalTab == aTab)
			{
				TaxiDataSource.Current.MessageHistory.SetFilter(MessageDataRow.MessageType.Normal);
			}
			else if (globalTab == aTab)
			{
				TaxiDataSource.Current.MessageHistory.SetFilter(MessageDataRow.MessageType.Global);
			}
			else if (urgentTab == aTab)
			{
				TaxiDataSource.Current.MessageHistory.SetFilter(MessageDataRow.MessageType.Urgent);
			}
			else if (statusTab == aTab)
			{
				TaxiDataSource.Current.MessageHistory.SetFilter(MessageDataRow.MessageType.Status);
			}

			ScrollStart();
			Refresh();
		}

		#region IDataSourceDisplay Members

		public void UpdateDisplay(int updateRowPos, Zaltelio.Data.TableDataRow updateRow)
		{
			messagesListView.UpdateDisplay(updateRowPos, updateRow);
		}

		public bool ScrollToItem(int aRowPos)
		{
			return messagesListView.ScrollToItem(aRowPos);
		}
		
		public void CheckScrollOffset()
		{
			messagesListView.CheckScrollOffset();
		}

		#endregion
	}
}
