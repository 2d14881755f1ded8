/*
 * Reads a programming script from program.dat on removable storage on a worker thread and feeds
 * each line to the shared command handler. Reading stops when a write-S line finishes programming,
 * when the file ends, or when Stop is called. If programming did not complete, the failure event
 * is raised.
 */
using System;
using System.IO;
using System.Threading;
using Zaltelio.Core.Threading;

namespace Zaltelio.Taxi.Data.Parameters
{
    class FileProgrammer : Programmer
    {
        #region Data Members

        private ZaltelioThread iThread;

        #endregion

        #region Code

        public override void Start()
        {
            base.Start();

            this.iThread = new ZaltelioThread("Programmer", new ThreadStart(this.ProgramThreadProc));
            this.iThread.Start();
        }

        private void ProgramThreadProc()
        {
            // Enabled up front so command lines are handled without an MDTPE line first.
            this.iEnableStringReceived = true;
            this.OnProgramStarted();

            try
            {
                string file = Path.Combine(Zaltelio.Devices.Device.Current.GetRemovableStorageRootFolder(), "program.dat");

                using (StreamReader sr = new StreamReader(file, Encoding))
                {
                    string line;

                    while((line = sr.ReadLine()) != null && ! this.iStop)
                    {
                        if (this.HandleProgramStringReceived(line))
                        {
                            this.FinishedProgramming();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }

            if (!this.iProgramComplete)
            {
                this.OnProgramFailed();
            }
        }

        #endregion
    }
}
