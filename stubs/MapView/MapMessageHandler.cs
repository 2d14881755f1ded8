// Stand-in for the map engine's MapMessageHandler: the engine posts its messages (off route, at destination,
// destination set, route calculated) to GetMessageHandler(); ProcessMessage raises them to the program.
using System;

namespace Zaltelio
{
    public abstract class MapMessageHandler
    {
        public delegate void MessageReceivedDelegate(int aMessage, int aLParam, int aWParam);

        public event MessageReceivedDelegate MessageReceived;

        public abstract IntPtr GetHandle();

        public abstract AppPainter GetPainter();

        public abstract Action<int, int, int> GetMessageHandler();

        protected void ProcessMessage(int aMessage, int aLParam, int aWParam)
        {
            MessageReceivedDelegate messageReceived = MessageReceived;
            if (messageReceived != null)
            {
                messageReceived(aMessage, aLParam, aWParam);
            }
        }
    }
}
