using System.Drawing;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Devices;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.UI.Application
{
	/// <summary>
	/// Asks the driver to confirm switching the terminal off.
	/// </summary>
	internal class ShutDownScreen : PopUp
	{
		private Label iQuestionLabel;
		private GraphicButton iYesButton;
		private GraphicButton iNoButton;

		public ShutDownScreen()
			: base("ShutDownScreen", "ShutDownScreen.Title")
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ScreenLogistics lScreen = Device.Current.ScreenLogistics;
			int lPadding = lScreen.ControlPadding;
			int lButtonHeight = lScreen.IsPortrait ? lScreen.BottomBarHeight : this.Height / 3;

			Rectangle lRect = new Rectangle(0, 0, this.Width, this.Height);
			lRect.Inflate(-lPadding, -lPadding);
			int lButtonWidth = (lRect.Width - lPadding) / 2;

			iQuestionLabel = new Label();
			iYesButton = new GraphicButton();
			iNoButton = new GraphicButton();

			iQuestionLabel.Location = lRect.Location;
			iQuestionLabel.Size = new Size(lRect.Width, lRect.Height - lButtonHeight - lPadding);
			iQuestionLabel.Margin = lPadding;
			iQuestionLabel.TextAlignment = Alignment.MiddleCentre;
			iQuestionLabel.SingleLine = false;
			iQuestionLabel.WrappingMode = Wrapping.Word;
			iQuestionLabel.FrameThickness = 0;
			iQuestionLabel.FillCentre = true;
			iQuestionLabel.Text = "ShutDownScreen.Question";

			iYesButton.Location = new Point(lRect.Left, lRect.Bottom - lButtonHeight);
			iYesButton.Size = new Size(lButtonWidth, lButtonHeight);
			iYesButton.Theme = "YesButton";
			iYesButton.FrameThickness = 1;
			iYesButton.CornerArcSize = 8;
			iYesButton.FillCentre = true;
			iYesButton.ButtonClicked += new OnButtonClickedDelegate(OnYesButtonClicked);

			iNoButton.Location = new Point(lRect.Right - lButtonWidth, lRect.Bottom - lButtonHeight);
			iNoButton.Size = new Size(lButtonWidth, lButtonHeight);
			iNoButton.Theme = "NoButton";
			iNoButton.FrameThickness = 1;
			iNoButton.CornerArcSize = 8;
			iNoButton.FillCentre = true;
			iNoButton.ButtonClicked += new OnButtonClickedDelegate(OnCancelButtonClicked);

			this.Controls.Add(iQuestionLabel);
			this.Controls.Add(iYesButton);
			this.Controls.Add(iNoButton);
		}

		private void OnYesButtonClicked()
		{
			this.Visible = false;
			TaxiDataSource.Current.ShutDown(false);
		}
	}
}
