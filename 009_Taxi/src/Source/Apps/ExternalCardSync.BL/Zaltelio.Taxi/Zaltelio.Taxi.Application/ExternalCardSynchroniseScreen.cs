namespace Zaltelio.Taxi.Application
{
    using System.Drawing;
    using Zaltelio.Devices;
    using Zaltelio.UI.Controls;
    using Zaltelio.UI.Drawing;
    using static Zaltelio.UI.Drawing.Painting;

    /// <summary>
    /// An externa credit card synchronisation progress screen.
    /// </summary>
    internal class ExternalCardSynchroniseScreen : PopUp
    {
        /// <summary>
        /// The label which shows progress state.
        /// </summary>
        private Label iLabel;

        /// <summary>
        /// The plane wait control.
        /// </summary>
        private WaitControl iWaitControl;

        /// <summary>
        /// Indicates that the transaction is complete and the screen is ready to close.
        /// </summary>
        private bool iReady;

        /// <summary>
        /// Initialises a new instance of the ExternalCardSynchroniseScreen class.
        /// </summary>
        public ExternalCardSynchroniseScreen()
            : base("ExternalCardSynchroniseScreen", "ExternalCardSynchroniseScreen.Title")
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// A callback method from the AppMain's data received handler.
        /// Indicates that the Transaction service has responded.
        /// Determins the result of the transaction and resources the appropriate message.
        /// </summary>
        public void OnSendComplete(bool aSuccess)
        {
            // The animation stops before the result text is shown.
            this.iWaitControl.Stop();

            this.iLabel.Text = aSuccess ?
                "ExternalCardSynchroniseScreen.Succeeded" :
                "ExternalCardSynchroniseScreen.Failed";

            // Repaints at once so the result replaces the please-wait text.
            this.iLabel.Invalidate();

            // Set last, so a tap only closes the popup once the result is on screen.
            this.iReady = true;
        }

        /// <summary>
        /// Called when the screen has been displayed.
        /// </summary>
        public override void OnEnterScreen()
        {
            base.OnEnterScreen();

            // Reset on every entry because the same instance can be shown again after an earlier
            // result.
            this.iLabel.Text = "ExternalCardSynchroniseScreen.PleaseWait";
            this.iWaitControl.Start();
            // Until OnSendComplete runs, taps are passed to the base popup but do not close it.
            this.iReady = false;
        }

        /// <summary>
        /// Overrides PopUp. Close the form when the transaction has ended.
        /// </summary>
        protected override void OnLeftMouseDown(int x, int y)
        {
            base.OnLeftMouseDown(x, y);

            if (this.iReady)
            {
                // Hiding the popup is how it closes.
                this.Visible = false;
            }
        }

        /// <summary>
        /// Set up the screen layout.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics screen = Device.Current.ScreenLogistics;
            float mainFontHeight = 20;
            int spacing = 90;
            int border = screen.ControlPadding;
            int xOffset = screen.IsPortrait ? Width / 12 : Width / 4;
            int yOffset = Height * 2 / 3;
            int height = 25;

            switch (screen.GetScreenSize())
            {
                case ScreenSize.XGA:
                case ScreenSize.SVGA:
                    mainFontHeight = 16;
                    spacing = 50;
                    break;
            }

            this.iLabel = new Label();
            this.iWaitControl = new WaitControl();
            this.iWaitControl.SuspendLayout();

            // Status text.
            this.iLabel.Location = new Point(border, (yOffset - spacing) / 2);
            this.iLabel.Size = new Size(Width - (border * 2), spacing);
            this.iLabel.Font = FontFactory.CreateFont(mainFontHeight, FontStyle.Regular);
            this.iLabel.TextAlignment = Alignment.Centre;
            this.iLabel.WrappingMode = Wrapping.WrapWords;

            // Plane wait control.
            this.iWaitControl.Location = new Point(xOffset, yOffset);
            this.iWaitControl.Size = new Size(Width - (xOffset * 2), height);
            this.iWaitControl.ChangeTime = 250;

            // Add standard labels to screen.
            Controls.Add(this.iLabel);
            Controls.Add(this.iWaitControl);

            // Resume layout.
            this.iWaitControl.ResumeLayout();
        }
    }
}
