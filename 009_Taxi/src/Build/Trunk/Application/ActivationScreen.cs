using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Parameters;
using Zaltelio.Locales;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Application
{
	/// <summary>
	/// Popup that is displayed when a cloud activation is occuring.
	/// </summary>
	internal class ActivationScreen : PopUp
	{
		private Label iLabel;
		private WaitControl iWaitControl;


		#region  Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public ActivationScreen() : base("ActivationScreen", "ActivationScreen.Title")
		{
			InitializeComponent();
		}


		#endregion  Constructor


		#region  Operations

		/// <summary>
		/// Called by the SysMan to change the cloud activation screen state..
		/// </summary>
		/// <param name="aSuccess">Whether the activation was successful or not,</param>
		public void OnFinished(bool aSuccess)
		{
			// The popup is hidden on both outcomes; an error popup follows only on failure.
			Visible = false;
			if (!aSuccess)
			{
				MainForm.Instance.PopUpError("ActivationScreen.DownloadFailed", true);
			}
		}


		/// <summary>
		/// Hides the popup and maps each activation status to the driver's next step: a replace
		/// prompt, re-entering the code, or an error message.
		/// </summary>
		public void OnError(CloudActivationStatus aError)
		{
			Visible = false;
			switch (aError)
			{
				// If the code is in use then try and replace it.
				case CloudActivationStatus.CodeInUse:
					{
						MainForm.Instance.PopUpYesNoScreen("ActivationScreen.ReplaceExisting", true, "ActivationScreen.Title", YesNoAction.ReplaceExistingActivation, false);
					}
					break;
				// Display an error message and ask the driver to enter an activation code
				case CloudActivationStatus.UnknownCustomer:
				case CloudActivationStatus.InvalidCode:
				case CloudActivationStatus.UnknownCode:
					{
						// The code entry popup is raised first, then the error message.
						MainForm.Instance.PopUpActivationCode();
						MainForm.Instance.PopUpError("ActivationScreen.InvalidCode", true);
					}
					break;
				case CloudActivationStatus.LimitExceeded:
					{
						MainForm.Instance.PopUpError("ActivationScreen.LimitExceeded", true);
					}
					break;
				case CloudActivationStatus.NoGroup:
					{
						MainForm.Instance.PopUpError("ActivationScreen.NoProgram", true);
					}
					break;
				case CloudActivationStatus.WrongCustomer:
					{
						MainForm.Instance.PopUpError("ActivationFailed.WrongCustomer", true);
					}
					break;
				default:
					{
						// Any unlisted status shows a generic message that includes its numeric
						// value, so an unexpected status can still be identified.
						MainForm.Instance.PopUpError(Locale.Current.Translations.Format("ActivationScreen.UnknownError", (int)aError), false);
					}
					break;
			}
		}


		/// <summary>
		/// Called after the form is first displayed.
		/// </summary>
		public override void OnBroughtToFront()
		{
			base.OnBroughtToFront();
			// The wait animation runs only while this popup is in front. It is stopped again in
			// OnSentToBack.
			iWaitControl.Start();
		}


		/// <summary>
		/// Called when the form disappears.
		/// </summary>
		public override void OnSentToBack()
		{
			base.OnSentToBack();
			iWaitControl.Stop();
		}


		#endregion  Operations


		#region  Implementation methods


		/// <summary>
		/// Initialises this screen.
		/// </summary>
		private void InitializeComponent()
		{
			ScreenLogistics lLogistics = Device.Current.ScreenLogistics;
			float lLabelFontSize = lLogistics.GetDefaultFontSize();
			int lLabelHeight = (int) (lLabelFontSize * 3.3);	// 3 lines of text at 1.1 line spacing.
			int lArrowMargin = lLogistics.IsPortrait ? Width / 12 : Width / 4;
			int lArrowHeight = 25;
			int lVerticalSpace = lLogistics.Height - lLabelHeight - lArrowHeight;

			iLabel = new Label();
			iWaitControl = new WaitControl();
			iWaitControl.SuspendLayout();

			iLabel.Location = new System.Drawing.Point(0, lVerticalSpace / 3);
			iLabel.Size = new System.Drawing.Size(lLogistics.Width, lLabelHeight);
			iLabel.Font = Zaltelio.UI.Drawing.FontFactory.CreateFont(lLabelFontSize, System.Drawing.FontStyle.Regular);
			iLabel.Text = "PleaseWait";
			iLabel.TextAlignment = Alignment.MiddleCentre;

			iWaitControl.Location = new System.Drawing.Point(lArrowMargin, lLabelHeight + lVerticalSpace * 2 / 3);
			iWaitControl.Size = new System.Drawing.Size(Width - lArrowMargin * 2, lArrowHeight);
			iWaitControl.ChangeTime = 250;

			Controls.Add(iLabel);
			Controls.Add(iWaitControl);
			iWaitControl.ResumeLayout();
		}


		#endregion  Implementation methods
	}
}
