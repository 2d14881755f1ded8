/*
 * Defines the ping settings as one parameter row. Five typed parameters, each made with an id, a
 * name string and a default, are added to the base row's Parameters collection. Read-only
 * properties return their current values, and PingMode casts the stored byte to the PingMode enum.
 */
using Zaltelio.Data;
using static Zaltelio.Parameters.Globals;

namespace Zaltelio.Parameters
{
    public class PingParameters : ParameterTypesDataRow
    {
        private ByteParameter iPingMode;
        public PingMode PingMode
        {
            // Any stored byte is cast as is, so a number with no named PingMode member still comes
            // through as that number.
            get { return (PingMode)iPingMode.Value; }
        }

        private ByteParameter iMaxPingRetries;
        public byte MaxPingRetries
        {
            get { return iMaxPingRetries.Value; }
        }

        private Int16Parameter iSuccessPingInterval;
        public short SuccessPingInterval
        {
            get { return iSuccessPingInterval.Value; }
        }

        private Int16Parameter iFailurePingInterval;
        public short FailurePingInterval
        {
            get { return iFailurePingInterval.Value; }
        }
        
        private UInt16Parameter iPingAckTimeout;
        public ushort PingAckTimeout
        {
            get { return iPingAckTimeout.Value; }
        }

        /// <summary>
        /// The getters read the same objects that are added to Parameters here, so a value set on
        /// one of them through that collection is what its property returns.
        /// </summary>
        public PingParameters() : base("ParametersType.Ping")
        {
            iPingMode = new ByteParameter(ParameterIds.Ping_PingMode, "Parameter.Ping.PingMode", 1);
            iMaxPingRetries = new ByteParameter(ParameterIds.Ping_MaxPingRetries, "Parameter.Ping.MaxPingRetries", 3);
            iSuccessPingInterval = new Int16Parameter(ParameterIds.Ping_SuccessPingInterval, "Parameter.Ping.SuccessPingInterval", 30);
            iFailurePingInterval = new Int16Parameter(ParameterIds.Ping_FailurePingInterval, "Parameter.Ping.FailurePingInterval", 6);
            iPingAckTimeout = new UInt16Parameter(ParameterIds.Ping_PingAckTimeout, "Parameter.Ping.PingAckTimeout", 6000);

            this.Parameters.Add(iPingMode);
            this.Parameters.Add(iMaxPingRetries);
            this.Parameters.Add(iSuccessPingInterval);
            this.Parameters.Add(iFailurePingInterval);
            this.Parameters.Add(iPingAckTimeout);
        }
    }
}
