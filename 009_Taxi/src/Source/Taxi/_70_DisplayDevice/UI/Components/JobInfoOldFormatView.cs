/*
 * Shows a job's free-form text in a framed, scrolling label. Page-up and page-down buttons sit on
 * the right and a toolbar of current job action buttons runs along the bottom. Callers set the
 * optional layout properties, then call SetDataSource, then CreateLayout. CreateLayout rebuilds
 * the toolbar first, because its height decides how much vertical space the scroll buttons and
 * label get. The scroll buttons must be sized before the label, since ResizeScrollButtons updates
 * iScrollButtonsWidth and ResizeTextLabel subtracts it from the label width.
 */
using System;
using System.Drawing;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Locales;
using Zaltelio.Core.Gps;
using Zaltelio.Devices;
using Zaltelio.Taxi.Data.CurrentJobActions;

namespace Zaltelio.Taxi.UI.Controls
{
	public class JobInfoOldFormatView : Control
	{
		private ScrollingLabel	iTextLabel;
		private GraphicButton	iScrollUpButton;
		private GraphicButton	iScrollDownButton;
		private ButtonBar		iToolbar;
		private Data.Jobs.JobDataRow	iDataSource;
		private Size			iGraphicButtonSize;
		private int				iToolbarButtonsPerPage;
		private int				iHorizontalMargin;
		private int				iVerticalMargin;
		private int				iScrollButtonsWidth;
		private int				iScrollButtonsGap;
		private int				iScrollButtonsPadding;
		
		/// <summary>
		/// The scroll button width starts at the graphic button width and is only replaced once
		/// ResizeScrollButtons measures the up button's image.
		/// </summary>
		public JobInfoOldFormatView(Size aGraphicButtonSize)
		{
			iGraphicButtonSize = aGraphicButtonSize;
			iHorizontalMargin = 8;
			iVerticalMargin = 5;
			iScrollButtonsWidth = iGraphicButtonSize.Width;
			iScrollButtonsGap = 0;
			iScrollButtonsPadding = 0;

			InitializeComponent();
		}

		/// <summary>
		/// A value of zero or less leaves the toolbar's own page size unchanged; any new value
		/// takes effect on the next CreateLayout.
		/// </summary>
		public int ToolbarButtonsPerPage
		{
			set { iToolbarButtonsPerPage = value; }
		}

		public int HorizontalMargin
		{
			set { iHorizontalMargin = value; }
		}

		public int VerticalMargin
		{
			set { iVerticalMargin = value; }
		}
		
		public int ScrollButtonsGap
		{
			set { iScrollButtonsGap = value; }
		}

		public int ScrollButtonsPadding
		{
			set { iScrollButtonsPadding = value; }
		}

		/// <summary>
		/// The argument must not be null because its text is read at once; the toolbar is not
		/// rebuilt here, so CreateLayout must be called afterwards.
		/// </summary>
		public void SetDataSource(Data.Jobs.JobDataRow aDataSource)
		{
			iDataSource = aDataSource;
			iTextLabel.Text = iDataSource.OldFormatText;
		}

		public void CreateLayout()
		{
			// With no action buttons the toolbar still reserves twice its vertical padding, for
			// example 8 pixels when the padding is 4.
			int height = iToolbar.VerticalPadding * 2;

			if (CreateCommandButtons() == true)
			{
				height = iToolbar.Height;
			}

			ResizeScrollButtons(height);
			ResizeTextLabel(height);
		}

		private void OnScrollUpButtonClicked()
		{
			iTextLabel.PageUp();
		}

		private void OnScrollDownButtonClicked()
		{
			iTextLabel.PageDown();
		}

		private void InitializeComponent()
		{
			ScreenLogistics screenLogistics = Device.Current.ScreenLogistics;
			int gap = screenLogistics.ControlPadding;
			
			this.iTextLabel = new ScrollingLabel();
			this.iScrollUpButton = new GraphicButton();
			this.iScrollDownButton = new GraphicButton();
			this.iToolbar = new ButtonBar();

			// iTextLabel
			this.iTextLabel.AnchorTo = Control.Anchor.All;
			this.iTextLabel.Location = new Point(0, 0);
			this.iTextLabel.Size = new Size(200, 200);
			this.iTextLabel.Margin = 3;
			this.iTextLabel.UseRoundedCorners = true;
			this.iTextLabel.CornerArcSize = 7;
			this.iTextLabel.FrameThickness = 1;
			this.iTextLabel.FillCentre = true;
			this.iTextLabel.SingleLine = false;
			this.iTextLabel.TranslateText = false;

			// iScrollUpButton
			this.iScrollUpButton.Theme = "MiniScrollUpButton";
			this.iScrollUpButton.Location = new Point(0, 0);
			this.iScrollUpButton.Size = this.iGraphicButtonSize;
			this.iScrollUpButton.UseRoundedCorners = false;
			this.iScrollUpButton.FrameThickness = 1;
			this.iScrollUpButton.FillCentre = true;
			this.iScrollUpButton.ButtonClicked += this.OnScrollUpButtonClicked;

			// iScrollDownButton
			this.iScrollDownButton.Theme = "MiniScrollDownButton";
			this.iScrollDownButton.Location = new Point(0, 0);
			this.iScrollDownButton.Size = this.iGraphicButtonSize;
			this.iScrollDownButton.UseRoundedCorners = false;
			this.iScrollDownButton.FrameThickness = 1;
			this.iScrollDownButton.FillCentre = true;
			this.iScrollDownButton.ButtonClicked += this.OnScrollDownButtonClicked;

			// iToolbar
			this.iToolbar.AnchorTo = Control.Anchor.Bottom | Control.Anchor.LeftRight;
			this.iToolbar.Location = new Point(0, 200 - (this.iGraphicButtonSize.Height + gap * 2));
			this.iToolbar.Size = new Size(200, this.iGraphicButtonSize.Height);
			this.iToolbar.ButtonSize = this.iGraphicButtonSize;
			this.iToolbar.VerticalPadding = gap;
			this.iToolbar.HorizontalPadding = gap;

			// this
			this.Location = new Point(0, 0);
			this.Size = new Size(200, 200);
			this.Controls.Add(this.iTextLabel);
			this.Controls.Add(this.iScrollUpButton);
			this.Controls.Add(this.iScrollDownButton);
			this.Controls.Add(this.iToolbar);
		}

		/// <summary>
		/// Each action is checked against the job's pickup when its Screen flags share any bit with
		/// PickupAny, otherwise against the destination. Emergency actions get a double-press
		/// button with a confirmation theme. The result is true only if at least one button was
		/// added; with no data source the toolbar is just cleared.
		/// </summary>
		private bool CreateCommandButtons()
		{
			bool created = false;

			// Change toolbar buttons per page before adding buttons.
			if (iToolbarButtonsPerPage > 0)
			{
				iToolbar.ButtonsPerPage = iToolbarButtonsPerPage;
			}

			// Remove existing toolbar buttons.
			iToolbar.Clear();

			// Add toolbar buttons.
			if (iDataSource != null)
			{
				// Loop through each command button.
				for (int commandButtonPos = 0; commandButtonPos < Data.TaxiDataSource.Current.CurrentJobActions.Count; commandButtonPos++)
				{
					Data.CurrentJobActions.CurrentJobActionDataRow currentJobAction = Data.TaxiDataSource.Current.CurrentJobActions[commandButtonPos];
					MapPoint selectedLocationPoint = (currentJobAction.Screen & Data.CurrentJobActions.JobActionScreen.PickupAny) != 0 ? iDataSource.Pickup : iDataSource.Destination;
					
					// Only show valid buttons.
					if (currentJobAction.IsValidToShow(Data.CurrentJobActions.JobActionScreen.Any, selectedLocationPoint, null))
					{
						if (currentJobAction.Action == Data.CurrentJobActions.CurrentJobAction.Command_Emergency)
						{
							iToolbar.AddDoublePressButton(currentJobAction.ButtonTheme, currentJobAction.ButtonConfirmationTheme, currentJobAction.Event);
						}
						else
						{
							iToolbar.AddGraphicButton(currentJobAction.ButtonTheme, currentJobAction.Event);
						}

						created = true;
					}
				}
			}
			
			return created;
		}
		
		private void ResizeScrollButtons(int aToolbarHeight)
		{
			// Get the largest graphic button size.
			Bitmap bitmap = iScrollUpButton.GetImage(Width, Height / 2);

			// When no image is available the width falls back to the plain graphic button width.
			if (bitmap != null)
			{
				iScrollButtonsWidth = bitmap.Width + iScrollButtonsPadding * 2;
			}
			else
			{
				iScrollButtonsWidth = iGraphicButtonSize.Width;
			}

			// The space above the toolbar is split evenly between the two buttons: Height 300,
			// margin 5 and toolbar 60 give (300 - 70) / 2 = 115, placing up at y=5 and down at
			// y=120.
			int scrollButtonHeight = (Height - (iVerticalMargin * 2 + aToolbarHeight)) / 2;

			// Scroll up button.
			iScrollUpButton.Location = new Point(Width - iScrollButtonsWidth, iVerticalMargin);
			iScrollUpButton.Size = new Size(iScrollButtonsWidth, scrollButtonHeight);

			// Scroll down button.
			iScrollDownButton.Location = new Point(Width - iScrollButtonsWidth, scrollButtonHeight + iVerticalMargin);
			iScrollDownButton.Size = new Size(iScrollButtonsWidth, scrollButtonHeight);
		}

		private void ResizeTextLabel(int aToolbarHeight)
		{
			Rectangle bounds;
			bounds = new Rectangle();
			bounds.X = iHorizontalMargin;
			bounds.Y = iVerticalMargin;
			bounds.Height = Height - (iVerticalMargin * 2 + aToolbarHeight);
			// The label width leaves room for the scroll buttons, a gap on each side of them, a
			// right margin and the left offset: Width 400, buttons 50, gap 5 and margin 8 give 400
			// - (50 + 10 + 8 + 8) = 324.
			bounds.Width = Width - (iScrollButtonsWidth + iScrollButtonsGap * 2 + iHorizontalMargin + bounds.X);

			// Text label.
			iTextLabel.Location = bounds.Location;
			iTextLabel.Size = bounds.Size;
		}
	}
}
