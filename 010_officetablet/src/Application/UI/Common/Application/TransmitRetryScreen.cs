using System.Drawing;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Devices;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.UI.Application
{
	/// <summary>
	/// Shown when the base has not answered a message: the driver sends it again or gives it up.
	/// </summary>
	internal class TransmitRetryScreen : PopUp
	{
		private Meter iMeter;
		private Label iMessageLabel;
		private GraphicButton iRetryButton;
		private GraphicButton iCancelButton;

		public TransmitRetryScreen()
			: base("TransmitRetryScreen", "TransmitRetryScreen.Title")
		{
			InitializeComponent();
		}

		/// <summary>
		/// Sets the message for what was awaited.
		/// </summary>
		public void SetMessage(AwaitDataMode aMode)
		{
			iMessageLabel.Text = (aMode == AwaitDataMode.None) ? "TransmitRetryScreen.Message" : "TransmitRetryScreen.Message." + aMode;
			this.Invalidate();
		}

		private void InitializeComponent()
		{
			ScreenLogistics lScreen = Device.Current.ScreenLogistics;
			int lPadding = lScreen.ControlPadding;
			int lSpacing = lScreen.ControlSpacing;
			int lButtonHeight = lScreen.IsPortrait ? lScreen.BottomBarHeight : this.Height / 3;

			Rectangle lRect = new Rectangle(0, 0, this.Width, this.Height);
			lRect.Inflate(-lSpacing, 0);

			iMeter = Meter.CreateSmallMeter(ref lRect);
			iMessageLabel = new Label();
			iRetryButton = new GraphicButton();
			iCancelButton = new GraphicButton();

			lRect.Inflate(lSpacing - lPadding, -lPadding);
			int lButtonWidth = (lRect.Width - lPadding) / 2;

			iMessageLabel.Location = lRect.Location;
			iMessageLabel.Size = new Size(lRect.Width, lRect.Height - lButtonHeight - lPadding);
			iMessageLabel.Margin = lPadding;
			iMessageLabel.TextAlignment = Alignment.MiddleCentre;
			iMessageLabel.SingleLine = false;
			iMessageLabel.WrappingMode = Wrapping.Word;
			iMessageLabel.FrameThickness = 0;
			iMessageLabel.FillCentre = true;

			iRetryButton.Location = new Point(lRect.Left, lRect.Bottom - lButtonHeight);
			iRetryButton.Size = new Size(lButtonWidth, lButtonHeight);
			iRetryButton.Theme = "RetryButton";
			iRetryButton.FrameThickness = 1;
			iRetryButton.CornerArcSize = 8;
			iRetryButton.FillCentre = true;
			iRetryButton.ButtonClicked += new OnButtonClickedDelegate(OnRetryButtonClicked);

			iCancelButton.Location = new Point(lRect.Right - lButtonWidth, lRect.Bottom - lButtonHeight);
			iCancelButton.Size = new Size(lButtonWidth, lButtonHeight);
			iCancelButton.Theme = "LargeCancelButton";
			iCancelButton.FrameThickness = 1;
			iCancelButton.CornerArcSize = 8;
			iCancelButton.FillCentre = true;
			iCancelButton.ButtonClicked += new OnButtonClickedDelegate(OnCancelButtonClicked);

			this.Controls.Add(iMeter);
			this.Controls.Add(iMessageLabel);
			this.Controls.Add(iRetryButton);
			this.Controls.Add(iCancelButton);
		}

		private void OnRetryButtonClicked()
		{
			this.Visible = false;
			TaxiDataSource.Current.ReTransmit(true);
		}

		protected override void OnCancelButtonClicked()
		{
			this.Visible = false;
			TaxiDataSource.Current.ReTransmit(false);
		}
	}
}
