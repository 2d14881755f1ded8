/*
 * Popup that shows one error message under a small meter and hides itself on any tap. SetMessage
 * decides for each message whether the label translates its text. The label's font is set only
 * through SetListViewFonts, not during setup.
 */
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.OperatingSystems;
using Zaltelio.Devices;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.UI.Application
{
	/// <summary>
	/// This screen displays an error message.
	/// It is hidden when the user taps it.
	/// </summary>
	internal class ErrorScreen : PopUp
	{
		// Private
		private Meter iMeter;
		private Label iMessageLabel;

		public ErrorScreen()
			: base("ErrorScreen", "ErrorScreen.Title")
		{
			InitializeComponent();

			this.KeyPreview = true;
		}

		public void SetMessage(string aMessage, bool aTranslateMessage)
		{
			iMessageLabel.Text = aMessage;
			iMessageLabel.TranslateText = aTranslateMessage;
			this.Invalidate();
		}

		public override void SetListViewFonts(System.Drawing.Font aFont)
		{
			iMessageLabel.Font = aFont;
			this.Invalidate();
		}

		//*** Mouse Controls ***
		override protected void OnLeftMouseDown(int x, int y)
		{
			base.OnLeftMouseDown(x, y);

			// Hide the dialog
			this.Visible = false;
		}

		/// <summary>
		/// The label rectangle is narrowed by the spacing only while the meter is created, then
		/// widened back, and it moves down by one padding when a meter exists.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics lScreen = Device.Current.ScreenLogistics;
			int lPadding = lScreen.ControlPadding;
			int lSpacing = lScreen.ControlSpacing;

			System.Drawing.Rectangle lRect = new System.Drawing.Rectangle(0, 0, this.Width, this.Height);
			lRect.Inflate(-lSpacing, 0);

			iMeter = Meter.CreateSmallMeter(ref lRect);
			iMessageLabel = new Label();

			lRect.Inflate(lSpacing, 0);

			if (iMeter != null)
			{
				lRect.Y += lPadding;
				lRect.Height -= lPadding;
			}

			iMessageLabel.Bounds = lRect;
			iMessageLabel.Margin = lPadding;
			iMessageLabel.SingleLine = false;
			iMessageLabel.FrameThickness = 0;
			iMessageLabel.FillCentre = true;

			this.Controls.Add(iMeter);
			this.Controls.Add(iMessageLabel);
		}
	}
}
