/*
 * Counts pulses with a PulseRecorder while a UI timer polls it, and shows the count and frequency
 * in one framed label. The Start/Stop button uses the timer's Enabled flag as the running state
 * and swaps its theme to match. OK saves the recorded count to the pulse calibration, and Edit
 * switches to manual numeric entry. Each way out stops the recorder and timer first.
 */
using System;
using System.Drawing;

using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.PulseCalibration;

namespace Zaltelio.Taxi.Application
{
	class ConfigPulseCountScreen : BaseTaxiScreen
	{
		ZaltelioTimer iCheckPulseTimer;

		PulseRecorder iPulseRecorder;

		Label iPulseLabel;
		GraphicButton iStartStopButton;

		public ConfigPulseCountScreen()
			: base("ConfigPulseCountScreen", "ConfigPulseCountScreen.Title")
		{
			BaseInitialise(false);
	
			iPulseRecorder = new PulseRecorder();
			iCheckPulseTimer = OpSystem.Current.CreateUiTimer(new System.EventHandler(OnCheckPulseTimerTick), 1000);

			PulseUpdated();
		}

		protected override void InitialiseScreen(Zaltelio.Devices.ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
			// These are the landscape defaults. Portrait drops the rounded corners and uses a
			// wider relative margin and a smaller relative font: a width of 480 gives a margin of
			// 12 in landscape but 32 in portrait.
			int cornerArcSize = 4;
			int margin = aScreen.Width / 40;
			float fontSize = aScreen.Height / 14f;

			if (aScreen.IsPortrait)
			{
				cornerArcSize = 0;
				margin = aScreen.Width / 15;
				fontSize = aScreen.Height / 16f;
			}

			iPulseLabel = new Zaltelio.UI.Controls.Label();

			int spacing = aScreen.ControlSpacing;
			// This shrinks the caller's rectangle by the control spacing on every side, so a
			// spacing of 4 turns 400x200 into 392x192. Because the rectangle is passed by ref, the
			// caller sees the shrunk rectangle.
			aMainRect.Inflate(-spacing, -spacing);

			iPulseLabel.Bounds = aMainRect;
			iPulseLabel.Font = FontFactory.CreateFont(fontSize, FontStyle.Regular);
			iPulseLabel.CornerArcSize = cornerArcSize;
			iPulseLabel.Margin = margin;
			iPulseLabel.FillCentre = true;
			iPulseLabel.FrameThickness = 1;
			iPulseLabel.Text = string.Empty;
			iPulseLabel.TranslateText = false;
			iPulseLabel.SingleLine = false;

			Controls.Add(iPulseLabel);
		}

		protected override void InitialiseSidebars(Zaltelio.Devices.ScreenLogistics aScreen)
		{
			SideBar sideBar1 = GetSideBar(1);
			SideBar sideBar2;
			// In portrait both variables refer to one sidebar, so all four buttons share it and it
			// is laid out only once below.
			if (aScreen.IsPortrait)
			{
				sideBar2 = sideBar1;
			}
			else
			{
				sideBar2 = GetSideBar(2);
			}

			sideBar1.AddGraphicButton("EditButton", new OnButtonClickedDelegate(OnEditButtonClicked));
			iStartStopButton = sideBar1.AddGraphicButton("ConfigPulseCountScreen.StartButton", new OnButtonClickedDelegate(OnStartStopClicked));

			sideBar2.AddGraphicButton("OkButton", new OnButtonClickedDelegate(OnOkButtonClicked));
			sideBar2.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnCancelButtonClicked));

			sideBar1.LayoutControls();
			if (!aScreen.IsPortrait)
			{
				sideBar2.LayoutControls();
			}
		}

		private void StopPulseCounter()
		{
			iPulseRecorder.Stop();
			iCheckPulseTimer.Enabled = false;

			iStartStopButton.Theme = "ConfigPulseCountScreen.StartButton";
			iStartStopButton.Invalidate();
		}

		private void PulseUpdated()
		{
			// The count and frequency go on two lines: 1200 and 40 give "1200" above "40 Hz".
			iPulseLabel.Text = string.Format("{0}\n{1} Hz", iPulseRecorder.PulseCount, iPulseRecorder.Frequency);
			iPulseLabel.Invalidate();
		}

		private void OnEditButtonClicked()
		{
			StopPulseCounter();
			OnBackButtonClicked();
			MainForm.Instance.PopUpNumericEntryScreen("ConfigPulseCountManualScreen.Title", string.Empty, Zaltelio.Core.Text.FormatType.Integer, Zaltelio.Taxi.Data.ValueEntryAction.PulseCountManual, false);
		}

		private void OnStartStopClicked()
		{
			if (iCheckPulseTimer.Enabled)
			{
				StopPulseCounter();
			}
			else
			{
				// The recorder is reset and the label redrawn before Start, so the label shows the
				// reset values until a tick brings new data.
				iPulseRecorder.Reset();
				PulseUpdated();

				iPulseRecorder.Start();
				iCheckPulseTimer.Enabled = true;

				iStartStopButton.Theme = "ConfigPulseCountScreen.StopButton";
				iStartStopButton.Invalidate();
			}
		}

		private void OnOkButtonClicked()
		{
			// The recorder is stopped before PulseCount is read, so the saved value is the one
			// left when recording ended.
			StopPulseCounter();
			TaxiDataSource.Current.PulseCalibration.SetPulseCount(iPulseRecorder.PulseCount);
			OnBackButtonClicked();
		}

		private void OnCancelButtonClicked()
		{
			StopPulseCounter();
			OnBackButtonClicked();
		}

		private void OnCheckPulseTimerTick(object aSender, System.EventArgs aArgs)
		{
			// The label is redrawn only on ticks where Record returns true.
			if (iPulseRecorder.Record())
			{
				PulseUpdated();
			}
		}
	}
}
