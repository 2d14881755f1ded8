/*
 * Pop-up that explains a configuration-security problem and offers Activate, Program and Restart
 * buttons. Each time it is brought to front, it maps the data source's current error to a
 * translation key for its label and marks itself as shown. Once shown, a later downloaded update
 * that leaves the program up to date latches activation as complete. That disables Activate and
 * makes the label read "restart required" from then on. The layout is sized from the screen height
 * and this pop-up's width and height.
 */
using System.Drawing;

using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Taxi.Application
{
	/// <summary>This pop-up is shown if there's a problem with the download generation, activation or program-up-to-date status.</summary>
	internal class ParametersProblemScreen : ManagedScreen
	{
		private Label iErrorLabel;
		
		private TextButton iActivateButton;
		private TextButton iProgramButton;
		private TextButton iRestartButton;
		
		/// <summary>
		/// Set on first display. Until then OnUpdateDownloaded does nothing.
		/// </summary>
		private bool iShown;
		private bool iActivationComplete;
		
		public ParametersProblemScreen() : base("ParametersProblemScreen", "ParametersProblemScreen.Title")
		{
			InitializeComponent();
		}
		
		public void OnUpdateDownloaded()
		{
			// Acts at most once, because iActivationComplete is never cleared here.
			if (iShown && !iActivationComplete &&
				DeviceSecurity.Current.ProgramUpToDate)
			{
				// An update has been downloaded and the program is now up-to-date,
				// so the Activate button is no longer needed.
				iActivationComplete = true;
				iActivateButton.Enabled = false;
			}
		}
		
		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			
			// After activation completes, the stored security error is ignored.
			iErrorLabel.Text = (iActivationComplete) ? "ConfigSecurity.RestartRequired" : GetErrorMessage(TaxiDataSource.Current.ConfigSecurityError);
			iErrorLabel.Invalidate();
			
			iShown = true;
		}

		
		#region Windows Form Designer generated code
		
		private void InitializeComponent()
		{
			Devices.ScreenLogistics logistics = Devices.Device.Current.ScreenLogistics;
			
			float buttonFontSize = 24f;
			float labelFontSize = 24f;
			
			if (logistics.IsPortrait)
			{
				buttonFontSize = logistics.Height * 9 / 160;
				labelFontSize = logistics.Height * 3 / 64;
			}
			else
			{
				buttonFontSize = logistics.Height / 14;
				labelFontSize = logistics.Height / 17;
			}
			
			this.iErrorLabel = new Zaltelio.UI.Controls.Label();
			this.iActivateButton = new TextButton();
			this.iProgramButton = new TextButton();
			this.iRestartButton = new TextButton();
			
			int pad = logistics.ControlPadding;
			
			int buttonsTop = Height * 8 / 11;
			
			int w = Width * 7 / 24;
			int h = Height * 2 / 11;
			int wrem = Width / 32;
			
			// This is the message that the user sees.
			this.iErrorLabel.AnchorTo = Control.Anchor.Top | Control.Anchor.Left | Control.Anchor.Right;
			this.iErrorLabel.Location = new Point(pad, pad);
			this.iErrorLabel.Size = new Size(Width - 2 * pad, buttonsTop - 2 * pad);
			this.iErrorLabel.Font = FontFactory.CreateFont(buttonFontSize, FontStyle.Regular);
			this.iErrorLabel.TextAlignment = Alignment.MiddleCentre;
			this.iErrorLabel.SingleLine = false;
			
			// Activate button: pops up the activation code entry.
			this.iActivateButton.Text = "ParametersProblemScreen.ActivateButton";
			this.iActivateButton.Location = new Point(wrem, buttonsTop);
			this.iActivateButton.Size = new Size(w, h);
			this.iActivateButton.FrameThickness = 1;
			this.iActivateButton.CornerArcSize = 8;
			this.iActivateButton.FillCentre = true;
			this.iActivateButton.Font = FontFactory.CreateFont(labelFontSize, FontStyle.Regular);
			this.iActivateButton.ButtonClicked += this.OnActivateButtonClicked;
			
			this.iProgramButton.Text = "ParametersProblemScreen.ProgramButton";
			this.iProgramButton.Location = new Point(wrem * 2 + w, buttonsTop);
			this.iProgramButton.Size = new Size(w, h);
			this.iProgramButton.FrameThickness = 1;
			this.iProgramButton.CornerArcSize = 8;
			this.iProgramButton.FillCentre = true;
			this.iProgramButton.Font = FontFactory.CreateFont(labelFontSize, FontStyle.Regular);
			this.iProgramButton.ButtonClicked += this.OnProgramButtonClicked;
			
			// Restart button: shuts down the device.
			this.iRestartButton.Text = "ParametersProblemScreen.RestartButton";
			this.iRestartButton.Location = new Point(Width - w - wrem, buttonsTop);
			this.iRestartButton.Size = new Size(w, h);
			this.iRestartButton.FrameThickness = 1;
			this.iRestartButton.CornerArcSize = 8;
			this.iRestartButton.FillCentre = true;
			this.iRestartButton.Font = FontFactory.CreateFont(labelFontSize, FontStyle.Regular);
			this.iRestartButton.ButtonClicked += this.OnRestartButtonClicked;
			
			this.Controls.Add(this.iErrorLabel);
			this.Controls.Add(this.iActivateButton);
			this.Controls.Add(this.iProgramButton);
			this.Controls.Add(this.iRestartButton);
		}
		
		#endregion
		
		private string GetErrorMessage(ConfigSecurityError aError)
		{
			switch (aError)
			{
				case ConfigSecurityError.DeviceNotProgrammed:
					return "ConfigSecurity.DeviceNotProgrammed";
				
				case ConfigSecurityError.NotIntendedDevice:
					return "ConfigSecurity.NotIntendedDevice";
				
				case ConfigSecurityError.ProgramModified:
					return "ConfigSecurity.ProgramModified";
				
				case ConfigSecurityError.UnexpectedException:
					return "ConfigSecurity.UnexpectedException";
				
				// No error also maps to the restart message. Values not listed return an empty
				// string.
				case ConfigSecurityError.None:
					return "ConfigSecurity.RestartRequired";
				
				case ConfigSecurityError.ActivationError:
					return "ConfigSecurity.ActivationError";
				
				default:
					return string.Empty;
			}
		}
		
		private void OnActivateButtonClicked()
		{
			MainForm.Instance.PopUpActivationCode();
		}
		
		private void OnProgramButtonClicked()
		{
			TaxiDataSource.Current.MdtProgram();
		}

		private void OnRestartButtonClicked()
		{
			TaxiDataSource.Current.ShutDown(true);
		}
	}
}
