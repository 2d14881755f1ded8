using System.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.Locales;
using Zaltelio.Taxi.Data;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.UI.Controls;


namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Displayed when data is being transferred to/from the meter.
	/// </summary>
	internal class AwaitResponseScreen : PopUp
	{
		/// <summary>
		/// Closes the popup 1500 ms after the final acknowledgement.
		/// </summary>
		private ZaltelioTimer iRespondedCloseTimer;
		private Meter iMeter;
		private Label iAwaitResponseLabel;
		private WaitControl iWaitControl;


		#region  Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public AwaitResponseScreen() : base("AwaitResponseScreen", "AwaitResponseScreen.Title")
		{
			iRespondedCloseTimer = OpSystem.Current.CreateUiTimer(new System.EventHandler(OnRespondedCloseTimerTick), 1500);

			InitializeComponent();
		}


		#endregion  Constructor


		#region  Operations


		/// <summary>
		/// Makes the screen await a response to a command.
		/// </summary>
		public void AwaitResponse()
		{
			// Stops a close left pending from an earlier response, so the new wait is not cut
			// short.
			iRespondedCloseTimer.Enabled = false;
			SetText("AwaitingResponse");
			iWaitControl.Start();
		}


		/// <summary>
		/// Called by the DataIn objects to say the commands have been ACK'ed.
		/// </summary>
		/// <param name="aMode">why we are awaiting, telling which message we are expecting.</param>
		/// <returns>True if we are still awaiting an ACK.</returns>
		public bool ReceivedAck(AwaitDataMode aMode)
		{
			// Timetable, tariff and chip-and-pin acknowledgements mean more data is still
			// expected. Any other mode ends the wait.
			bool lAwaitingAck = true;
			switch (aMode)
			{
			case AwaitDataMode.AwaitTimetable:
				SetText("AwaitMeterResponseScreen.AwaitingTimetable");
				break;

			case AwaitDataMode.AwaitTariff:
			case AwaitDataMode.AwaitChangeTariff:
				SetText("AwaitMeterResponseScreen.AwaitingTariff");
				break;

			case AwaitDataMode.AwaitChipAndPin:
				SetText("AwaitMeterResponseScreen.AwaitingChipAndPin");
				break;
			default:
				SetText("ResponseReceived");
				iWaitControl.Stop();
				lAwaitingAck = false;
				break;
			}
			// The timer is armed only once nothing more is expected. The screen then shows
			// "ResponseReceived" for 1.5 s before closing.
			iRespondedCloseTimer.Enabled = !lAwaitingAck;
			return lAwaitingAck;
		}


		/// <summary>
		/// Cancels the display.
		/// </summary>
		public void Cancel()
		{
			iRespondedCloseTimer.Enabled = false;
			Visible = false;
			iWaitControl.Stop();
		}


		#endregion  Operations


		#region  Implementation methods


		/// <summary>
		/// Initialises this screen.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics lLogistics = Device.Current.ScreenLogistics;

			float lLabelFontSize = 28;
			int lLabelHeight = 90;
			int lVerticalSpace;
			int lArrowMargin;
			int lArrowHeight = 25;
			if (lLogistics.IsPortrait)
			{
				lLabelFontSize = lLogistics.Height * 7 / 160;
				lLabelHeight = lLogistics.Height * 45 / 160;
				lArrowMargin = Width / 12;
			}
 			else
			{
				lLabelFontSize = (lLogistics.Height + 248) / 26.0f;
				lLabelHeight = (lLogistics.Height + 248) / 8;
				lArrowMargin = Width / 4;
			}

			Rectangle lMeterArea = new Rectangle(0, 0, Width, Height);
			int lControlPadding = lLogistics.ControlPadding;
			int lControlSpacing = lLogistics.ControlSpacing;
			lMeterArea.Inflate(-lControlSpacing, 0);
			iMeter = Meter.CreateSmallMeter(ref lMeterArea);
			iAwaitResponseLabel = new Label();
			iWaitControl = new WaitControl();
			iWaitControl.SuspendLayout();

			// Now that the meter's been initialised, the text area returned is the size we can
			// use for this screen.
			lMeterArea.Inflate(lControlSpacing - lControlPadding, 0);
			lVerticalSpace = lMeterArea.Height - lLabelHeight - lArrowHeight;
			
			iAwaitResponseLabel.Location = new System.Drawing.Point(lMeterArea.X, lMeterArea.Y + lVerticalSpace / 3);
			iAwaitResponseLabel.Size = new System.Drawing.Size(lMeterArea.Width, lLabelHeight);
			iAwaitResponseLabel.Text = "AwaitingResponse";
			iAwaitResponseLabel.Font = Zaltelio.UI.Drawing.FontFactory.CreateFont(lLabelFontSize, System.Drawing.FontStyle.Regular);
			iAwaitResponseLabel.TextAlignment = Alignment.MiddleCentre;
			iAwaitResponseLabel.FrameThickness = 0;
			iAwaitResponseLabel.FillCentre = false;
			iAwaitResponseLabel.SingleLine = false;

			iWaitControl.Location = new System.Drawing.Point(lArrowMargin, lMeterArea.Y + lLabelHeight + lVerticalSpace * 2 / 3);
			iWaitControl.Size = new System.Drawing.Size(Width - lArrowMargin * 2, lArrowHeight);
			iWaitControl.ChangeTime = 250;


			Controls.Add(iMeter);
			Controls.Add(iAwaitResponseLabel);
			Controls.Add(iWaitControl);
			iWaitControl.ResumeLayout();
		}


		/// <summary>
		/// Sets the label.
		/// </summary>
		/// <param name="aMessage">The message to display.</param>
		private void SetText(string aMessage)
		{
			// The whole screen is redrawn, not just the label.
			iAwaitResponseLabel.Text = aMessage;
			Invalidate();
		}


		/// <summary>
		/// Closes this screen.
		/// </summary>
		private void OnRespondedCloseTimerTick(object aSender, System.EventArgs aArgs)
		{
			// Cancel disables the timer, so it fires once per response.
			Cancel();
		}


		#endregion  Implementation methods
	}
}
