/*
 * Relays GPRS modem events to an IGprsDiagnostics view on the thread owned by Window.Synchroniser.
 * Each handler checks InvokeRequired. Off that thread, it posts a call to itself with the same
 * argument through BeginInvoke and returns at once, so the caller does not wait for the update.
 * The posted call then finds InvokeRequired false and passes the value to the matching diagnostics
 * method. The channel passed in is kept only for the Channel getter.
 */
using System;
using Zaltelio.Core.Threading;
using Zaltelio.Devices.Modem;
using Zaltelio.Parameters;
using Zaltelio.UI.Controls;

namespace Zaltelio.Comms.Protocol
{
    public class GprsContext
    {
        private readonly IGprsDiagnostics iDiagnostics;
        /// <summary>
        /// No handler here reads it; it is only exposed through Channel.
        /// </summary>
        private readonly byte iChannel;

        public GprsContext(IGprsDiagnostics aDiagnostics, byte aChannel)
        {
            iDiagnostics = aDiagnostics;
            iChannel = aChannel;
        }

        public byte Channel
        {
            get { return iChannel; }
        }

        public void OnSimIndexChanged(int aSimIndex)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                // The argument array is unpacked into the Action on the synchroniser's thread,
                // re-entering this method there.
                Window.Synchroniser.BeginInvoke(new Action<int>(OnSimIndexChanged), new object[] { aSimIndex });
            }
            else
            {
                iDiagnostics.UpdateSimIndex(aSimIndex);
            }
        }

        public void OnConnectionStateChanged(GprsConnectionState aConnectionState)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.BeginInvoke(new Action<GprsConnectionState>(OnConnectionStateChanged), new object[] { aConnectionState });
            }
            else
            {
                // Update is overloaded, so the argument type (connection state, byte count or
                // address string) picks which IGprsDiagnostics.Update runs.
                iDiagnostics.Update(aConnectionState);
            }
        }

        public void OnSignalStrengthMeasured(SignalInfo aInfo)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.BeginInvoke(new Action<SignalInfo>(OnSignalStrengthMeasured), new object[] { aInfo });
            }
            else
            {
                iDiagnostics.UpdateSignalStrength(aInfo);
            }
        }

        public void OnBytesReceivedChanged(int aBytesReceived)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.BeginInvoke(new Action<int>(OnBytesReceivedChanged), new object[] { aBytesReceived });
            }
            else
            {
                iDiagnostics.Update(aBytesReceived);
            }
        }

        public void OnCentralAddressChanged(string aCentralAddress)
        {
            if (Window.Synchroniser.InvokeRequired)
            {
                Window.Synchroniser.BeginInvoke(new Action<string>(OnCentralAddressChanged), new object[] { aCentralAddress });
            }
            else
            {
                iDiagnostics.Update(aCentralAddress);
            }
        }
    }
}
