/*
 * Shows the taxi meter with a side bar of buttons whose visibility follows the meter's state:
 * disabled, waiting for a timetable, for hire, hired and charging, or paused. Outside code moves
 * the screen between states through EnableMeter, ReceivedTimetable, OnMeterHired, OnMeterForHire
 * and HandleRecoveredMeterState. Each private state helper sets the buttons and then re-lays out
 * the dynamic side bar, so hidden buttons leave no gaps. Button clicks mostly forward to
 * TaxiDataSource or its MeterData, but pause and resume also switch the buttons directly. The
 * bottom toolbar is rebuilt from the current job actions each time the screen is brought to front.
 */
using System;
using System.Drawing;

using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.CurrentJobActions;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
	class MeterScreen : BaseTaxiScreen
	{
		private GraphicButton downloadButton;
		private GraphicButton hireButton;
		private GraphicButton pauseButton;
		private GraphicButton resumeButton;
		private GraphicButton extrasButton;
		private GraphicButton iPrintButton;
		private GraphicButton endHireButton;
		private GraphicButton totalsButton;
		private GraphicButton changeTariffButton;
		private GraphicButton iWaitingTimeButton;

		private Meter iMeter;
		private SideBar iDynamicSideBar;
		private ButtonBar iToolbar;

		public MeterScreen()
			: base("MeterScreen", "WindowHierarchy.Meter")
		{
			// Both handlers stay attached to the shared MeterData for the screen's lifetime; the
			// timetable handler only re-evaluates the download button.
			TaxiDataSource.Current.MeterData.MeterTimetableChanged += new MeterData.OnMeterTimetableChangedDelegate(OnMeterTimetableChanged);
			TaxiDataSource.Current.MeterData.MeterOnOff += new MeterData.OnMeterOnOffDelegate(MeterData_MeterOnOff);

			// A pulse meter swaps the title key; the rest of the screen is built the same way.
			if (Configuration.Current.Meter.UsingPulseMeter)
			{
				this.Title = "MeterScreen.Pulse.Title";
			}

			InitializeComponent();

			// Subscribed after InitializeComponent because OnPrinterChanged reads endHireButton,
			// which exists only once the side bars are built.
			TaxiDataSource.Current.PrinterChanged += new Action<bool>(OnPrinterChanged);
		}

		public void CheckDownloadState()
		{
			// Download stays clickable only until a tariff has been received; the button's
			// visibility is set separately by the state helpers.
			downloadButton.Enabled = !TaxiDataSource.Current.MeterData.TariffReceived;
		}

		public void EnableMeter(bool aEnable)
		{
			if (aEnable)
				MeterEnabled();
			else
				MeterDisabled();
			Invalidate();
		}

		public void OnMeterHired()
		{
			MeterHiredOrResumed();
			Refresh();
		}

		/// <summary>
		/// MeterFinishedHire makes the download button visible, and CheckDownloadState then decides
		/// whether it is enabled.
		/// </summary>
		public void OnMeterForHire()
		{
			MeterFinishedHire();
			CheckDownloadState();
			Refresh();
		}

		public void ReceivedTimetable()
		{
            // Hire and tariff change become usable only once a timetable exists; the timetable
            // also decides whether manual tariff change is allowed.
            hireButton.Visible = true;
            changeTariffButton.Visible = true;
            changeTariffButton.Enabled = TaxiDataSource.Current.MeterData.MeterTimetable.ManualTariffChangeEnabled;
			iDynamicSideBar.LayoutControls();
			Refresh();
		}

		/// <summary>
		/// Rebuilds the buttons for a meter restored mid-hire: it first takes the hired layout,
		/// then switches to the paused layout when the meter is not charging. Unlike the other
		/// public state methods it does not call Refresh.
		/// </summary>
		public void HandleRecoveredMeterState()
		{
			MeterHiredOrResumed();
			if (!TaxiDataSource.Current.MeterData.MeterCharging)
			{	// meter is paused
				MeterPaused();
			}
		}

		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			CreateCommandButtons();
		}

		#region Private Helpers

		/// <summary>
		/// Builds the meter display above a toolbar strip one button high plus padding. Font sizes
		/// scale with screen height; for example, a 240-pixel-high landscape screen gets a fare
		/// font of about 240*53/208 ≈ 61. Portrait and narrow (320x240) screens show five toolbar
		/// buttons per page and portrait drops the rounded corners.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics screen = Device.Current.ScreenLogistics;
			int cSpacing = screen.ControlSpacing;
			int cPadding = screen.ControlPadding;
			Size bSize = screen.GetGeneralGraphicButtonSize();
			int arcRadius = 8;
			float detailsVFont = screen.Height / 16 - 1;
			float extrasVFont = screen.Height * 19 / 208 + 1;
			float fareVFont = screen.Height * 53 / 208;

			int buttonsPerPage = 0;

			if (screen.IsPortrait)
			{
				arcRadius = 0;
				detailsVFont = screen.Height * 7 / 160;
				extrasVFont = screen.Height * 21 / 320;
				fareVFont = screen.Height / 8;

				buttonsPerPage = 5;
			}
			else if (screen.Width < 600)
			{
				buttonsPerPage = 5; // 320x240
			}

			InitializeSideBars(screen.IsPortrait);

			Rectangle mainRect = GetMainRect();
			int tHeight = bSize.Height + 2 * cPadding;

			// create the controls
			iMeter = new Meter(false);
			iToolbar = new ButtonBar();

			// initialise meter
			iMeter.Location = new Point(mainRect.Left + cSpacing, mainRect.Top + cSpacing);
			iMeter.Size = new Size(mainRect.Width - (2 * cSpacing), mainRect.Height - cSpacing - tHeight);
			iMeter.DetailsFont = FontFactory.CreateFont(detailsVFont, FontStyle.Bold);
			iMeter.ExtrasFont = FontFactory.CreateFont(extrasVFont, FontStyle.Bold);
			iMeter.FareFont = FontFactory.CreateFont(fareVFont, FontStyle.Bold);
			iMeter.FrameThickness = 1;
			iMeter.CornerArcSize = arcRadius;
			iMeter.FillCentre = true;

			// initialise toolbar
			iToolbar.AnchorTo = Control.Anchor.BottomLeftRight;
			iToolbar.Location = new Point(mainRect.Left, mainRect.Bottom - tHeight);
			iToolbar.Size = new Size(mainRect.Width, tHeight);
			iToolbar.ButtonSize = bSize;
			iToolbar.VerticalPadding = cPadding;
			iToolbar.HorizontalPadding = cPadding;
			if (buttonsPerPage > 0)
				iToolbar.ButtonsPerPage = buttonsPerPage;

			// add to screen
			Controls.Add(iMeter);
			Controls.Add(iToolbar);

			BaseInitialise();
		}

		/// <summary>
		/// In portrait both button groups share side bar 1; in landscape the state-dependent
		/// buttons go to side bar 2. The print button is created only when receipt printing is
		/// enabled, so iPrintButton may be null and every use checks it.
		/// </summary>
		private void InitializeSideBars(bool aPortrait)
		{
			SideBar l = GetSideBar(1);
			iDynamicSideBar = aPortrait ? l : GetSideBar(2);

			// button panels common to both layouts
			l.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
			l.AddGraphicButton("MiniBackButton", new OnButtonClickedDelegate(OnBackButtonClicked));

			// middle or right panel with independent controls
			hireButton = iDynamicSideBar.AddGraphicButton("MeterScreen.HireButton", new OnButtonClickedDelegate(OnHireButtonClicked));
			downloadButton = iDynamicSideBar.AddGraphicButton("MeterScreen.DownloadButton", new OnButtonClickedDelegate(OnDownloadButtonClicked));
			pauseButton = iDynamicSideBar.AddGraphicButton("MeterScreen.PauseButton", new OnButtonClickedDelegate(OnPauseButtonClicked));
			resumeButton = iDynamicSideBar.AddGraphicButton("MeterScreen.ResumeButton", new OnButtonClickedDelegate(OnResumeButtonClicked));
			extrasButton = iDynamicSideBar.AddGraphicButton("MeterScreen.ExtrasButton", new OnButtonClickedDelegate(OnExtrasButtonClicked));
			if (TaxiDataSource.Current.ReceiptPrintingEnabled)
			{
				// Conditionally instantiate the print receipt button.
				iPrintButton = iDynamicSideBar.AddGraphicButton("PrintButton", new OnButtonClickedDelegate(OnPrintButtonClicked));
				iPrintButton.Visible = false;
			}
			endHireButton = iDynamicSideBar.AddGraphicButton("MeterScreen.EndHireButton", new OnButtonClickedDelegate(OnEndHireButtonClicked));
			changeTariffButton = iDynamicSideBar.AddGraphicButton("MeterScreen.ChangeTariffButton", new OnButtonClickedDelegate(OnChangeTariffButtonClicked));
			iWaitingTimeButton = iDynamicSideBar.AddGraphicButton("MeterScreen.WaitingTimeButton", new OnButtonClickedDelegate(OnWaitingTimeButtonClicked));

			// right panel
			totalsButton = l.AddGraphicButton("MeterScreen.TotalsButton", new OnButtonClickedDelegate(OnTotalsButtonClicked));

			// initial visibility state
			hireButton.Visible = false;
			pauseButton.Visible = false;
			resumeButton.Visible = false;
			extrasButton.Visible = false;
			endHireButton.Visible = false;
			changeTariffButton.Visible = false;
			iWaitingTimeButton.Visible = false;

			l.LayoutControls();
			iDynamicSideBar.LayoutControls();
		}

		/// <summary>
		/// While hired only Pause is offered, plus tariff change if allowed while hired and the
		/// waiting-time button if manual waiting time is configured.
		/// </summary>
		private void MeterHiredOrResumed()
		{
			downloadButton.Visible = false;
			hireButton.Visible = false;
            pauseButton.Visible = true;
            resumeButton.Visible = false;
            extrasButton.Visible = false;
            if (iPrintButton != null)
                iPrintButton.Visible = false;
            endHireButton.Visible = false;
            changeTariffButton.Visible = TaxiDataSource.Current.MeterData.AllowManualTariffChangeWhileHired;
            changeTariffButton.Enabled = TaxiDataSource.Current.MeterData.MeterTimetable.ManualTariffChangeEnabled;
            iWaitingTimeButton.Visible = TaxiDataSource.Current.MeterData.ManualWaitingTime;

            iDynamicSideBar.LayoutControls();
        }

		/// <summary>
		/// The paused layout assumes download and hire were already hidden by MeterHiredOrResumed,
		/// as this method leaves them alone. Extras are shown but disabled when the tariff does not
		/// allow them, and Print appears only if a printer is available.
		/// </summary>
		private void MeterPaused()
		{
			pauseButton.Visible = false;
			resumeButton.Visible = true;
			extrasButton.Visible = true;
			extrasButton.Enabled = TaxiDataSource.Current.MeterData.Tariff.ExtrasEnabled;
			endHireButton.Visible = true;
			changeTariffButton.Visible = false;
			if (iPrintButton != null)
			{
				iPrintButton.Visible = TaxiDataSource.Current.PrinterAvailable;
			}
			iWaitingTimeButton.Visible = false;
			iDynamicSideBar.LayoutControls();
		}

		private void MeterFinishedHire()
		{
			endHireButton.Visible = false;
			extrasButton.Visible = false;
			resumeButton.Visible = false;
			hireButton.Visible = true;
			downloadButton.Visible = true;
			changeTariffButton.Visible = true;
			changeTariffButton.Enabled = TaxiDataSource.Current.MeterData.MeterTimetable.ManualTariffChangeEnabled;
			if (iPrintButton != null)
				iPrintButton.Visible = false;
			iDynamicSideBar.LayoutControls();
		}

		/// <summary>
		/// Download is always offered when the meter is enabled; hire and tariff change also need a
		/// received timetable.
		/// </summary>
		private void MeterEnabled()
		{
			if (TaxiDataSource.Current.MeterData.TimetableReceived)
			{
				hireButton.Visible = true;
				changeTariffButton.Visible = true;
				changeTariffButton.Enabled = TaxiDataSource.Current.MeterData.MeterTimetable.ManualTariffChangeEnabled;
			}
			downloadButton.Visible = true;
			iDynamicSideBar.LayoutControls();
		}

		/// <summary>
		/// Hides every state-dependent button; only the fixed home, back and totals buttons remain.
		/// </summary>
		private void MeterDisabled()
		{
			downloadButton.Visible = false;
			hireButton.Visible = false;
			endHireButton.Visible = false;
			extrasButton.Visible = false;
			resumeButton.Visible = false;
			pauseButton.Visible = false;
			changeTariffButton.Visible = false;
			if (iPrintButton != null)
				iPrintButton.Visible = false;
			iWaitingTimeButton.Visible = false;
			iDynamicSideBar.LayoutControls();
		}

		/// <summary>
		/// Only when the meter stays visible while hired does the totals button get disabled while
		/// the meter is on and re-enabled when it goes off.
		/// </summary>
		private void MeterData_MeterOnOff(bool aMeterOn)
		{
			if (Configuration.Current.Meter.DoNotHideWhenHired && iMeter != null && totalsButton != null)
			{
				totalsButton.Enabled = !aMeterOn;
			}
		}

		/// <summary>
		/// Clear comes first so repeated bring-to-front calls do not duplicate buttons. Job actions
		/// are filtered for the meter screen without a map position, and the emergency action needs
		/// a double press with its own confirmation theme.
		/// </summary>
		private void CreateCommandButtons()
		{
			if (iToolbar != null)
			{
				iToolbar.Clear();
				iToolbar.AddGraphicButton("JobsButton", new OnButtonClickedDelegate(OnJobsButtonClicked));
				iToolbar.AddGraphicButton("ZonesButton", new OnButtonClickedDelegate(OnZonesButtonClicked));

				if (TaxiDataSource.Current.MapAvailable)
				{
					iToolbar.AddGraphicButton("MapButton", new OnButtonClickedDelegate(OnMapButtonClicked));
				}

				for (int i = 0; i < TaxiDataSource.Current.CurrentJobActions.Count; ++i)
				{
					CurrentJobActionDataRow row = TaxiDataSource.Current.CurrentJobActions[i];

					if (row.IsValidToShow(JobActionScreen.Meter, Core.Gps.MapPoint.Invalid, null))
					{
						if (row.Action == CurrentJobAction.Command_Emergency)
						{
							iToolbar.AddDoublePressButton(row.ButtonTheme, row.ButtonConfirmationTheme, row.Event);
						}
						else
						{
							iToolbar.AddGraphicButton(row.ButtonTheme, row.Event);
						}
					}
				}
			}
		}

		#endregion Private Helpers

		#region Event Handlers

		private void OnMeterTimetableChanged()
		{
			CheckDownloadState();
		}

		private void OnHireButtonClicked()
		{
			TaxiDataSource.Current.HireMeter();
		}

		private void OnDownloadButtonClicked()
		{
			TaxiDataSource.Current.SendDownloadMeterRequest();
		}

		private void OnPauseButtonClicked()
		{
			// The meter is paused in MeterData first, then the buttons switch to the paused
			// layout; resume follows the same order.
			TaxiDataSource.Current.MeterData.PauseMeter();
			MeterPaused();
			Refresh();
		}

		private void OnResumeButtonClicked()
		{
			TaxiDataSource.Current.MeterData.ResumeMeter();
			MeterHiredOrResumed();
			Refresh();
		}

		private void OnExtrasButtonClicked()
		{
			// Opens a money entry pop-up; the upper limit comes from the current tariff only when
			// one exists, and the decimal shift matches the fare display so entered extras use the
			// same precision. The entered value is handled via the MeterExtras action.
			Zaltelio.Metrology.Tariffs.Tariff t = TaxiDataSource.Current.MeterData.Tariff;
			NumericEntryValue e = new NumericEntryValue("MeterExtrasScreen.Title", string.Empty, string.Empty, Core.Text.NumericFormatting.Create(Core.Text.FormatType.MoneyValue));
            if (t != null)    
                e.Format.MaximumValue = (ulong)t.GetMaxExtras();                                //set max extras
            e.Format.MoneyDecimalShift = (int)Configuration.Current.Meter.FareDecimalShift;     //set decimal points shown
            MainForm.Instance.PopUpNumericEntryScreen(e, ValueEntryAction.MeterExtras, true);
		}

		private void OnPrintButtonClicked()
		{
			TaxiDataSource.Current.MeterData.PrintReceipt();
		}

		private void OnEndHireButtonClicked()
		{
			// Ending hire does nothing while the seat sensor reports a passenger.
			if (!Device.Current.HardwareInputMonitor.IsSeatSensorOn())
			{
				// A receipt prompt needs a print button, no receipt printed yet and an available
				// printer; the PrintMeterReceipt answer then takes over ending the hire.
				if ((iPrintButton != null) && !TaxiDataSource.Current.MeterData.ReceiptPrinted && TaxiDataSource.Current.PrinterAvailable)
				{	// receipts available so ask user if they want one
					MainForm.Instance.PopUpYesNoScreen("MeterScreen.PrintReceipt", true, String.Empty, YesNoAction.PrintMeterReceipt, true);
				}
				else
				{	// no printing, just end hire
					TaxiDataSource.Current.EndHireMeter();
				}
			}
		}

		private void OnChangeTariffButtonClicked()
		{
			// A download request is sent only when the selection moved to a different tariff.
			if (TaxiDataSource.Current.MeterData.SelectNextManualTariff())
			{	// selected a tariff different to the current tariff
				TaxiDataSource.Current.SendDownloadMeterTariffRequest();
			}
		}

		private void OnWaitingTimeButtonClicked()
		{
			TaxiDataSource.Current.MeterData.EnableWaitingTime();
		}

		private void OnTotalsButtonClicked()
		{
			MainForm.Instance.ShowMeterTotals(true);
		}

		private void OnJobsButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("JobsScreen");
		}

		private void OnZonesButtonClicked()
		{
			TaxiDataSource.Current.WindowManager.BringToFront("ZonesScreen");
		}

		private void OnMapButtonClicked()
		{
			TaxiDataSource.Current.ShowMapScreen();
		}

		private void OnPrinterChanged(bool aPrinterAvailable)
		{
			if (iPrintButton != null)
			{
				// Printer changes affect the print button only while End Hire is visible, which is
				// the paused layout where printing is offered.
				if (endHireButton.Visible)
				{
					iPrintButton.Visible = aPrinterAvailable;
					iDynamicSideBar.LayoutControls();
				}
			}
		}

		#endregion Event Handlers
	}
}
