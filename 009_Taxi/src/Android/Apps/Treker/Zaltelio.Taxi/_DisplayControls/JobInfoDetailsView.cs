/*
 * Shows a set of job info items as text in an auto-scrolling label, above a toolbar of buttons for
 * the current job actions that apply to that data. SetDataSource fills the label. CreateLayout has
 * to come after it, because building the buttons reads the data source. The label's height then
 * depends on whether any button was made. OnJobDataChanged repeats both steps. OnSelected copies
 * the job's map points and passenger into the job history. A line is painted along the label's
 * bottom edge.
 */
namespace Zaltelio.Taxi.UI.Controls
{
    using System.Drawing;

    using Zaltelio.Data;
    using Zaltelio.Devices;
    using Zaltelio.Taxi.Data;
    using Zaltelio.Taxi.Data.CurrentJobActions;
    using Zaltelio.Taxi.Data.Jobs;
    using Zaltelio.UI.Controls;
    using static Zaltelio.UI.Drawing.Painting;

    #region JobInfoDetailsView

    public class JobInfoDetailsView : Control
	{
        #region Instance Variables

        private ScrollingLabel iTextLabel;
        private ButtonBar iToolbar;
        private JobInfoItems iDataSource;
        /// <summary>
        /// Zero, the default, means the toolbar keeps its own buttons-per-page setting.
        /// </summary>
        private int iToolbarButtonsPerPage;

        #endregion
        #region Properties

        /// <summary>
        /// Number of buttons to be shown on each page.
        /// </summary>
        public int ToolbarButtonsPerPage
        {
            set
            {
                iToolbarButtonsPerPage = value;
            }
        }

        public int ListLabelVerticalMargin
        {
            set
            {
                iTextLabel.Margin = value;
            }        
        }

        public JobInfoItems DataSource
        {
            get
            {
                return iDataSource;
            }
        }

        #endregion
        #region Constructors

        public JobInfoDetailsView()
        {
            InitializeComponent();                        
			Theme = "JobInfoDetailsView";
        }

        #endregion

        public void SetDataSource(JobInfoItems aPage)
		{
            iDataSource = aPage;
            // The text is set here, but the toolbar is not rebuilt until CreateLayout is called.
            SetLabelText(aPage);
		}

        /// <summary>
        /// With no buttons, the space kept for the toolbar is only its two vertical paddings. For
        /// example, padding 4 keeps 8 pixels, and the label gets Height - 8.
        /// </summary>
        public void CreateLayout()
        {
            int toolbarHeight = (iToolbar.VerticalPadding * 2);

            // Create the buttons.
            if (CreateCommandButtons())
            {
                toolbarHeight = iToolbar.Height;
            }

            iTextLabel.Size = new Size(Width, Height - toolbarHeight);
            iTextLabel.ScrollStart();
        }

        /// <summary>
        /// Shows next page, if it exists.
        /// </summary>
        /// <returns>True if next page has been shown, false otherwise.</returns>
        public bool ShowNextPage()
        {
            // A hidden view always reports false and does not scroll the label.
            return Visible && iTextLabel.PageDown();
        }

        /// <summary>
        /// Needs a data source to be set; the pickup uses the PickupAnyViaMulti point and the
        /// destination uses the DestinationAny point.
        /// </summary>
        public void OnSelected()
        {
            // Set the pickup, destination and passenger locations.
            iTextLabel.ScrollStart();
            JobDataSource jho = TaxiDataSource.Current.JobHistory;
            jho.SelectedPickup = iDataSource.GetMapPoint(JobActionScreen.PickupAnyViaMulti);
            jho.SelectedDestination = iDataSource.GetMapPoint(JobActionScreen.DestinationAny);
            jho.SelectedPassenger = iDataSource.PassengerInfo;
        }

        public void OnJobDataChanged()
        {
            SetLabelText(iDataSource);
            CreateLayout();
        }

		/// <summary>
		/// The controls are laid out on a nominal 200x200 area, with the toolbar along the bottom
		/// edge. Their anchors keep that arrangement when the real size is set.
		/// </summary>
		private void InitializeComponent()
		{
			Zaltelio.Devices.ScreenLogistics sl = Zaltelio.Devices.Device.Current.ScreenLogistics;
			int cPadding = sl.ControlPadding;
			Size graphicSize = sl.GetGeneralGraphicButtonSize();

			this.iTextLabel = new ScrollingLabel();
			this.iToolbar = new ButtonBar();

			// 
			// iTextLabel
			// 
			this.iTextLabel.AnchorTo = Control.Anchor.Top | Control.Anchor.Left | Control.Anchor.Right | Control.Anchor.Bottom;
			this.iTextLabel.Location = new System.Drawing.Point(0, 0);
			this.iTextLabel.Size = new System.Drawing.Size(200, 200);
			this.iTextLabel.Margin = 3;
			this.iTextLabel.FillCentre = true;
			this.iTextLabel.TranslateText = false;
			this.iTextLabel.SingleLine = false;
			this.iTextLabel.AutoScroll = true;
			// 
			// iToolbar
			// 
			this.iToolbar.AnchorTo = Control.Anchor.Bottom | Control.Anchor.Left | Control.Anchor.Right;
			this.iToolbar.Location = new System.Drawing.Point(0, 200 - (graphicSize.Height + (cPadding * 2)));
			this.iToolbar.Size = new System.Drawing.Size(200, graphicSize.Height);
			this.iToolbar.ButtonSize = graphicSize;
			this.iToolbar.VerticalPadding = cPadding;
			this.iToolbar.HorizontalPadding = cPadding;

			this.Location = new System.Drawing.Point(0, 0);
			this.Size = new System.Drawing.Size(200, 200);
			this.Controls.Add(this.iTextLabel);
			this.Controls.Add(this.iToolbar);
		}

        /// <summary>
        /// Every current job action is checked against the page's screen, the map point for the
        /// action's own screen, and the customer phone number. The toolbar is cleared first, so
        /// each call rebuilds the buttons from scratch.
        /// </summary>
        private bool CreateCommandButtons()
        {
            bool buttonsCreated = false;
            string customerPhoneNumber = iDataSource.GetCustomerPhoneNumber();

            // Clear existing buttons.
            if (iToolbarButtonsPerPage > 0)
            {
                iToolbar.ButtonsPerPage = iToolbarButtonsPerPage;
            }

            iToolbar.Clear();

            for (int i = 0; i < TaxiDataSource.Current.CurrentJobActions.Count; i++)
            {
                CurrentJobActionDataRow action = TaxiDataSource.Current.CurrentJobActions[i];
                if (action.IsValidToShow(iDataSource.Screen, iDataSource.GetMapPoint(action.Screen), customerPhoneNumber))
                {
                    // The emergency action gets a button that needs two presses, using its
                    // confirmation theme. All other actions get a plain graphic button.
                    if (action.Action == CurrentJobAction.Command_Emergency)
                    {
                        iToolbar.AddDoublePressButton(action.ButtonTheme, action.ButtonConfirmationTheme, action.Event);
                    }
                    else
                    {
                        iToolbar.AddGraphicButton(action.ButtonTheme, action.Event);
                    }

                    buttonsCreated = true;
                }
            }
            return buttonsCreated;
        }

        protected override void OnPaint(Graphics graphics, int x, int y)
        {
            base.OnPaint(graphics, x, y);

            using (Pen p = new Pen(BorderColour, 1))
            {
                // The line is drawn at the label's bottom edge, so it separates the text from the
                // toolbar. It runs across the full width.
                int lineY = y + iTextLabel.Bottom;
                graphics.DrawLine(p, x, lineY, x + Width, lineY);
            }
        }

        /// <summary>
        /// Appends every item to one summary and ends the last line before the text goes into the
        /// label.
        /// </summary>
        private void SetLabelText(TaggedInfoCollection aDataSource)
        {
            TaggedInfoSummary summary = new TaggedInfoSummary();
            foreach (TaggedInfoItem i in aDataSource)
            {
                summary.Append(i);
            }
            summary.EndLine();

            iTextLabel.Text = summary.Text;
        }
    }
    #endregion
}
