namespace Zaltelio.Core.Bluetooth.Pia
{
    /// <summary>
    /// RPSTeq support through the BT-PIA. The relay's protocol is not in this program, so starting and
    /// stopping it does nothing.
    /// </summary>
    internal class BtPiaRelay
    {
        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
