/*
 * Popup that shows the text of a received message with a small meter above it. It hides when
 * tapped or, if a timer was made with CreateTimer, when the timer fires. SetMessage stores whether
 * the message should raise the title bar's message indicator. The indicator is set only when the
 * message leaves through the timer or is replaced while still visible, not when it is tapped away.
 */
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.OperatingSystems;
using Zaltelio.Devices;
using static Zaltelio.UI.Drawing.Painting;
using System;
using Zaltelio.Taxi.Application;
using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.UI.Application
{
	internal class BaseReceivedMessageScreen : PopUp
	{
		private bool iShowIndicator;
		private Meter iMeter;
		private Label iMessageLabel;
		private ZaltelioTimer iTimer;

		public BaseReceivedMessageScreen(string aName, string aTitle)
			: base(aName, aTitle)
		{
			InitializeComponent();

			this.KeyPreview = true;
			this.OverrideGlobalUiDisable = true;
		}

		public void SetMessage(string aMessage, bool aShowIndicator, bool aUseTimer)
		{
			// When a message is replaced while showing, the old message's indicator flag is
			// applied and its timer stopped before the new text and flag are stored.
			if (this.Visible)
			{
				//Set the message indicator in the current mode of screen
				if (iShowIndicator)
				{
					((BaseMainForm)MainForm.Instance).TitleBar.ShowMessageIndicator = true;
				}

				if (iTimer != null)
				{
					iTimer.Enabled = false;
				}
			}
			iMessageLabel.Text = aMessage;
			iShowIndicator = aShowIndicator;

			// Without a timer from CreateTimer, aUseTimer has no effect.
			if (iTimer != null)
			{
				iTimer.Enabled = aUseTimer;
			}
		}

		//*** Mouse Controls ***
		override protected void OnLeftMouseDown(int x, int y)
		{
			base.OnLeftMouseDown(x, y);

			this.Hide();
		}

		protected void CreateTimer(int aInterval)
		{
			// A zero or negative interval leaves iTimer null, so the popup closes only when
			// tapped.
			if (aInterval > 0)
			{
				iTimer = OpSystem.Current.CreateUiTimer(this.Timer_Tick, aInterval);
			}
		}

		protected virtual void CreateExtraControls(ref System.Drawing.Rectangle aRect)
		{
		}

		private void InitializeComponent()
		{
			ScreenLogistics lScreen = Device.Current.ScreenLogistics;
			float lTextSize = 32;
			Alignment lAlign = Alignment.TopLeft;

			if (lScreen.IsPortrait)
			{
				lTextSize = lScreen.Height * 7 / 160;
			}
			else
			{
				lTextSize = (lScreen.Height + 352) / 26f;

				if (lScreen.Height > 480)
				{
					lAlign = Alignment.MiddleCentre;
				}
			}

			System.Drawing.Rectangle lRect = new System.Drawing.Rectangle(0, 0, this.Width, this.Height);
			int lPadding = lScreen.ControlPadding;
			int lSpacing = lScreen.ControlSpacing;
			lRect.Inflate(-lSpacing, 0);

			iMeter = Meter.CreateSmallMeter(ref lRect);
			iMessageLabel = new Label();

			lRect.Inflate(lSpacing, 0);


			if (iMeter != null)
			{
				lRect.Y += lPadding;
				lRect.Height -= lPadding;
			}
			
			this.CreateExtraControls(ref lRect);

			iMessageLabel.Font = FontFactory.CreateFont(lTextSize, System.Drawing.FontStyle.Regular);
			iMessageLabel.Bounds = lRect;
			iMessageLabel.Margin = lPadding;
			iMessageLabel.TranslateText = false;
			iMessageLabel.TextAlignment = lAlign;
			iMessageLabel.SingleLine = false;
			iMessageLabel.WrappingMode = Wrapping.Word;
			iMessageLabel.FrameThickness = 0;
			iMessageLabel.FillCentre = true;

			this.Controls.Add(iMeter);
			this.Controls.Add(iMessageLabel);
		}

		protected void Hide()
		{
			if (iTimer != null)
			{
				iTimer.Enabled = false;
			}

			this.Visible = false;
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			//Set the message indicator in the current mode of screen
			if (iShowIndicator)
			{
				((BaseMainForm)MainForm.Instance).TitleBar.ShowMessageIndicator = true;
			}

			this.Hide();
		}
	}
}
