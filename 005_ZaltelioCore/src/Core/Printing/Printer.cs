/*
 * Base for printers that holds the PrintingComplete event. By default Configure and CheckStatus do
 * nothing and the status is Unknown; starting, aborting and thread shutdown are left to
 * subclasses.
 */
using System;

using Zaltelio.Debug;


namespace Zaltelio.Core.Printing
{
  public abstract class Printer : IPrinter
  {
    public delegate void OnPrintingCompleteDelegate();

    public event OnPrintingCompleteDelegate PrintingComplete;

    public virtual void Configure (String aSerialPortName, Int32 aBaudRate)
    {
    }

    public virtual PrinterStatus GetLastKnownStatus()
    {
      return PrinterStatus.Unknown;
    }

    public virtual void CheckStatus()
    {
    }

    public abstract void StartPrinting (PrintJob aJob);

    public abstract void AbortPrinting();

    public abstract void StopThread();

    /// <summary>
    /// Raises nothing when no handler is attached.
    /// </summary>
    protected void OnPrintingComplete()
    {
      if (PrintingComplete != null)
      {
        PrintingComplete();
      }
    }
  }
}
