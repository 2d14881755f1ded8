/*
 * Pop-up that counts down until TaxiDataSource allows the pending command and then sends it. A 100
 * ms UI timer polls SecondsTillAllowCommand, redraws the label only when the second count changes,
 * and at zero stops itself, sends the current command and hides the pop-up. A tap anywhere stops
 * the timer and hides the pop-up without sending. The timer is turned on in OnBroughtToFront and
 * off in OnSentToBack.
 */
using System;
using System.Drawing;

using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;

using Label = Zaltelio.UI.Controls.Label;

namespace Zaltelio.Taxi.Application
{
	internal class DelaySendScreen : PopUp
	{
        private int iSecondsTillSend;
		private ZaltelioTimer iDelaySendTimer;
		private Meter iMeter;
		private Label delayLabel;
		
		#region Constructors

		public DelaySendScreen()
			: base("DelaySendScreen", "DelaySendScreen.Title")
        {
			InitializeComponent();

			iDelaySendTimer = OpSystem.Current.CreateUiTimer(DelaySendTimer_Tick, 100);

			base.KeyPreview = true;
        }
		
		#endregion

		#region Private Methods

        /// <summary>
        /// Font height comes from screen height: portrait uses integer maths, e.g. 640 * 9 / 160 =
        /// 36; landscape uses (height + 248) / 26, e.g. 272 gives 20. The text area is inset by the
        /// control spacing before the meter takes its share, then widened by spacing less padding
        /// for the label.
        /// </summary>
        private void InitializeComponent()
        {
			ScreenLogistics screenLogistics = Device.Current.ScreenLogistics;
			float fontHeight = 28.0f;
			if (screenLogistics.IsPortrait)
            {
				fontHeight = screenLogistics.Height * 9 / 160;
			}
            else
            {
				fontHeight = (screenLogistics.Height + 248) / 26.0f;
			}

			Rectangle textArea = new Rectangle(0, 0, Width, Height);
			
			int controlPadding = screenLogistics.ControlPadding;
			int controlSpacing = screenLogistics.ControlSpacing;

			textArea.Inflate(-controlSpacing, 0);

			iMeter = Meter.CreateSmallMeter(ref textArea);

			delayLabel = new Label();
			textArea.Inflate(controlSpacing - controlPadding, 0);
            delayLabel.Bounds = textArea;
			delayLabel.Text = String.Empty;
			delayLabel.TranslateText = false;
            delayLabel.Font = FontFactory.CreateFont(fontHeight, FontStyle.Regular);
			delayLabel.TextAlignment = Zaltelio.UI.Drawing.Painting.Alignment.Center;
			delayLabel.FrameThickness = 0;
			delayLabel.FillCentre = false;
            delayLabel.SingleLine = false;

			Controls.Add(iMeter);
            Controls.Add(delayLabel);
        }

		private void SecondsTillSendChanged(int aSecondsTillSend)
        {
			delayLabel.Text = String.Format("{0} {1}\n{2}", Locale.Current.Translations["DelaySendScreen.PleaseWait"], aSecondsTillSend, Locale.Current.Translations["DelaySendScreen.PressToCancel"]);
			Refresh();
		}
		
		#endregion

		#region PopUpScreen Overrides

		public override void OnBroughtToFront()
        {
            // The count is shown before the timer starts so the label is filled in at once.
            iSecondsTillSend = TaxiDataSource.Current.SecondsTillAllowCommand;
            SecondsTillSendChanged(iSecondsTillSend);

			iDelaySendTimer.Enabled = true;

			base.OnBroughtToFront();
		}

		public override void OnSentToBack()
        {
			iDelaySendTimer.Enabled = false;

			base.OnSentToBack();
		}

		protected override void OnLeftMouseDown(int x, int y)
        {
			base.OnLeftMouseDown(x, y);

			// user wishes to cancel send
            iDelaySendTimer.Enabled = false;
			Visible = false;
        }
		
		#endregion

		#region ZaltelioTimer Handlers

		private void DelaySendTimer_Tick(object sender, EventArgs e)
		{
			int secondsLeft = TaxiDataSource.Current.SecondsTillAllowCommand;

			// Zero or less also covers a delay already over on entry, so the command goes out on
			// the first tick.
			if (secondsLeft <= 0)
            {
				iDelaySendTimer.Enabled = false;
				TaxiDataSource.Current.SendCurrentCommand();
				Visible = false;
            }
            else
            {
                if (iSecondsTillSend != secondsLeft)
				{
					iSecondsTillSend = secondsLeft;
                    SecondsTillSendChanged(iSecondsTillSend);
				}
            }
        }
		#endregion
	}
}
