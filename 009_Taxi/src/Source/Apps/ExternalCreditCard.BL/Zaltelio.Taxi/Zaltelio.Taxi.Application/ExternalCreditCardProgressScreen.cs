namespace Zaltelio.Taxi.Application
{
    using System.Drawing;
    using Zaltelio.Devices;
    using Zaltelio.UI.Controls;
    using Zaltelio.UI.Drawing;
    using static Zaltelio.UI.Drawing.Painting;

    /// <summary>
    /// An externa credit card progress screen.
    /// </summary>
    internal class ExternalCreditCardProgressScreen : PopUp
    {
        /// <summary>
        /// The first line of the transaction progress state label.
        /// </summary>
        private Label iLabelLine1;

        /// <summary>
        /// The second line of the transaction progress state label.
        /// </summary>
        private Label iLabelLine2;

        /// <summary>
        /// The plane wait control.
        /// </summary>
        private WaitControl iWaitControl;

        /// <summary>
        /// Initialises a new instance of the ExternalCreditCardProgressScreen class.
        /// </summary>
        public ExternalCreditCardProgressScreen()
            : base("ExternalCreditCardProgressScreen", "ExternalCreditCardProgressScreen.Title")
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A callback method from the AppMain's data received handler.
        /// Indicates that the Transaction service has responded.
        /// </summary>
        public void OnTransactionComplete()
        {
            this.iWaitControl.Stop();
            // Unlike the sync screen, this popup hides as soon as the transaction completes,
            // without waiting for a tap.
            Visible = false;

            // Restores the default translated text, because OnProgressMessage may have left raw
            // untranslated text and translation switched off.
            this.iLabelLine2.TranslateText = true;
            this.iLabelLine2.Text = "ExternalCreditCardProgressScreen.Label2";
        }

        /// <summary>
        /// A progress message from the driver app's AutoRun method.
        /// </summary>
        public void OnProgressMessage(string aText, bool aTranslate)
        {
            // Set together with the text, so a given message is treated as a resource key only
            // when aTranslate is true.
            this.iLabelLine2.TranslateText = aTranslate;
            this.iLabelLine2.Text = aText;
            this.iLabelLine2.Invalidate();
        }

        /// <summary>
        /// Start the wait control animation.
        /// </summary>
        public override void OnBroughtToFront()
        {
            base.OnBroughtToFront();

            // The animation restarts every time the popup comes to the front;
            // OnTransactionComplete stops it.
            this.iWaitControl.Start();
        }

        /// <summary>
        /// Set up the screen layout.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics screen = Device.Current.ScreenLogistics;
            float font1Height = 24;
            float font2Height = 18;
            int font2Spacing = 90;
            int border = screen.ControlPadding;
            int xOffset = screen.IsPortrait ? Width / 12 : Width / 4;
            int height = 25;

            switch (screen.GetScreenSize())
            {
                case ScreenSize.XGA:
                case ScreenSize.SVGA:
                    font1Height = 18;
                    font2Height = 14;
                    font2Spacing = 50;
                    break;
            }

            this.iLabelLine1 = new Label();
            this.iLabelLine2 = new Label();
            this.iWaitControl = new WaitControl();
            this.iWaitControl.SuspendLayout();

            int yOffset = Height * 8 / 11;
            int yLine1 = (yOffset / 2) - border - font2Spacing;

            // First line of status text.
            this.iLabelLine1.Location = new Point(border, yLine1);
            this.iLabelLine1.Size = new Size(Width - (border * 2), font2Spacing);
            this.iLabelLine1.Font = FontFactory.CreateFont(font1Height, FontStyle.Regular);
            this.iLabelLine1.Text = "ExternalCreditCardProgressScreen.Label1";
            this.iLabelLine1.TextAlignment = Alignment.Centre;
            this.iLabelLine1.WrappingMode = Wrapping.WrapWords;

            // Second line of status text.
            this.iLabelLine2.Location = new Point(border, yLine1 + font2Spacing + border);
            this.iLabelLine2.Size = new Size(Width - (border * 2), font2Spacing);
            this.iLabelLine2.Font = FontFactory.CreateFont(font2Height, FontStyle.Regular);
            this.iLabelLine2.Text = "ExternalCreditCardProgressScreen.Label2";
            this.iLabelLine2.TextAlignment = Alignment.Centre;
            this.iLabelLine2.WrappingMode = Wrapping.WrapWords;

            // Plane wait control.
            this.iWaitControl.Location = new Point(xOffset, yOffset);
            this.iWaitControl.Size = new Size(Width - (xOffset * 2), height);
            this.iWaitControl.ChangeTime = 250;

            // Add standard labels to screen.
            Controls.Add(this.iLabelLine1);
            Controls.Add(this.iLabelLine2);
            Controls.Add(this.iWaitControl);

            // Resume layout.
            this.iWaitControl.ResumeLayout();
        }
    }
}
