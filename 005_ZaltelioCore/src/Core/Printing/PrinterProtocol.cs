namespace Zaltelio.Core.Printing
{
    /// <summary>
    /// The command set a printer speaks (from the parameters or the system settings).
    /// </summary>
    public enum PrinterProtocol : byte
    {
        EscPos = 0,
        Woosim = 1,
        Able = 2
    }
}
