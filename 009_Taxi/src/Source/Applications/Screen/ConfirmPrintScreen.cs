/*
 * Pop-up asking whether to reprint a print job or continue. Its label names the translated job.
 * Either button hides the pop-up and then passes its choice to PrintConfirmed, with true meaning
 * Reprint.
 */
using System.Drawing;

using Zaltelio.Core.Printing;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.Data;

namespace Zaltelio.Taxi.Application
{
	class ConfirmPrintScreen : PopUp
	{
		Label iLabel;
		TextButton iReprintButton;
		TextButton iContinueButton;

		public ConfirmPrintScreen() :
			base("ConfirmPrintScreen", "ConfirmPrintScreen.Title")
		{
			InitializeComponent();
		}

		public void SetPrintJob(PrintJob aJob)
		{
			iLabel.Text = string.Format(Locale.Current.Translations["ConfirmPrintScreen.LabelFormat"], Locale.Current.Translations[aJob.Name]);
		}

		/// <summary>
		/// Places the label above two side-by-side buttons, with three equal gaps across and three
		/// equal gaps down.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics logistics = Device.Current.ScreenLogistics;

			Size labelSize = new Size(Width - (2 * logistics.ControlPadding), (logistics.Height / 2));
			Size buttonSize = new Size(Width * 5 / 12, 100);
			float labelFontSize = 24;
			float buttonFontSize = 24;

			if (logistics.IsPortrait)
			{
				buttonSize.Height = logistics.Height * 5 / 32;
				labelFontSize = logistics.Height * 7 / 160;
				buttonFontSize = logistics.Height / 24;
			}
			else
			{
				buttonSize.Height = (logistics.Height + 128) / 8;
				labelFontSize = (logistics.Height + 128) / 20;
				buttonFontSize = (logistics.Height + 128) / 22;
			}

			iLabel = new Label();
			iReprintButton = new TextButton();
			iContinueButton = new TextButton();

			int vSpace = (Height - labelSize.Height - buttonSize.Height) / 3;
			int hSpace = (Width - (2 * buttonSize.Width)) / 3;
			int buttonsTop = vSpace + vSpace + labelSize.Height;

			iLabel.Location = new Point(logistics.ControlPadding, vSpace);
			iLabel.Size = labelSize;
			iLabel.Font = FontFactory.CreateFont(labelFontSize, FontStyle.Regular);
			iLabel.TranslateText = false;
			iLabel.TextAlignment = Alignment.Centre;

			iLabel.FrameThickness = 0;
			iLabel.FillCentre = false;
			iLabel.SingleLine = false;

			iReprintButton.Location = new Point(hSpace, buttonsTop);
			iReprintButton.Size = buttonSize;
			iReprintButton.Text = "ConfirmPrintScreen.Reprint";
			iReprintButton.Font = FontFactory.CreateFont(buttonFontSize, FontStyle.Regular);
			iReprintButton.FrameThickness = 1;
			iReprintButton.FillCentre = true;
			iReprintButton.CornerArcSize = 4;

			iReprintButton.ButtonClicked += new TextButton.OnButtonClickedDelegate(OnReprintButtonClicked);

			iContinueButton.Location = new Point((2 * hSpace) + buttonSize.Width, buttonsTop);
			iContinueButton.Size = buttonSize;
			iContinueButton.Text = "ConfirmPrintScreen.Continue";
			iContinueButton.Font = FontFactory.CreateFont(buttonFontSize, FontStyle.Regular);
			iContinueButton.FrameThickness = 1;
			iContinueButton.FillCentre = true;
			iContinueButton.CornerArcSize = 4;

			iContinueButton.ButtonClicked += new TextButton.OnButtonClickedDelegate(OnContinueButtonClicked);

			Controls.Add(iLabel);
			Controls.Add(iReprintButton);
			Controls.Add(iContinueButton);
		}

		private void OnReprintButtonClicked()
		{
			Visible = false;
			TaxiDataSource.Current.PrintConfirmed(true);
		}

		private void OnContinueButtonClicked()
		{
			Visible = false;
			TaxiDataSource.Current.PrintConfirmed(false);
		}
	}
}
