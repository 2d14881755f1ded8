/*
 * Two pop-up screens used during a job. ReceivedJobScreen offers an incoming job: a one-second
 * timer fills a progress bar and sends a rejection when time runs out, a touch accepts, and a
 * reject button sends a manual reject. Its private JobState value gates every entry point, so
 * acknowledgements or touches that arrive in the wrong state are ignored. Reject acknowledgements
 * reach it through ReceivedJobRejectAck and ReceivedJobRejectNak. SelectDestinationScreen lists
 * the current job's favourite addresses for choosing a destination, and its toolbar opens zone,
 * area, street or postcode searches.
 */
using System;
using System.Drawing;
using Zaltelio.Core;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Sound;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
	#region ReceivedJobScreen

	/// <summary>
	/// Reuse is expected: the constructor builds the controls once, and each DisplayJob call resets
	/// the timers, counters and state for a new offer.
	/// </summary>
	internal class ReceivedJobScreen : PopUp
	{
		private Panel				iBackgroundPanel;
		private Label				iInfoLabel;
		private Label				iJobDetailsLabel;
		private ProgressBar			iProgressBar;
		private Panel				iButtonPanel;
		private GraphicButton       iRejectButton;
		private ZaltelioTimer		iTimer;
		private ZaltelioTimer		iCloseTimer;
		/// <summary>
		/// Counts timer ticks during an offer and is compared with iAcceptJobTimeout, which is also
		/// in seconds.
		/// </summary>
		private int					iSecondsPassed;
		private JobState			iJobState;
		/// <summary>
		/// Counts reject retries sent after a NAK. OfferJob resets it to zero, and so does a NAK
		/// with retries disabled.
		/// </summary>
		private byte				iRetryAttempts;
		/// <summary>
		/// Environment.TickCount in milliseconds when the offer began, used to enforce the touch
		/// accept delay.
		/// </summary>
		private int                 iJobOfferTime;
		private int                 iAcceptJobTimeout;

		private enum JobState
		{
			Offering,
			Accepted,
			Rejecting,
			RejectRetrying,
			Rejected,
			RejectFailed
		}

		public ReceivedJobScreen()
			: base("ReceivedJobScreen", "ReceivedJobScreen.Title")
		{
            KeyPreview = true;
            OverrideGlobalUiDisable = true;

            // Both timers are created stopped. The tick timer runs only while offering, and the
            // close timer hides the screen two seconds after a confirmed reject.
            iTimer = OpSystem.Current.CreateUiTimer(new EventHandler(OnTimerTick), 1000);
            iCloseTimer = OpSystem.Current.CreateUiTimer(new EventHandler(OnCloseTimerTick), 2000);
            iJobState = JobState.Offering;
            SetAcceptJobTimeout();
			InitializeComponent();

			// Set default progress bar settings.
			iProgressBar.MinValue = 0;
			iProgressBar.CurrentValue = 0;
			// A zero maximum leaves the bar empty until OfferJob sets it to the timeout in
			// seconds.
			iProgressBar.MaxValue = 0;
		}

		public void AcceptJob()
		{
			// Has an effect only while offering, so a late accept after a reject has started is
			// ignored.
			if (iJobState == JobState.Offering)
			{
				JobAccepted();
				TaxiDataSource.Current.AcceptJob();
				MainForm.Instance.ShowCurrentJobScreen();
			}
		}

		/// <summary>
		/// An acknowledgement counts only if a reject is still pending. In any other state it is
		/// dropped.
		/// </summary>
		public void ReceivedJobRejectAck()
		{
			switch (iJobState)
			{
				case JobState.Rejecting:
				case JobState.RejectRetrying:
					TaxiDataSource.Current.RejectedJob();
					RejectedJob();
					break;
			}
		}

		public void ReceivedJobRejectNak()
		{
			switch (iJobState)
			{
				case JobState.Rejecting:
					// The first NAK moves to RejectRetrying with one attempt used. With no retries
					// configured, the job is accepted instead and the failure is shown.
					if (Configuration.Current.Job.RejectRetryCount > 0)
					{
						iRetryAttempts++;
						TaxiDataSource.Current.RetryRejectJob();
						RetryingRejectJob();
					}
					else
					{
						iRetryAttempts = 0;
						TaxiDataSource.Current.AcceptJob();
						RejectJobFailed();
					}
					break;
				case JobState.RejectRetrying:
					// Example with RejectRetryCount 2: the first NAK gives attempt 1, the next
					// gives 2, and a third NAK finds 2 < 2 false, so the job is accepted and
					// RejectJobFailed runs.
					if (iRetryAttempts < Configuration.Current.Job.RejectRetryCount)
					{
						iRetryAttempts++;
						TaxiDataSource.Current.RetryRejectJob();
					}
					else
					{
						TaxiDataSource.Current.AcceptJob();
						RejectJobFailed();
					}
					break;
			}
		}

		/// <summary>
		/// Entry point for a new offer. It chooses between the details label and the touch prompt,
		/// then starts the offer.
		/// </summary>
		public void DisplayJob( JobDataRow aJob )
		{
            //Should we display the full job?
            if( aJob.IsShowDetailsBeforeAccept() )
            {
                string text = aJob.BuildPreAcceptDetailsText();
                ShowJobDetails( text );
            }
            else
            {
                HideJobDetails();
            }

            OfferJob();
        }

        /// <summary>
        /// Returns true only when an offer was in progress and a manual reject (true) was sent. In
        /// any other state nothing is sent.
        /// </summary>
        public bool ForceRejectJob()
        {
            bool result = false;

            if ( iJobState == JobState.Offering )
            {
                TaxiDataSource.Current.RejectJob( true );
                RejectingJob();
                result = true;
            }

            return result;
        }

		public void CancelJob()
		{
            iTimer.Enabled = false;
            iCloseTimer.Enabled = false;

            Zaltelio.Core.Sound.SoundPlayer.Stop(Sounds.MdtJobOffer);
            Zaltelio.Core.Sound.SoundPlayer.Stop(Sounds.MdtJobRejectedAck);

			Visible = false;
		}

		protected override void OnLeftMouseDown( int x, int y )
		{
			base.OnLeftMouseDown( x, y );
			// Hit testing uses panel-relative coordinates. Touches on the reject button area fall
			// through to the button and do not accept.
			if ( !iButtonPanel.HitTest( x - iButtonPanel.Left, y - iButtonPanel.Top ) )
			{
				switch ( iJobState )
				{
					case JobState.Offering:
						// The int subtraction wraps on overflow, so the elapsed time stays correct
						// even if TickCount rolls over during the offer.
						if ( Environment.TickCount - iJobOfferTime > Configuration.Current.Job.AcceptDelayTime )
						{
							// Touch only accepts the job once the accept delay has passed
							JobAccepted();
							TaxiDataSource.Current.AcceptJob();
							MainForm.Instance.ShowCurrentJobScreen();
						}
						break;
					// After a reject outcome, a touch skips the two-second close timer and goes
					// straight to the current job screen.
					case JobState.Rejected:
					case JobState.RejectFailed:
						iCloseTimer.Enabled = false;
						Zaltelio.Core.Sound.SoundPlayer.Stop(Sounds.MdtJobRejectedAck);
						MainForm.Instance.ShowCurrentJobScreen();
						break;
				}
			}
		}

		/// <summary>
		/// Example in landscape with Height 480: the progress bar is (480+28)/10 = 50 high and the
		/// info font is (480+196)/26 = 26. The integer division happens before the float
		/// assignment. In portrait the bar is 480*5/64 = 37.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics screen = Device.Current.ScreenLogistics;
			int vPad = screen.ControlPadding;
			int hPad = 3 * vPad;
			int panelHeight = 3 * vPad;
			int buttonSize = 130;
			int progressBarHeight = (screen.Height + 28) / 10;
			float infoTextHeight = (screen.Height + 196) / 26;
			float jobDetailsHeight = (screen.Height + 240) / 32;

			if ( screen.IsPortrait )
			{
				hPad = 4 * vPad;
				panelHeight = vPad;

				progressBarHeight = screen.Height * 5 / 64;
				infoTextHeight = screen.Height * 7 / 160;
				jobDetailsHeight = infoTextHeight;
			}

			if ( screen.Height < 400 )
			{
				buttonSize = 65;
			}

			Rectangle backPanelRect = new Rectangle( 0, 0, Width, Height );
			int progBarTop = Height - progressBarHeight - 2 * vPad;
			bool showButtonPanel = Configuration.Current.Job.AllowManualReject;

			iBackgroundPanel = new Panel();
			iInfoLabel = new Label();
			iJobDetailsLabel = new Label();
			iProgressBar = new ProgressBar();
			iButtonPanel = new Panel();
			iRejectButton = new GraphicButton();

			Rectangle textRect = new Rectangle( panelHeight, hPad, Width - 2 * panelHeight, progBarTop - 2 * hPad );
			Rectangle buttonPanelRect = new Rectangle( Width - buttonSize - 3 * vPad, 0, buttonSize + 3 * vPad, buttonSize + 3 * vPad );

			// Adjust size of info label if needed.
			if ( showButtonPanel )
			{
				if ( screen.IsPortrait )
				{
					// Adjust height of text rect in portrait mode.
					textRect.Height = ( textRect.Bottom - buttonPanelRect.Bottom );
					textRect.Y = buttonPanelRect.Bottom;
				}
				else
				{
					// Adjust width of text rect in landscape mode.
					textRect.Width = ( buttonPanelRect.Left - textRect.Left );
				}
			}

            // Text for Info label
            iInfoLabel.Font = FontFactory.CreateFont(infoTextHeight, FontStyle.Regular);
			iInfoLabel.Location = new Point( vPad, vPad );
			iInfoLabel.Size = new Size( Width - 2 * vPad, progBarTop - 2 * vPad );
			iInfoLabel.Text = "ReceivedJobScreen.TouchToAcceptJob";
			iInfoLabel.TextAlignment = Alignment.Centre;
			iInfoLabel.WrappingMode = Wrapping.WrapEllipsis;
			iInfoLabel.FrameThickness = 0;
			iInfoLabel.FillCentre = false;

            // Job data Label - multi-line data
            iJobDetailsLabel.Font = FontFactory.CreateFont(jobDetailsHeight, FontStyle.Regular);
			iJobDetailsLabel.Bounds = textRect;
			iJobDetailsLabel.SingleLine = false;
			iJobDetailsLabel.TextAlignment = Alignment.TopLeft;
			iJobDetailsLabel.TranslateText = false;
			iJobDetailsLabel.FrameThickness = 0;
            iJobDetailsLabel.WrappingMode = Wrapping.WrapEllipsis;
			iJobDetailsLabel.FillCentre = false;
			iJobDetailsLabel.Visible = false;
		
			// Progress Bar
			iProgressBar.AnchorTo = Control.Anchor.All;
			iProgressBar.Location = new Point( vPad, progBarTop );
			iProgressBar.Size = new Size( Width - 2 * vPad, progressBarHeight );
			iProgressBar.FrameThickness = 1;
			iProgressBar.CornerArcSize = 5;

			// Button panel
			iRejectButton.Theme = "LargeCancelButton";
			iRejectButton.Location = new Point( 2 * vPad, vPad );
			iRejectButton.Size = new Size( buttonSize, buttonSize );
			iRejectButton.FrameThickness = 1;
			iRejectButton.CornerArcSize = 4;
			iRejectButton.FillCentre = true;
			iRejectButton.ButtonClicked += new OnButtonClickedDelegate( OnRejectButtonClicked );

			iButtonPanel.Bounds = buttonPanelRect;
			iButtonPanel.Controls.Add( iRejectButton );
			iButtonPanel.Visible = showButtonPanel;

			// Backing panel
			iBackgroundPanel.Theme = "GradientPanel";
			iBackgroundPanel.Bounds = backPanelRect;
			iBackgroundPanel.CornerArcSize = 0;
			iBackgroundPanel.FrameThickness = 0;
			iBackgroundPanel.FillCentre = true;
			iBackgroundPanel.Controls.Add( iInfoLabel );
			iBackgroundPanel.Controls.Add( iJobDetailsLabel );
			iBackgroundPanel.Controls.Add( iProgressBar );
			iBackgroundPanel.Controls.Add( iButtonPanel );

			// Main form
			Controls.Add( iBackgroundPanel );
		}

		/// <summary>
		/// The order matters. The timeout is recomputed before MaxValue uses it, and the state is
		/// set to Offering before the timer's first tick can check it.
		/// </summary>
		private void OfferJob()
		{
            iJobOfferTime = Environment.TickCount;
			SetAcceptJobTimeout();
			iRetryAttempts = 0;
			iTimer.Enabled = true;

            // Make sure close timer is stopped
            iCloseTimer.Enabled = false;

            // Reset counter for measuring time since last press
            iSecondsPassed = 0;

			// Set correct state.
			iJobState = JobState.Offering;

			// Make sure the 'Job Rejected' message gets removed from the UI, just in case
			Zaltelio.Core.Sound.SoundPlayer.Stop( Sounds.MdtJobRejectedAck );

            // Start job offer tone
            Zaltelio.Core.Sound.SoundPlayer.Play(Sounds.MdtJobOffer, 100 /* Volume*/, true /*endless*/);

			// Set job offer UI.
			iProgressBar.CurrentValue = 0;
			// Each tick adds 1, so a bar maximum in seconds makes the bar full exactly when the
			// timeout fires.
			iProgressBar.MaxValue = iAcceptJobTimeout;
			iProgressBar.Visible = true;

			iInfoLabel.Text = "ReceivedJobScreen.TouchToAcceptJob";
			Invalidate();
		}

		/// <summary>
		/// Stops both timers, so neither the timeout reject nor the close handler can act after
		/// acceptance.
		/// </summary>
		private void JobAccepted()
		{
			HideJobDetails();

			// Stop the no response timer.
			iTimer.Enabled = false;
            iCloseTimer.Enabled = false;
			iSecondsPassed = 0;

			// Set correct state.
			iJobState = JobState.Accepted;

			// Stop job offer tone.
            Zaltelio.Core.Sound.SoundPlayer.Stop(Sounds.MdtJobOffer);

			// Clear progress bar.
			iProgressBar.CurrentValue = 0;
		}

		/// <summary>
		/// Leaves the tick timer running, but OnTimerTick does nothing outside Offering. The screen
		/// then waits for an ACK or NAK.
		/// </summary>
		private void RejectingJob()
		{
			HideJobDetails();

			iSecondsPassed = 0;

			// Set correct state.
			iJobState = JobState.Rejecting;

			// Stop job offer tone.
            Zaltelio.Core.Sound.SoundPlayer.Stop(Sounds.MdtJobOffer);

			// Use state UI.
			iProgressBar.Visible = false;
			iInfoLabel.Text = "ReceivedJobScreen.RejectingJob";
			Invalidate();
		}

		private void RetryingRejectJob()
		{
			HideJobDetails();

			iSecondsPassed = 0;

			// Set correct state.
			iJobState = JobState.RejectRetrying;

			// Use state UI.
			iProgressBar.Visible = false;
			iInfoLabel.Text = "ReceivedJobScreen.RetryingReject";
			Invalidate();
		}

		/// <summary>
		/// Leaves the close timer off, so this screen stays visible until it is touched.
		/// </summary>
		private void RejectJobFailed()
		{
			// Stop the no response timer.
			HideJobDetails();
			iTimer.Enabled = false;
			iSecondsPassed = 0;

			// Set correct state.
			iJobState = JobState.RejectFailed;

			// Clear progress bar.
			iProgressBar.CurrentValue = 0;

			// Use state UI.
			iProgressBar.Visible = false;
			iInfoLabel.Text = "ReceivedJobScreen.RejectFailed";
			Invalidate();
		}

		private void RejectedJob()
		{
			// Stop the no response timer.
			HideJobDetails();
			iTimer.Enabled = false;
			iSecondsPassed = 0;

			// Set correct state.
			iJobState = JobState.Rejected;

			// Loops the acknowledgement tone until OnCloseTimerTick, a touch, OfferJob or
			// CancelJob stops it.
			Zaltelio.Core.Sound.SoundPlayer.Play( Sounds.MdtJobRejectedAck, 100, true );
			iCloseTimer.Enabled = true;

			// Clear progress bar.
			iProgressBar.CurrentValue = 0;

			// Use state UI.
			iProgressBar.Visible = false;
			iInfoLabel.Text = "ReceivedJobScreen.JobRejected";
			Invalidate();
		}

        private void ShowJobDetails( string aDetails )
        {
            iInfoLabel.Visible = false;

            iJobDetailsLabel.Text = aDetails;
            iJobDetailsLabel.Visible = true;
        }

		private void HideJobDetails()
        {
            iJobDetailsLabel.Visible = false;
            iInfoLabel.Visible = true;
        }

		/// <summary>
		/// Example: a 30000 ms timeout plus a 5000 ms headset extension gives 35 ticks. Values are
		/// truncated, so 1500 ms gives 1. Under 1000 ms gives 0, which rejects on the first tick.
		/// </summary>
		private void SetAcceptJobTimeout()
		{
			int timeout = Configuration.Current.Job.AcceptJobTimeout;
			
			if ( TaxiDataSource.Current.UsingBluetoothHeadset )
			{
				// We might need to add a bit of an extra grace period in here for job offer if we have a bluetooth headset attached
				// then we need to at the very least give every job offer alert tone the chance to fully play
				timeout += Configuration.Current.Job.HeadsetJobAcceptExtention;
			}
			
			// Since we're going to be incrementing every second - divide the total timeout by a thousand to get seconds value for the timeout
			iAcceptJobTimeout = timeout/1000;
		}

		private void OnTimerTick( object aSender, EventArgs aArgs )
		{
			if ( iJobState == JobState.Offering )
			{
				iProgressBar.CurrentValue += 1;
				iProgressBar.Invalidate();

				iSecondsPassed++;

				// Uses >= so the check still fires when the timeout is zero. The automatic reject
				// is sent with false, while the manual reject in ForceRejectJob uses true.
				if ( iSecondsPassed >= iAcceptJobTimeout )
				{
					TaxiDataSource.Current.RejectJob(false);
					RejectingJob();
				}
			}
		}

        /// <summary>
        /// Runs once: it disables itself first, then returns to the current job screen without
        /// showing it through ShowCurrentJobScreen.
        /// </summary>
        private void OnCloseTimerTick(object aSender, EventArgs aArgs)
        {
            iCloseTimer.Enabled = false;

            Zaltelio.Core.Sound.SoundPlayer.Stop(Sounds.MdtJobRejectedAck);
            MainForm.Instance.SetCurrentJobScreenActive();
            Visible = false;
        }

		private void OnRejectButtonClicked()
		{
			ForceRejectJob();
		}
	}

	#endregion ReceivedJobScreen

	#region SelectDestinationScreen

    internal class SelectDestinationScreen : BaseListPopup
    {
        private ButtonBar iToolbar;

        private FavouriteAddressDataSource iDataSource = new FavouriteAddressDataSource();
        const string ScreenNameConst = "SelectDestinationScreen";

        public SelectDestinationScreen()
            : base(ScreenNameConst, "SelectDestinationScreen.Title")
        {
            BaseInitialise();
        }

        /// <summary>
        /// Rebuilds the list each time it is shown. The previous selection is matched with ==
        /// against the job's favourites and marked selected. If it is not found, it is appended as
        /// a selected row.
        /// </summary>
        public void Show(bool aMandatory, FavouriteAddressDataRow aPreviousSelection, JobDataRow aCurrentJob)
        {
            iDataSource.Clear();

            if (aCurrentJob != null && aCurrentJob.FavouriteAddresses != null)
            {
                foreach (FavouriteAddressDataRow fav in aCurrentJob.FavouriteAddresses)
                {
                    iDataSource.Add(fav);

                    //Try and find the job destination in the list - it may not be there
                    if (aPreviousSelection == fav)
                    {
                        fav.Selected = true;
                        aPreviousSelection = null; //Success, we don't need to add the job destination manually
                    }
                    else
                    {
                        fav.Selected = false;
                    }
                }
            }

            if (aPreviousSelection != null)
            {
                iDataSource.Add(aPreviousSelection);
                aPreviousSelection.Selected = true;
            }

            // An empty list gets a translated placeholder row with an invalid map point. The OK
            // button is disabled so the placeholder cannot be chosen.
            bool empty = (iDataSource.Count == 0);
            if (empty)
            {
                iDataSource.Add(new FavouriteAddressDataRow(Locale.Current.Translations["SelectDestinationScreen.NoFavourites"], 
                    0, MapPoint.Invalid));
            }

            iList.ScrollStart();
            EnableOkButton(!empty);
            // A mandatory choice hides Cancel, so the screen can only close through OK.
            ShowCancelButton(!aMandatory);
            TaxiDataSource.Current.WindowManager.PopUp(this);
        }

		protected override ListView CreateList()
		{
			ListView listview = new ListView();
			// One header-less column bound to iDataSource, so the rows added in Show appear
			// directly.
			listview.Header.Columns.Add( string.Empty, 100, Alignment.Left, false );
			listview.ShowHeader = false;
			listview.DataSource = iDataSource;

			return listview;
		}

		/// <summary>
		/// Sends the selection and closes the screen only when the selected item is a
		/// FavouriteAddressDataRow. Otherwise the screen stays open.
		/// </summary>
		protected override void OkClicked()
		{
			FavouriteAddressDataRow address = iDataSource.SelectedItem as FavouriteAddressDataRow;

			if ( address != null )
			{
				TaxiDataSource.Current.SelectDestination( address );
				base.OkClicked();
			}
		}

		/// <summary>
		/// Puts the toolbar along the bottom of aMainRect, then shrinks aMainRect to end above it
		/// before the base class lays out the list.
		/// </summary>
		protected override void InitialiseScreen( ScreenLogistics aScreen, ref Rectangle aMainRect )
		{
			float fontHeight = aScreen.Height / 24f;
			Size buttonSize = new Size( 40, aScreen.Height / 12  );
			int padding = aScreen.ControlPadding;
			int paddingOffset = aScreen.IsPortrait ? 5 : 0;

			if ( aScreen.IsPortrait )
			{
				// larger font height in portrait mode.
				fontHeight = aScreen.Height / 30f;
				// Smaller buttons in portrait mode.
				buttonSize.Height = aScreen.Height / 15;
			}

			iToolbar = new ButtonBar();
			iToolbar.ButtonSize = buttonSize;
			iToolbar.VerticalPadding = padding;
			iToolbar.HorizontalPadding = padding;
			iToolbar.Width = aMainRect.Width;
			iToolbar.Location = new Point( aMainRect.Left, aMainRect.Bottom + paddingOffset - iToolbar.Height );

			// Example: aMainRect from 0 to 400, a 40-high toolbar and padding 4. In portrait the
			// toolbar top is 365 and the height is 365+4-5 = 364. In landscape the top is 360,
			// also giving 364. So portrait only shifts the toolbar down 5.
			aMainRect.Height = iToolbar.Top + padding - paddingOffset - aMainRect.Top;

			Font font = FontFactory.CreateFont( fontHeight, FontStyle.Regular );
			// Starts at one for the zone search button, which is always added. Each enabled lookup
			// adds one, so all buttons fit on a single page.
			int buttonsPerPage = 1;

			iToolbar.AddTextButton( "SelectDestinationScreen.ZoneSearch", font, new TextButton.OnButtonClickedDelegate( OnZoneSearchButtonClicked ) );

			if ( TaxiDataSource.Current.AddressLookupByAreaEnabled )
			{
				iToolbar.AddTextButton( "NavigateTree.SearchCompositeArea", font, new TextButton.OnButtonClickedDelegate( OnAreaSearchButtonClicked ) );
				buttonsPerPage++;
			}

			if ( TaxiDataSource.Current.AddressLookupEnabled )
			{
				iToolbar.AddTextButton( "NavigateTree.SearchStreet", font, new TextButton.OnButtonClickedDelegate( OnStreetSearchButtonClicked ) );
				buttonsPerPage++;
			}

			if ( TaxiDataSource.Current.PostcodeLookupEnabled )
			{
				iToolbar.AddTextButton( "NavigateTree.Postcode", font, new TextButton.OnButtonClickedDelegate( OnPostcodeSearchButtonClicked ) );
				buttonsPerPage++;
			}

			iToolbar.ButtonsPerPage = buttonsPerPage;

			iToolbar.HorizontalPadding = padding;
			base.InitialiseScreen( aScreen, ref aMainRect );

			Controls.Add( iToolbar );
		}

        private void OnZoneSearchButtonClicked()
        {
            TaxiDataSource.Current.WindowManager.PopUp(ScreenID.ZoneLookup);
        }

        private void OnAreaSearchButtonClicked()
        {
            StartDestinationAddressLookup(AddressSearcher.SelectionOrder.CompositeAreaStreetHouse);
        }

        private void OnStreetSearchButtonClicked()
        {
            StartDestinationAddressLookup(AddressSearcher.SelectionOrder.StreetAreaHouse);
        }

        private void OnPostcodeSearchButtonClicked()
        {
            StartDestinationAddressLookup(AddressSearcher.SelectionOrder.PostcodeOnly);
        }

        /// <summary>
        /// The boolean from MainForm is returned, but the click handlers discard it.
        /// </summary>
        private bool StartDestinationAddressLookup(AddressSearcher.SelectionOrder aSelectionOrder)
        {
            return MainForm.Instance.StartAddressLookup(aSelectionOrder, AddressSearcher.AddressSelectionAction.SelectDestination);
        }
    }

	#endregion SelectDestinationScreen

}
