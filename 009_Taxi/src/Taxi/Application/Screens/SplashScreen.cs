/*
 * Shows the start-up splash with the version, terminal id, a status line and a disclaimer, and
 * closes itself once start-up is done and the disclaimer is accepted. Other threads report
 * progress through CurrentAction and SetTerminalId, which hand the work to the UI thread before
 * touching any label. A UI timer created in the constructor polls two flags. SetReadyToClose sets
 * one of them and can also set the acceptance flag. The Accept button sets the other. Only when
 * both are set does a tick stop the timer and close the window.
 */
using System;
using System.Drawing;

using Zaltelio.Devices;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

using Zaltelio.Taxi.Data;

using Zaltelio.Versioning;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Shows start-up progress and a disclaimer that must be accepted before the screen closes.
	/// </summary>
	public class SplashScreen : Window
	{
		#region Member Data
		private Label iVersionLabel;
		private Label iTerminalIdLabel;
		
		private ImageControl iZaltelioLogo;
		private Label iActionLabel;

		private Label iWarningLabel;
		private Label iWarningInfoLabel;

		private Label iRememberLabel;
		private Label iRememberInfoLabel;

		private GraphicButton iAcceptButton;

		private ZaltelioTimer iCloseTimer;

		private bool iAccepted;
		private bool iReadyToClose;
		#endregion

		#region Constructors
		public SplashScreen()
		{
			// The timer runs from construction onwards, so the order in which SetReadyToClose and
			// the Accept click happen does not matter; the window closes on the first tick after
			// both have happened.
			iCloseTimer = OpSystem.Current.CreateUiTimer
				(new EventHandler(CloseTimer_Tick), 100 );
			iCloseTimer.Enabled = true;

			iAccepted = false;
			iReadyToClose = false;


			InitializeComponent();

			iVersionLabel.Text = "Ver " + VersionUtility.GetVersionString();
			
			Invalidate();
		}
		#endregion
		
		#region Properties
		public string CurrentAction
		{
			set { CurrentActionChanged(value); }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Label controls language should have been set, but now we can set the terminal id.
		/// </summary>
		public void SetTerminalId(UInt16 aMdtId)
		{
			// Callers may be on a worker thread; the call is posted back to the UI thread with the
			// same argument, and only that second call reaches the else branch.
			if (IsInvokeRequired())
			{
				SetTerminalIdDelegate aHandler = new SetTerminalIdDelegate(SetTerminalId);
				DoInvoke(aHandler, new object[] { aMdtId });
			}
			else
			{
				if (iTerminalIdLabel != null)
				{
					iTerminalIdLabel.Text = aMdtId.ToString();

					iTerminalIdLabel.Refresh();
				}
			}
		}

		public void SetReadyToClose(bool aSkipDisclaimer )
		{
			if( aSkipDisclaimer )
			{
				iAccepted	= true;
			}

			// Unless the disclaimer was skipped or already accepted, the status line asks the user
			// to accept, and closing waits for the button.
			if( iAccepted == false )
			{
				CurrentActionChanged("SplashScreen.AcceptDisclaimer");
			}

			iReadyToClose = true;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// In portrait the logo, action line, warning and remember blocks are stacked. In landscape
		/// the headers sit in a left column, the bodies in a middle column starting at a quarter of
		/// the width, and the accept button in the right strip from WarningInfoLeft +
		/// WarningInfoWidth. For example, a width of 320 gives 80 + 186 = 266.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics aScreen = Device.Current.ScreenLogistics;
			int aScreenWidth = aScreen.Width;
			int aScreenHeight = aScreen.Height;
			bool aPortrait = aScreen.IsPortrait;

			int aPadding = aScreen.ControlPadding;

			float aSmallLineSize = aScreenHeight * 3 / 80F;
			float aCommonLineSize = aScreenHeight / 32F;
			float aLargeLineSize = aCommonLineSize;

			int aLabelHeight = aPortrait ? aScreenHeight / 16 : aScreenHeight / 12;

			int aShadow = aPortrait ? 0 : 5;
			
			int aLogoHeight = aScreenHeight * 3 / 16;
			int aActionHeight = aScreenHeight * 5 / 64;

			int aWarningWidth = aScreenWidth - (aPadding * 2);
			int aWarningHeight = (aScreenHeight * 9) / 160;
			
			int aWarningInfoLeft = aPadding;
			int aWarningInfoTop = aWarningHeight;
			
			int aWarningInfoWidth = aScreenWidth - (aPadding * 2);
			int aWarningInfoHeight = aScreenHeight / 8;

			int aAcceptLeft = 0;
			int aInfoTop = ((aLogoHeight + aActionHeight) + (5 * aPadding) + (2*(aWarningHeight + aWarningInfoHeight)));

			if(!aPortrait)
			{
				aSmallLineSize = ( aScreenHeight + 40 ) / 26F; 
				aCommonLineSize = ( aScreenHeight - 12 ) / 26F;
				aLargeLineSize = aSmallLineSize;

				aActionHeight = aScreenHeight * 15 / 136;

				aWarningInfoLeft = aScreenWidth / 4;
				aWarningInfoTop = 0;
				aWarningInfoWidth = aScreenWidth * 7 / 12; 
				aWarningInfoHeight = aScreenHeight / 5;

				aWarningWidth = aWarningInfoLeft - (aPadding * 3);
				aWarningHeight = aWarningInfoHeight;

				aAcceptLeft = aWarningInfoLeft + aWarningInfoWidth;
				aInfoTop = aScreenHeight - aLabelHeight - (aScreenWidth - aAcceptLeft);

				aLogoHeight = aScreenHeight - aLabelHeight - aActionHeight - (5 * aPadding) - (2 * aWarningInfoHeight);
			}
			//
			// Version label
			//
			iVersionLabel = new Label();
			iTerminalIdLabel = new Label();
			iVersionLabel.Theme = "SplashScreen.VersionLabel";
			iVersionLabel.Location = new Point(0, aScreenHeight - aLabelHeight);
			iVersionLabel.Size = new Size(aScreenWidth / 2, aLabelHeight);
			iVersionLabel.Font = FontFactory.CreateFont(aCommonLineSize, FontStyle.Regular);
			iVersionLabel.TextAlignment = Alignment.MiddleLeft;

			iVersionLabel.Margin = 3;
			iVersionLabel.FillCentre = true;
			iVersionLabel.TranslateText = false;

			//
			// MDT ID label
			//
			iTerminalIdLabel.Theme = "SplashScreen.VersionLabel";
			iTerminalIdLabel.Location = new Point(aScreenWidth / 2, aScreenHeight - aLabelHeight);
			iTerminalIdLabel.Size = new Size(aScreenWidth / 2,
			                                 aLabelHeight);
			iTerminalIdLabel.Font = FontFactory.CreateFont(aCommonLineSize, FontStyle.Regular);
			iTerminalIdLabel.TextAlignment = Alignment.MiddleRight;

			iTerminalIdLabel.Margin = 3;
			iTerminalIdLabel.FillCentre = true;
			iTerminalIdLabel.TranslateText = false;			
			
			

			// Zaltelio logo
			iZaltelioLogo = new ImageControl();
			iZaltelioLogo.Location = new Point(0, aPadding);
			iZaltelioLogo.Size = new Size(aScreenWidth, aLogoHeight*4/3);
			iZaltelioLogo.ImageAlignment = Alignment.MiddleCenter;
			
			iZaltelioLogo.Image = "SplashScreen.ZaltelioImage";
			
			//
			// Action header
			//
			iActionLabel = new Label();
			iActionLabel.Theme = "SplashScreen.ActionLabel";
			iActionLabel.Location = new Point(0, (aLogoHeight+(2*aPadding)));
			iActionLabel.Size = new Size(aScreenWidth, aActionHeight);
			iActionLabel.Font = FontFactory.CreateFont(aLargeLineSize, FontStyle.Regular);
			iActionLabel.TextAlignment = Alignment.MiddleCenter;

			iActionLabel.Margin = aShadow;
			iActionLabel.FillCentre = true;
			iActionLabel.Text = "SplashScreen.PleaseWait";
			
			
			//
			// Warning Header
			//
			iWarningLabel = new Label();
			iWarningLabel.Theme = "SplashScreen.WarningLabel";
			iWarningLabel.Location = new Point(aPadding, iActionLabel.Bottom + 2*aPadding);
			iWarningLabel.Size = new Size(aWarningWidth, aWarningHeight);
			iWarningLabel.Font = FontFactory.CreateFont(aSmallLineSize, FontStyle.Regular);
			iWarningLabel.TextAlignment = Alignment.TopLeft;

			iWarningLabel.Margin = aShadow;
			iWarningLabel.FillCentre = true;
			iWarningLabel.Text = "SplashScreen.Warning";
			iWarningLabel.WrappingMode = Wrapping.AllowMidWordWrap;
			//
			// Warning Body
			//
			iWarningInfoLabel = new Label();
			iWarningInfoLabel.Theme = "SplashScreen.WarningInfoLabel";
			iWarningInfoLabel.Location = new Point(aWarningInfoLeft, iWarningLabel.Top + aWarningInfoTop);
			iWarningInfoLabel.Size = new Size(aWarningInfoWidth, aWarningInfoHeight);
			iWarningInfoLabel.Font = FontFactory.CreateFont(aLargeLineSize, FontStyle.Regular);
			iWarningInfoLabel.TextAlignment = Alignment.TopLeft;

			iWarningInfoLabel.Margin = aShadow;
			iWarningInfoLabel.FillCentre = true;
			iWarningInfoLabel.SingleLine = false;
			iWarningInfoLabel.Text = "SplashScreen.WarningInfo";
			iWarningInfoLabel.WrappingMode = Wrapping.AllowMidWordWrap;
			
			//
			// Remember header
			//
			iRememberLabel = new Label();
			iRememberLabel.Theme = "SplashScreen.RememberLabel";
			iRememberLabel.Location = new Point(aPadding, iWarningInfoLabel.Bottom + aPadding);
			iRememberLabel.Size = new Size(aWarningWidth, aWarningHeight);
			iRememberLabel.Font = FontFactory.CreateFont(aSmallLineSize, FontStyle.Regular);
			iRememberLabel.TextAlignment = Alignment.TopLeft;

			iRememberLabel.Margin = aShadow;
			iRememberLabel.FillCentre = true;
			iRememberLabel.Text = "SplashScreen.Remember";
			iRememberLabel.WrappingMode = Wrapping.AllowMidWordWrap;
			//
			// Remember details
			//
			iRememberInfoLabel = new Label();
			iRememberInfoLabel.Theme = "SplashScreen.RememberInfoLabel";
			iRememberInfoLabel.Location = new Point(aWarningInfoLeft, iRememberLabel.Top + aWarningInfoTop);
			iRememberInfoLabel.Size = new Size(aWarningInfoWidth, aWarningInfoHeight);
			iRememberInfoLabel.Font = FontFactory.CreateFont(aLargeLineSize, FontStyle.Regular);
			iRememberInfoLabel.TextAlignment = Alignment.TopLeft;

			iRememberInfoLabel.Margin = aShadow;
			iRememberInfoLabel.FillCentre = true;
			iRememberInfoLabel.SingleLine = false;
			iRememberInfoLabel.Text = "SplashScreen.RememberInfo";
			iRememberInfoLabel.WrappingMode = Wrapping.AllowMidWordWrap;

			//
			// Accept Button
			//
			iAcceptButton = new GraphicButton();
			iAcceptButton.Theme = "SplashScreen.AcceptButton";
			iAcceptButton.Location = new Point( aAcceptLeft,  aInfoTop);
			iAcceptButton.Size = new Size( aScreenWidth - aAcceptLeft, (aScreenHeight - aLabelHeight) - aInfoTop );
			iAcceptButton.FrameThickness = 0;
			iAcceptButton.CornerArcSize = 0;
			iAcceptButton.FillCentre = false;
			iAcceptButton.ButtonClicked += new OnButtonClickedDelegate(acceptButton_ButtonClicked);
			
			//
			// Child The Components.
			//
			Controls.Add(iVersionLabel);
			Controls.Add(iTerminalIdLabel);
			Controls.Add(iZaltelioLogo);
			
			Controls.Add(iActionLabel);
			
			Controls.Add(iWarningLabel);
			Controls.Add(iWarningInfoLabel);
			
			Controls.Add(iRememberLabel);
			Controls.Add(iRememberInfoLabel);
			
			Controls.Add(iAcceptButton);
		}
		#endregion

		#region Event Handlers
		private void CurrentActionChanged(String aAction)
		{
			if (IsInvokeRequired())
			{
				CurrentActionChangedDelegate aHandler = new CurrentActionChangedDelegate(CurrentActionChanged);
				DoInvoke(aHandler, new object[] { aAction });
			}
			else
			{
				iActionLabel.Text = aAction;
				iActionLabel.Invalidate();
			}
		}

		private void acceptButton_ButtonClicked()
		{
			iAccepted = true;
			iAcceptButton.Theme = "SplashScreen.WaitIcon";
			iAcceptButton.Invalidate();
		}
		
		private void CloseTimer_Tick(object aSender, EventArgs aArgs)
		{
			if( iReadyToClose && iAccepted )
			{
				iCloseTimer.Enabled = false;
				Close();
			}
		}
		#endregion

		#region Delegates
		private delegate void CurrentActionChangedDelegate(String aAction);
		private delegate void SetTerminalIdDelegate(UInt16 aMdtId);
		#endregion
	}
}
