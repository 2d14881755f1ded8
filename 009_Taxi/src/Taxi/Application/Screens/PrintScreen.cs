/*
 * Pop-up shown while a job sheet prints. Its wait animation runs from being brought to front until
 * OnPrintingComplete stops it and hides the pop-up. Abort asks the data source to abort printing.
 */
using System.Drawing;

using Zaltelio.Locales;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
	/// <summary>Displays wait text whilst a job sheet is printed.</summary>
	internal class PrintScreen : PopUp
	{
		private Label iLabel;
		private WaitControl iWaitControl;
		private TextButton iAbortButton;
		
		public PrintScreen() : base("PrintScreen", "PrintScreen.Title")
		{
			InitializeComponent();
		}
		
		public void OnPrintingComplete()
		{
			iWaitControl.Stop();
			
			Visible = false;
		}
		
		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			
			iWaitControl.Start();
		}
		
		#region Windows Form Designer generated code
		
		private void InitializeComponent()
		{
			Devices.ScreenLogistics logistics = Devices.Device.Current.ScreenLogistics;

			
			int buttonHeight = 90;
			float buttonFontSize = 28f;
			float labelFontSize = 26f;
			
			int waitControlSpacing = (logistics.IsPortrait) ? Width / 12 : Width / 4;
			int waitControlTop = Height * 5 / 11;
			int waitControlHeight = 25;
			
			if (logistics.IsPortrait)
			{
				buttonHeight = logistics.Height * 5 / 32;
				buttonFontSize = logistics.Height * 7 / 160;
				labelFontSize = logistics.Height / 24;
			}
			else
			{
				buttonHeight = (logistics.Height + 128) / 8;
				buttonFontSize = (logistics.Height + 128) / 20;
				labelFontSize = (logistics.Height + 128) / 22;
			}
			
			this.iLabel = new Label();
			this.iWaitControl = new WaitControl();
			this.iAbortButton = new TextButton();
			
			this.iWaitControl.SuspendLayout();
			
			int pad = logistics.ControlPadding;
			
			this.iLabel.Location = new Point(pad, pad);
			this.iLabel.Size = new Size(Width - 2 * pad, waitControlTop - 2 * pad);
			this.iLabel.Font = FontFactory.CreateFont(buttonFontSize, FontStyle.Regular);
			this.iLabel.Text = "PrintScreen.Label";
			this.iLabel.TextAlignment = Alignment.MiddleCentre;
			
			this.iWaitControl.Location = new Point(waitControlSpacing, waitControlTop);
			this.iWaitControl.Size = new Size(Width - waitControlSpacing * 2, waitControlHeight);
			this.iWaitControl.ChangeTime = 250;
			
			this.iAbortButton.Location = new Point(pad, Height - buttonHeight - pad);
			this.iAbortButton.Size = new Size(Width - 2 * pad, buttonHeight);
			this.iAbortButton.Font = FontFactory.CreateFont(labelFontSize, FontStyle.Regular);
			this.iAbortButton.Text = "PrintScreen.CancelButton";
			this.iAbortButton.FrameThickness = 1;
			this.iAbortButton.FillCentre = true;
			this.iAbortButton.CornerArcSize = 4;
			this.iAbortButton.ButtonClicked += this.AbortButtonClicked;
			
			this.Controls.Add(this.iLabel);
			this.Controls.Add(this.iWaitControl);
			this.Controls.Add(this.iAbortButton);
			
			this.iWaitControl.ResumeLayout();
		}
		
		#endregion
	
		#region Event Handlers
		
		private void AbortButtonClicked()
		{
			TaxiDataSource.Current.AbortPrinting();
		}

		#endregion
	}
}
