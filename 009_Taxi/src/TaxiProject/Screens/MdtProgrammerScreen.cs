/*
 * Shows the progress of a program download to the terminal over a chosen interface. SetProgrammer
 * builds the programmer for the requested method, records a translated interface name, attaches
 * the started, failed and complete handlers, and starts it. OnEnterScreen then writes the
 * interface name and a waiting message into the info panel. The programmer's events may arrive off
 * the UI thread, so each handler re-invokes itself through Window.Synchroniser and updates the
 * panel with SetInfo. On completion the program is saved and a sound is played. Cancel stops the
 * programmer and goes back.
 */
using System.Drawing;

using Zaltelio.Core;
using Zaltelio.Core.Sound;

using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Parameters;

using Zaltelio.UI.Controls;
using static Zaltelio.UI.Drawing.Painting;
using Zaltelio.OperatingSystems;
using Zaltelio.Locales;

using Zaltelio.Taxi.UI.CommonScreens;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Application
{
    class MdtProgrammerScreen : BaseTaxiScreen
    {
        #region Member Variables
        private Programmer iProgrammer = null;
        private string iInterfaceName = null;

        private ScrollingTextPanel iInfoLabel = null;
        #endregion

        #region Construction
        /// <summary>
        /// Constructor.
        /// </summary>
        public MdtProgrammerScreen()
            : base("MdtProgrammerScreen", "MdtProgrammerScreen.Title")
        {
            BaseInitialise(false);
        }

        public void SetProgrammer(Device.ProgramMethod aProgrammer)
        {
            // The File case sets only the programmer and leaves iInterfaceName unchanged. Any
            // method not listed here leaves both fields as they were.
            switch (aProgrammer)
            {
                case Device.ProgramMethod.Serial:
                    iProgrammer = new SerialProgrammer(Device.Current.ProgrammingPort, Device.Current.ProgrammingBaudRate);
                    // The baud rate is inserted into the translated serial text by string.Format.
                    iInterfaceName = string.Format(Locale.Current.Translations["ProgrammingInterface.Serial"], Device.Current.ProgrammingBaudRate);
                    break;

                case Device.ProgramMethod.USB:
                    iProgrammer = new UsbProgrammer();
                    iInterfaceName = Locale.Current.Translations["ProgrammingInterface.USB"];
                    break;

                case Device.ProgramMethod.TCP:
                    iProgrammer = new TcpProgrammer();
                    iInterfaceName = Locale.Current.Translations["ProgrammingInterface.Android"];
                    break;

                case Device.ProgramMethod.WindowsMobileTCP:
                    iProgrammer = new TcpProgrammer();
                    iInterfaceName = Locale.Current.Translations["ProgrammingInterface.RAPI"];
                    break;

                case Device.ProgramMethod.File:
                    iProgrammer = new FileProgrammer();
                    break;
            }

            if (iProgrammer != null)
            {                
                // This flag is copied from the configuration before Start, so it is in place
                // before programming begins.
                iProgrammer.ValidToRead = TaxiDataSource.Current.ConfigurationValidToRead;

                // The handlers are attached before Start so that no event raised once it is
                // running is missed.
                iProgrammer.ProgramStarted += new Programmer.OnProgramStartedDelegate(Programmer_ProgramStarted);
                iProgrammer.ProgramFailed += new Programmer.OnProgramFailedDelegate(Programmer_ProgramFailed);
                iProgrammer.ProgrammingComplete += new Programmer.OnProgrammingCompleteDelegate(Programmer_ProgrammingComplete);
                iProgrammer.Start();
            }
        }
        #endregion

        #region Screen Management

        public override void OnEnterScreen()
        {
            base.OnEnterScreen();

            // The interface line is added only when a programmer exists and has a name, giving
            // text such as the translated "Interface" label, a space, the name, a line break and
            // then the waiting message.
            string lInfo = Locale.Current.Translations["MdtProgrammerScreen.AwaitingProgram"];

            if (iProgrammer != null && !string.IsNullOrEmpty(iInterfaceName))
            {
                lInfo = Locale.Current.Translations["MdtProgrammerScreen.Interface"] + " " + iInterfaceName + "\n" + lInfo;
            }

            // This needs iInfoLabel, which InitialiseScreen creates.
            iInfoLabel.Message = lInfo;
        }
            
        /// <summary>
        /// Initialises the screen.
        /// </summary>
        /// <param name="aScreen">A <see cref="ScreenLogistics"/> instance detailing the screen's resolution type, size and other characteristics.</param>
        /// <param name="aMainRect">The main working area rectangle.</param>
        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            // Create the programming information label
            iInfoLabel = new ScrollingTextPanel();
            int lControlSpacing = aScreen.ControlSpacing;
            aMainRect.Inflate(-lControlSpacing, -lControlSpacing);
            iInfoLabel.Bounds = aMainRect;
            iInfoLabel.TranslateTitle = true;
            iInfoLabel.Title = "MdtProgrammerScreen.Info";
            iInfoLabel.HeaderMargin = 3;
            // Messages are translated before they are assigned here (see SetInfo and
            // OnEnterScreen), so the panel must not translate them again.
            iInfoLabel.TranslateMessage = false;
            iInfoLabel.FrameThickness = 1;
            this.Controls.Add(iInfoLabel);
        }

        /// <summary>
        /// Initialises the sidebars.
        /// </summary>
        /// <param name="aScreen">A <see cref="ScreenLogistics"/> instance detailing the screen's resolution type, size and other characteristics.</param>
        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar lSideBar = GetSideBar(SideBars.Left1);
            lSideBar.AddGraphicButton("CancelButton", OnStopButtonClicked);
            lSideBar.LayoutControls();
        }


        private void SetInfo(string aInfo)
        {
            // aInfo is a key suffix, so "ProgrammingFailed" looks up
            // "MdtProgrammerScreen.ProgrammingFailed". The refresh repaints the panel at once.
            iInfoLabel.Message = Locale.Current.Translations["MdtProgrammerScreen." + aInfo];
            iInfoLabel.Refresh();
        }


        private void OnStopButtonClicked()
        {
            if (iProgrammer != null)
            {
                // The programmer is stopped before the screen is left.
                iProgrammer.Stop();
            }
            OnBackButtonClicked();
        }
        #endregion
            
        #region Network Events
        private void Programmer_ProgramStarted()
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                // Invoke re-runs this same handler on the UI thread. On that pass InvokeRequired
                // is false, so the else branch updates the panel.
                Window.Synchroniser.Invoke(new Programmer.OnProgramStartedDelegate(Programmer_ProgramStarted));
            }
            else
            {
                SetInfo("ProgrammingStarted");
            }
        }

        private void Programmer_ProgramFailed()
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.Invoke(new Programmer.OnProgramFailedDelegate(Programmer_ProgramFailed));
            }
            else
            {
                SetInfo("ProgrammingFailed");
            }
        }

        private void Programmer_ProgrammingComplete()
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.Invoke(new Programmer.OnProgrammingCompleteDelegate(Programmer_ProgrammingComplete));
            }
            else
            {
                // The saving message is shown and repainted before Save runs, so it stays visible
                // while the program is written. The completion message replaces it only after the
                // sound has been played.
                SetInfo("SavingProgram");
                iProgrammer.Save();
                SoundPlayer.Play(Sounds.Configured, Volumes.Current.General.Level, false);
                SetInfo("ProgrammingComplete");
            }
        }
        #endregion
    }
}
