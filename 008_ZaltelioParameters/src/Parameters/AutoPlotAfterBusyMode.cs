namespace Zaltelio.Parameters
{
    // What autoplotting does after the vehicle has been busy (AutoPlotParameters.AfterBusyMode, default 1)
    public enum AutoPlotAfterBusyMode : byte
    {
        LeaveEnabled = 1
    }
}
