using System.Drawing;

using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

using Zaltelio.Parameters;
using Zaltelio.Devices;

using Zaltelio.Taxi.UI.Controls;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Fare;


namespace Zaltelio.Taxi.Application
{
    /// <summary>
    /// Presents a screen for collecting a signature from a passenger.
    /// </summary>
    internal class SignatureScreen
        : PopUp
    {
        private Zaltelio.Taxi.UI.Controls.SignatureCanvas iCanvas;
        private GraphicButton iOkButton;
        private GraphicButton iCancelButton;


        /// <summary>
        /// Initialises a new instance of the SignatureScreen class.
        /// </summary>
        public SignatureScreen()
            : base("SignatureScreen", "WindowHierarchy.Signature")
        {
            InitializeComponent();
        }


        /// <summary>
        /// Called when the screen is entered.
        /// </summary>
        public override void OnEnterScreen()
        {
            // Base entry logic runs first; each visit then starts blank, so strokes from an
            // earlier visit are never stored with this job.
            base.OnEnterScreen();

            //  clear any previous signature
            iCanvas.Clear();
        }

        
        /// <summary>
        /// Sets up the user interface.
        /// </summary>
        private void InitializeComponent()
        {
            //  establish best use of the space available
            ScreenLogistics aScreen = Device.Current.ScreenLogistics;
            Rectangle aRect = new Rectangle(0, 0, Width, Height);
            int aRounding = 8;
            {
                iCanvas = new SignatureCanvas();
                iOkButton = new GraphicButton();
                iCancelButton = new GraphicButton();
            }

            if (aScreen.IsPortrait)
            {
                int aBtnWidth = Width / 2;
                int aBtnHeight = aScreen.BottomBarHeight;
                aRounding = 0;
                aRect.Height -= aBtnHeight;
                aRect.Inflate(0, -5);
                iOkButton.Bounds = new Rectangle(0, Height - aBtnHeight, aBtnWidth, aBtnHeight);
                iCancelButton.Bounds = new Rectangle(aBtnWidth, Height - aBtnHeight, aBtnWidth, aBtnHeight);
            }
            else
            {
                //  Landscape
                int aPadding = aScreen.ControlPadding;
                int aBtnWidth = aScreen.SideBarWidth;
                int aBtnHeight = (Height - 3*aPadding)/2;
                aRect.X += aBtnWidth + aPadding;
                aRect.Width -= aBtnWidth + aPadding;
                aRect.Inflate(-aPadding, -aPadding);
                iOkButton.Bounds = new Rectangle(aPadding, aPadding, aBtnWidth, aBtnHeight);
                iCancelButton.Bounds = new Rectangle(aPadding, aBtnHeight + 2*aPadding, aBtnWidth, aBtnHeight);
            }

            //  set up the canvas
            iCanvas.Bounds = aRect;
            iCanvas.FrameThickness = 1;
            iCanvas.CornerArcSize = aScreen.IsPortrait ? 0 : 4;

            //  set up the OK button
            iOkButton.Theme = "LargeOkButton";
            iOkButton.FrameThickness = 1;
            iOkButton.CornerArcSize = aRounding;
            iOkButton.FillCentre = true;
            iOkButton.ButtonClicked += new OnButtonClickedDelegate(OnOkButtonClicked);

            //  set up the Cancel button
            iCancelButton.Theme = "LargeCancelButton";
            iCancelButton.FrameThickness = 1;
            iCancelButton.CornerArcSize = aRounding;
            iCancelButton.FillCentre = true;
            iCancelButton.ButtonClicked += new OnButtonClickedDelegate(OnCancelButtonClicked);

            //  associate components with child
            Controls.Add(iCanvas);
            Controls.Add(iOkButton);
            Controls.Add(iCancelButton);
        }


        /// <summary>
        /// Called when the OK button is clicked. Stores the new signature record.
        /// </summary>
        private void OnOkButtonClicked()
        {
            //  retrieve the current job details
            JobDataRow aJob = TaxiDataSource.Current.JobHistory.CurrentJob;
            // With no current job there is nothing to attach the signature to, so nothing is
            // stored, but the window still closes.
            if (aJob != null)
            {
                //  create a new signature record and store it
                SignatureRecord aSignature =
                    new SignatureRecord(
                        Configuration.Current.Identity.MdtId,
                        aJob.JobNumber,
                        iCanvas.GetData());

                // The record ties the captured canvas data to this terminal's MDT id and the
                // current job number.
                TaxiDataSource.Current.FareInformation.SetSignature(aSignature);
            }
            
            //  close the window
            OnCancelButtonClicked();
        }
    }
}
