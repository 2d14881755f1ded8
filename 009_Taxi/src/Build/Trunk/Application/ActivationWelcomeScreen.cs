using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.Data;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Screen that is displayed the first time you enter the sign-in screen if ActivationMode is set to True.
	/// </summary>
	internal class ActivationWelcomeScreen : ManagedScreen
	{
		private Label iLabel;
		private TextButton iButton;
		private ImageControl iLogo;
		/// <summary>
		/// Set on first display, so a download finishing before the driver has seen the screen does
		/// not change it.
		/// </summary>
		private bool iShown;
		/// <summary>
		/// Once set, the OK button restarts the program instead of asking for an activation code.
		/// </summary>
		private bool iActivationComplete;


		#region  Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public ActivationWelcomeScreen() : base("ActivationWelcomeScreen", "ActivationWelcomeScreen.Title")
		{
			InitializeComponent();
		}


		#endregion  Constructor


		#region  Operations


		/// <summary>
		/// Called by the SysMan when it can detect that the update has been downloaded.
		/// </summary>
		public void OnUpdateDownloaded()
		{
			// If this screen has been displayed to the driver and this hasn't already happened then change it.
			if (iShown && !iActivationComplete && DeviceSecurity.Current.ProgramUpToDate)
			{
				iActivationComplete = true;
				iLabel.Text = "ActivationWelcomeScreen.Restart";
				// The new text is a translation key, unlike the welcome text, which is translated
				// up front. Translation must therefore be switched back on.
				iLabel.TranslateText = true;
				iLabel.Invalidate();
			}
		}


		#endregion  Operations


		#region  Event Handlers

		/// <summary>
		/// Called after the form is first displayed.
		/// </summary>
		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			iShown = true;
		}


		/// <summary>
		/// Called to initialise this screen.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics lLogistics = Device.Current.ScreenLogistics;
			float lFontSize = lLogistics.Height / 24.0f; // for this particular screen I want to limit within a picture size
			int padding = lLogistics.ControlPadding;

			int lButtonWidth = (Width * 5) / 12;
			int lButtonHeight = lLogistics.Height / 10;
			int lLogoHeight = lLogistics.Height * 10 / 34; //height of the bottom image
			if(lLogistics.IsPortrait)
			{
				lFontSize = lLogistics.Height / 30.0f;
				lLogoHeight = lLogistics.Height / 4;				
			}
			int lTopSpace = Height - lLogoHeight - lButtonHeight - 2*padding;

			iLabel = new Label();
			iButton = new TextButton();
			iLogo = new ImageControl();

			iLabel.Location = new System.Drawing.Point(padding, padding);
			iLabel.Size = new System.Drawing.Size(Width - 2*padding, lTopSpace - 2*padding);
			iLabel.Font = Zaltelio.UI.Drawing.FontFactory.CreateFont(lFontSize, System.Drawing.FontStyle.Regular);
			iLabel.TextAlignment = Alignment.MiddleCentre;
			iLabel.WrappingMode = Wrapping.WordWrap;
			iLabel.SingleLine = false;
			// for now until we can localise locale at application level not UI.
			iLabel.Text = Locale.Current.Translations["ActivationWelcomeScreen.Welcome"] + "\n\n" + Locale.Current.Translations["ActivationWelcomeScreen.Welcome2"];
			iLabel.TranslateText =  false;

			iButton.Location = new System.Drawing.Point((Width-lButtonWidth)/2, lTopSpace);
			iButton.Size = new System.Drawing.Size(lButtonWidth, lButtonHeight);
			iButton.Text = "OkButton";
			iButton.FrameThickness = 1;
			iButton.CornerArcSize = 8;
			iButton.FillCentre = true;
			iButton.Font = Zaltelio.UI.Drawing.FontFactory.CreateFont(lFontSize, System.Drawing.FontStyle.Regular);
			iButton.ButtonClicked += new TextButton.OnButtonClickedDelegate(OnButtonClicked);

			iLogo.Location = new System.Drawing.Point(0, Height - lLogoHeight);
			iLogo.Size = new System.Drawing.Size(Width,lLogoHeight);
			iLogo.ImageAlignment = Alignment.MiddleCentre;
			iLogo.Image = "SplashScreen.ZaltelioImage";
			
			Controls.Add(iLabel);
			Controls.Add(iButton);
			Controls.Add(iLogo);
		}


		/// <summary>
		/// Called when the ok button is clicked.
		/// </summary>
		private void OnButtonClicked()
		{
			// After activation, OK restarts the program; before it, OK asks for a code.
			if (iActivationComplete)
			{
				// Need to restart before we go back to the login screen...
				TaxiDataSource.Current.ShutDown(true);
			}
			else
			{
				// If this screen hasn't downloaded an activation code yet then ask the driver to enter one.
				MainForm.Instance.PopUpActivationCode();
			}
		}

		#endregion  Event Handlers
	}
}
