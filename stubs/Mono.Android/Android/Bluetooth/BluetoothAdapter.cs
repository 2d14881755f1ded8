// Stand-in for Android.Bluetooth.BluetoothAdapter and State (Mono.Android): no adapter unless the host pairs devices.
using System.Collections.Generic;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        TurningOn = 11,
        On = 12,
        TurningOff = 13
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionDiscoveryFinished = "android.bluetooth.adapter.action.DISCOVERY_FINISHED";

        private static readonly object sLock = new object();
        private static BluetoothAdapter sDefaultAdapter;

        private readonly Dictionary<string, BluetoothDevice> iBondedDevices = new Dictionary<string, BluetoothDevice>();
        private State iState = State.On;

        /// <summary>Null until the host pairs a device.</summary>
        public static BluetoothAdapter DefaultAdapter
        {
            get { lock (sLock) { return sDefaultAdapter; } }
        }

        /// <summary>The host's part: pairs a device whose serial port profile is a TCP port on 127.0.0.1 (0: connecting fails).</summary>
        public static void AddPairedDevice(string aName, string aAddress, int aTcpPort)
        {
            lock (sLock)
            {
                if (sDefaultAdapter == null)
                {
                    sDefaultAdapter = new BluetoothAdapter();
                }
                sDefaultAdapter.iBondedDevices[aAddress] = new BluetoothDevice(aName, aAddress, aTcpPort);
            }
        }

        public ICollection<BluetoothDevice> BondedDevices
        {
            get { lock (sLock) { return new List<BluetoothDevice>(iBondedDevices.Values); } }
        }

        public bool IsEnabled
        {
            get { return iState == State.On; }
        }

        public State State
        {
            get { return iState; }
        }

        /// <summary>
        /// Enable and Disable switch the state at once and return true. On Android the adapter
        /// passes through TurningOn or TurningOff, and the new state arrives later.
        /// </summary>
        public bool Enable()
        {
            iState = State.On;
            return true;
        }

        public bool Disable()
        {
            iState = State.Off;
            return true;
        }

        /// <summary>
        /// An address that is not paired gives a device with port 0, so its socket fails to
        /// connect.
        /// </summary>
        public BluetoothDevice GetRemoteDevice(string aAddress)
        {
            lock (sLock)
            {
                BluetoothDevice device;
                return iBondedDevices.TryGetValue(aAddress, out device) ? device : new BluetoothDevice(null, aAddress, 0);
            }
        }
    }
}
