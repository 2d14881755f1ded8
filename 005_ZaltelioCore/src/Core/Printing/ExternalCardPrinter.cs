/*
 * Queues each print job's bytes in a ByteBuffer that callers reach through Data, and reports
 * completion by polling instead of driving a device. StartPrinting appends the job and marks
 * printing active. CheckActive raises PrintingComplete once that buffer has been drained.
 */
using System;

using Zaltelio.Debug;


namespace Zaltelio.Core.Printing
{
  public class ExternalCardPrinter : Printer
  {
    private Boolean iPrinting;
    private ByteBuffer iPrintData = new ByteBuffer();

    public ExternalCardPrinter()
    {
    }

    public ByteBuffer Data
    {
      get { return iPrintData; }
    }

    #region overrides from printer

    public Boolean CheckActive()
    {
      if (iPrinting)
      {
        if (iPrintData.Available > 0)
        {
          return true;
        }

        // Printing complete.
        iPrinting = false;
        OnPrintingComplete();
      }

      return false;
     }

    public override void StartPrinting (PrintJob aJob)
    {
      // should be only called when no active printing
      iPrintData.Append (aJob.Data);
      iPrinting = true;
    }

    /// <summary>
    /// Leaves iPrinting set, so the next CheckActive sees an empty buffer and still raises
    /// PrintingComplete.
    /// </summary>
    public override void AbortPrinting()
    {
      iPrintData.Discard();
    }

    public override void StopThread()
    {
      // do nothing.
    }

    #endregion overrides from printer
  }
}
