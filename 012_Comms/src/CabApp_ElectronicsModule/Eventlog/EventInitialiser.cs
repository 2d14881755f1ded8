/*
 * Declares one method that implementers run on a given Event.
 */
namespace Zaltelio.Comms.EventLog
{
    public interface IEventInitialiser
    {
        void Initialise(Event aEvent);
    }
}
