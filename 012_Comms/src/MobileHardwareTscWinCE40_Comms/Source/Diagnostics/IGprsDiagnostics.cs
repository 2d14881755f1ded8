using Zaltelio.Devices.Modem;
using Zaltelio.Parameters;

namespace Zaltelio.Comms.Protocol
{
    /// <summary>
    /// Object required to allow central to view gprs diagnostics.
    /// Actually, I suppose it would be fully possible for central to gain access to all
    /// this information anyway, but it's a matter to discuss after the fact. We may
    /// well decide that we don't WANT to hand this information over.
    /// </summary>
    public interface IGprsDiagnostics
    {
        /// <summary>
        /// Updating the SIM index - used by the HTML diagnostic page.
        /// </summary>
        void UpdateSimIndex(int aSimIndex);

        /// <summary>
        /// Allows us to update the diagnostic sim connection states.
        /// </summary>
        void Update(GprsConnectionState aConnectionState);

        /// <summary>
        /// For sim signal strength information.
        /// </summary>
        void UpdateSignalStrength(SignalInfo aInfo);

        /// <summary>
        /// Bytes received. Needed to update diagnostic data.
        /// </summary>
        void Update(int aBytesReceived);

        /// <summary>
        /// Central IP address used to update diagnostics.
        /// </summary>
        void Update(string aCentralAddress);
    }

}
