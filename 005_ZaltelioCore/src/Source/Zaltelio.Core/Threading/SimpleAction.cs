namespace Zaltelio.Core.Threading
{
    /// <summary>
    /// A method with no parameters and no result, used for simple events and callbacks.
    /// </summary>
    public delegate void SimpleAction();
}
