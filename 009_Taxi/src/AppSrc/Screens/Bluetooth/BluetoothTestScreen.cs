using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Application
{
    /// <summary>
    /// A popup that shows a Bluetooth device's connection test; the main form tells it how the connection ended.
    /// </summary>
    internal abstract class BluetoothTestScreen : PopUp
    {
        public BluetoothTestScreen(string aName, string aTitle) : base(aName, aTitle)
        {
        }

        /// <summary>
        /// Called when the device has connected.
        /// </summary>
        public abstract void Connected();

        /// <summary>
        /// Called when the device could not be connected.
        /// </summary>
        public abstract void ConnectionFailed();
    }
}
