/*
 * Holds the communication settings: the comms mode, the primary and backup host endpoints, other
 * TCP ports, two sets of SIM credentials, and modem, SIM-switch and protocol flags, each as a
 * typed parameter registered in the base row's Parameters collection. Several getters layer a
 * device-level value from DeviceSecurity.Current over the stored one: the device value wins when
 * it is nonzero or non-empty, then the stored value is used, and for the web API port a constant
 * is the last fallback. The class can also write values: the CommsMode setter, SetSimSettings, and
 * UpdateChannelEndPoints, which writes only endpoint values that differ and reports whether
 * anything changed.
 */
using System;

using Zaltelio.Core;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.Parameters.Registration;

namespace Zaltelio.Parameters
{
	public class CommParameters : ParameterTypesDataRow
	{
		public Globals.CommsMode CommsMode
		{
			get { return (Globals.CommsMode)iCommsMode.Value; }
			// This is the only property with a setter. It stores the enum's numeric value straight
			// into the byte parameter.
			set { iCommsMode.Value = (byte)value; }
		}
		public bool UsingRadio
		{
			get
			{
				// RadioGprs and RadioGprsListen appear in both UsingRadio and UsingGprs, so in
				// those modes both properties are true together.
				Globals.CommsMode mode = CommsMode;
				return mode == Globals.CommsMode.Radio
					|| mode == Globals.CommsMode.RadioGprs
					|| mode == Globals.CommsMode.RadioGprsListen;
			}
		}
		public bool UsingGprs
		{
			get
			{
				Globals.CommsMode mode = CommsMode;
				return mode == Globals.CommsMode.Gprs
					|| mode == Globals.CommsMode.RadioGprs
					|| mode == Globals.CommsMode.RadioGprsListen;
			}
		}
		public byte VoiceSim
		{
			get { return iVoiceSim.Value; }
		}
		public byte MaxGprsFailsBeforeReset
		{ 
			get { return iMaxGprsFailsBeforeReset.Value; }
		}
		public string RemoteHostAddress
		{ 
			get { return iRemoteHostAddress.Value; }
		}
		public int TxSocketNumber
		{
			get { return iTxSocketNumber.Value; }
		}  
		public string BackupRemoteHostAddress
		{ 
			get { return iBackupRemoteHostAddress.Value; }
		}
		public int BackupTxSocketNumber
		{
			get { return iBackupTxSocketNumber.Value; }
		}
		public int AirportServiceTcpPort
		{
			get { return iAirportServiceTcpPort.Value; }
		}
		public int SignatureTcpPort
		{
			get
			{
				// Use the port number from the system settings if one is specified.
				int port = DeviceSecurity.Current.SystemSettings.SignatureTcpPort;
				
				// Otherwise use the port number from this db.
				if (port == 0)
					port = iSignatureTcpPort.Value;

				// Example: system setting 0 and stored value 8000 returns 8000; system setting
				// 9000 returns 9000 and the stored value is ignored.
				return port;
			}
		}
		public string WebApiHostAddress
		{
			get
			{
				// Because of Trim, a host made only of whitespace counts as empty and falls back
				// to the primary RemoteHostAddress; the backup host is never used here.
				string host = DeviceSecurity.Current.WebApiHost.Trim();

				// Use the host from the system security if one is specified.
				if (string.IsNullOrEmpty(host))
					host = RemoteHostAddress;

				return host;
			}
		}
		public int WebApiTcpPort
		{
			get
			{
				// Use the port number from the system settings if one is specified.
				int port = DeviceSecurity.Current.WebApiPort;

				// Otherwise use the port number from this db.
				if (port == 0)
					port = iJobPreviewTcpPort.Value;

				// If there is no port number specified anywhere then use the default.
				if (port == 0)
					port = KDefaultJobPreviewTcpPort;

				// Example: device port 0 and stored port 0 gives the constant 9801. Because the
				// stored parameter also defaults to that constant, the last fallback is reached
				// only when 0 has actually been stored.
				return port;
			}
		}
		public int NoDataInAirTimeout
		{
			get { return iNoDataInAirTimeout.Value; }
		}
		public GprsConnectMode GprsConnectMode
		{
            get { return (GprsConnectMode)iGprsConnectMode.Value; }
		}
		public bool EnableGpsTracking
		{
			get
			{
				// From Server System Settings V7 onwards, this parameter is handled in the System Settings.
				if (DeviceSecurity.Current.SystemSettings.Version > 6)
					return DeviceSecurity.Current.SystemSettings.EnableGpsTracking;

				// For backwards compatibility, this parameter must remain in the Comm parameters.
				return (GprsConnectMode & GprsConnectMode.EnableGpsTracking) != 0;
			}
		}
		public int GsmFrequencyBand
		{
			get { return iGsmFrequencyBand.Value; }
		}
		public UInt16 GprsRxPort
		{
			get { return iGprsRxPort.Value; }
		}
		public Protocol ProtocolMode
		{
			// CommandParameters.UseCompressedCommands treats any nonzero value of this mode as a
			// reason to compress commands.
			get { return (Protocol)iProtocolMode.Value; }
		}
		public bool RebootModemBeforeVoice
		{
			get { return (iModemMode.Value & (byte)Globals.ModemMode.RebootBeforeVoice) != 0; }
		}
		public bool WaitForRegistrationBeforeDialling
		{
			get { return (iModemMode.Value & (byte)Globals.ModemMode.WaitForRegistrationBeforeDial) != 0; }
		}
		public bool RebootModemAfterConnectTimeout
		{
			get { return (iModemMode.Value & (byte)Globals.ModemMode.RebootAfterConnectTimeout) != 0; }
		}
		public bool UseExternalModem
		{
			// True if either external-modem bit is set.
			get { return (iModemMode.Value & (byte)(Globals.ModemMode.ExternalModem | Globals.ModemMode.ExternalModemGhostDp)) != 0; }
		}
		public bool DualActive
		{
			get { return (iModemMode.Value & (byte)(Globals.ModemMode.DualActive)) != 0; }
		}
		public int MessageSystemHeaderSize
		{
			get
			{
				// Both ghost protocols use a 10-byte header. Every other value, including the
				// default protocol mode 0, gives 8.
				switch (ProtocolMode)
				{
					case Protocol.GhostDuplex:
					case Protocol.GhostSimplex:
						return 10;
					default:
					    return 8;
				}
			}
		}
		public byte SecurityLevel
		{
			get
			{
				byte level = DeviceSecurity.Current.CommsSecurityLevel;

				// If the DeviceSecurity level is specified (nonzero) then it overrides the CommParameter security level.
				if (level == 0)
					level = iSecurityLevel.Value;

				// Example: a device level of 2 returns 2; a device level of 0 returns the stored
				// level, which defaults to 0.
				return level;
			}
		}
		public string GprsComPort
		{
			get
			{
				int gprsComPort = (int)iGprsComPort.Value;

				// Zero means no GPRS port is configured, and an empty string is returned. A
				// positive number is turned into a port name by the current device.
				if (gprsComPort > 0)
					return Zaltelio.Devices.Device.Current.ExternalComPortName(gprsComPort);
				else
					return string.Empty;
			}
		}
		public bool EnableAndroidSimSwitch
		{
			// EnableAndroidSimSwitch and EnableFastSimSwitch test separate bits of the same
			// sim-switch byte, so both can be true at once.
			get { return (iSimSwitchMode.Value & (byte)Globals.SwitchMode.EnableAndroid) != 0; }
		}
		public bool EnableFastSimSwitch
		{
			get { return (iSimSwitchMode.Value & (byte)Globals.SwitchMode.EnableFast) != 0; }
		}
		public byte DownloadMode
		{
			get { return iDownloadMode.Value; }
		}
		public UInt16 TelitPowerDownDelay
		{
			get { return iTelitPowerDownDelay.Value; }
		}

		public CommParameters() : base("ParametersType.Comm")
		{
			iCommsMode = new ByteParameter(ParameterIds.Comm_CommsMode, "Parameter.Comm.CommsMode", (byte)Globals.CommsMode.Radio);
			// Only SIM 1 gets non-empty defaults. SIM 2 has an empty APN, so IsValidSim(1) stays
			// false until an APN is stored for it.
			iGprsApn1 = new StringParameter(ParameterIds.Comm_GprsApn1, "Parameter.Comm.GprsApn1", "internet");
			iGprsUsername1 = new StringParameter(ParameterIds.Comm_GprsUsername1, "Parameter.Comm.GprsUsername1", "web");
			iGprsPassword1 = new StringParameter(ParameterIds.Comm_GprsPassword1, "Parameter.Comm.GprsPassword1", "web");
			iGprsOperator1 = new StringParameter(ParameterIds.Comm_GprsOperator1, "Parameter.Comm.GprsOperator1", string.Empty);

			iGprsApn2 = new StringParameter(ParameterIds.Comm_GprsApn2, "Parameter.Comm.GprsApn2", string.Empty);
			iGprsUsername2 = new StringParameter(ParameterIds.Comm_GprsUsername2, "Parameter.Comm.GprsUsername2", string.Empty);
			iGprsPassword2 = new StringParameter(ParameterIds.Comm_GprsPassword2, "Parameter.Comm.GprsPassword2", string.Empty);
			iGprsOperator2 = new StringParameter(ParameterIds.Comm_GprsOperator2, "Parameter.Comm.GprsOperator2", string.Empty);

			iVoiceSim = new ByteParameter(ParameterIds.Comm_VoiceSim, "Parameter.Comm.VoiceSim", 0);
			iRemoteHostAddress = new StringParameter(ParameterIds.Comm_RemoteHostAddress, "Parameter.Comm.RemoteHostAddress", "203.0.113.10");
			// The port ids are cast numbers. GetParameter matches them as (ushort)Id, so these are
			// the numbers SetParameter must be given.
			iTxSocketNumber = new Int32Parameter((ParameterIds)0x0204, "Parameter.Comm.TxSocketNumber", 41013);
			iBackupRemoteHostAddress = new StringParameter(ParameterIds.Comm_BackupRemoteHostAddress, "Parameter.Comm.BackupRemoteHostAddress", string.Empty);
			iBackupTxSocketNumber = new Int32Parameter((ParameterIds)0x0206, "Parameter.Comm.BackupTxSocketNumber", 0);
			iMaxGprsFailsBeforeReset = new ByteParameter(ParameterIds.Comm_MaxGprsFailsBeforeReset, "Parameter.Comm.MaxGprsFailsBeforeReset", 2);
			iAirportServiceTcpPort = new Int32Parameter((ParameterIds)0x00b8, "Parameter.Comm.AirportServiceTcpPort", 0);
            iSignatureTcpPort = new Int32Parameter((ParameterIds)0x022b, "Parameter.Comm.SignatureTcpPort", 8000);
            // The default is the same constant WebApiTcpPort falls back to, so an untouched
            // configuration gives the same port either way.
            iJobPreviewTcpPort = new Int32Parameter((ParameterIds)0x0236, "Parameter.Comm.JobPreviewTcpPort", KDefaultJobPreviewTcpPort);
			iNoDataInAirTimeout = new Int32Parameter((ParameterIds)0x0054, "Parameter.Comm.NoDataInAirTimeout", 900);
			iGprsConnectMode = new ByteParameter(ParameterIds.Comm_GprsConnectMode, "Parameter.Comm.GprsConnectMode", 0);
			iGsmFrequencyBand = new ByteParameter(ParameterIds.Comm_GsmFrequencyBand, "Parameter.Comm.GsmFrequencyBand", 0);
			iGprsRxPort = new UInt16Parameter((ParameterIds)0x00c9, "Parameter.Comm.GprsRxPort", 0);
			iProtocolMode = new ByteParameter(ParameterIds.Comm_ProtocolMode, "Parameter.Comm.ProtocolMode", 0);
			iModemMode = new ByteParameter(ParameterIds.Comm_ModemMode, "Parameter.Comm.ModemMode", 6);
			iSecurityLevel = new ByteParameter(ParameterIds.Comm_SecurityLevel, "Parameter.Comm.SecurityLevel", 0);
			iGprsComPort = new ByteParameter(ParameterIds.Comm_GprsComPort, "Parameter.Comm.GprsComPort", 0);
			iSimSwitchMode = new ByteParameter(ParameterIds.Comm_SimSwitchMode, "Parameter.Comm.SimSwitchMode", 0);
			iDownloadMode = new ByteParameter(ParameterIds.Comm_DownloadMode, "Parameter.Comm.DownloadMode", 0);
			iTelitPowerDownDelay = new UInt16Parameter((ParameterIds)0x0237, "Parameter.Comm.TelitPowerDownDelay", 0);

			// All 29 parameters built above are registered. Within this row, GetParameter checks
			// them in this order.
			Parameters.Add(iCommsMode);
			Parameters.Add(iGprsApn1);
			Parameters.Add(iGprsUsername1);
			Parameters.Add(iGprsPassword1);
			Parameters.Add(iGprsOperator1);
			Parameters.Add(iGprsApn2);
			Parameters.Add(iGprsUsername2);
			Parameters.Add(iGprsPassword2);
			Parameters.Add(iGprsOperator2);
			Parameters.Add(iVoiceSim);
			Parameters.Add(iRemoteHostAddress);
			Parameters.Add(iTxSocketNumber);
			Parameters.Add(iBackupRemoteHostAddress);
			Parameters.Add(iBackupTxSocketNumber);
			Parameters.Add(iMaxGprsFailsBeforeReset);
			Parameters.Add(iAirportServiceTcpPort);
			Parameters.Add(iSignatureTcpPort);
			Parameters.Add(iJobPreviewTcpPort);
			Parameters.Add(iNoDataInAirTimeout);
			Parameters.Add(iGprsConnectMode);
			Parameters.Add(iGsmFrequencyBand);
			Parameters.Add(iGprsRxPort);
			Parameters.Add(iProtocolMode);
			Parameters.Add(iModemMode);
			Parameters.Add(iSecurityLevel);
			Parameters.Add(iGprsComPort);
			Parameters.Add(iSimSwitchMode);
			Parameters.Add(iDownloadMode);
			Parameters.Add(iTelitPowerDownDelay);
		}

		public bool IsValidSim(int aSimIndex)
		{	
			SimSettings simSettings = GetSimSettings(aSimIndex);
			// A SIM counts as valid only when its stored APN is non-empty; the username, password
			// and operator are not checked.
			return simSettings.Apn.Length > 0;
		}

		public SimSettings GetSimSettings(int aSimIndex)
		{
			// Each call builds a new SimSettings from the current values. Indexes other than 0 and
			// 1 get a SimSettings from its parameterless constructor.
			switch (aSimIndex)
			{
				case 0:
					return new SimSettings(iGprsApn1.Value, iGprsUsername1.Value, iGprsPassword1.Value, iGprsOperator1.Value);
				case 1:
					return new SimSettings(iGprsApn2.Value, iGprsUsername2.Value, iGprsPassword2.Value, iGprsOperator2.Value);
				default:
					return new SimSettings();
			}
		}

		/// <summary>
		/// Indexes other than 0 and 1 match no case, and nothing is written. The Raw username and
		/// password properties are the ones stored.
		/// </summary>
		public void SetSimSettings(int aSimIndex, SimSettings aSimSettings)
		{
			switch (aSimIndex)
			{
				case 0:
					iGprsApn1.Value = aSimSettings.Apn;
					iGprsUsername1.Value = aSimSettings.UsernameRaw;
					iGprsPassword1.Value = aSimSettings.PasswordRaw;
					iGprsOperator1.Value = aSimSettings.Operator;
					break;
				case 1:
					iGprsApn2.Value = aSimSettings.Apn;
					iGprsUsername2.Value = aSimSettings.UsernameRaw;
					iGprsPassword2.Value = aSimSettings.PasswordRaw;
					iGprsOperator2.Value = aSimSettings.Operator;
					break;
			}
		}

		/// <summary>
		/// Nothing is written unless the overall status is Success and at least one endpoint passes
		/// IsValid. Both endpoints then go through UpdateEndPoint, which checks only each
		/// endpoint's own status. So a backup whose status is Success is applied even if IsValid
		/// would reject it, and an empty host or missing port there overwrites the stored backup
		/// with empty and 0.
		/// </summary>
		public bool UpdateChannelEndPoints(ChannelEndPoints aEndPoints)
		{
			bool changed = false;

			// Only update if we are OK to do so.
			if (aEndPoints.Status == ChannelEndPointsStatus.Success)
			{
				if (aEndPoints.Primary.IsValid() || aEndPoints.Backup.IsValid())
				{
					UpdateEndPoint(iRemoteHostAddress, iTxSocketNumber, aEndPoints.Primary, ref changed);
					UpdateEndPoint(iBackupRemoteHostAddress, iBackupTxSocketNumber, aEndPoints.Backup, ref changed);
				}
			}

			return changed;
		}

		/// <summary>
		/// A null host becomes an empty string and a missing port becomes 0 before comparing. Only
		/// values that differ are written. aChanged is only ever set to true, never reset, so one
		/// flag gathers the result of both calls made by UpdateChannelEndPoints.
		/// </summary>
		private void UpdateEndPoint(StringParameter aHost, Int32Parameter aPort, ChannelEndPoint aEndPoint, ref bool aChanged)
		{
			if (aEndPoint.Status == ChannelEndPointStatus.Success)
			{
				string host = aEndPoint.Host != null ? aEndPoint.Host : string.Empty;
				int port = aEndPoint.Port.HasValue ? aEndPoint.Port.Value : 0;

				if (aHost.Value != host)
				{
					aHost.Value = host;
					aChanged = true;
				}

				if (aPort.Value != port)
				{
					aPort.Value = port;
					aChanged = true;
				}
			}
		}
	
		private StringParameter iGprsApn1;
		private StringParameter iGprsUsername1;
		private StringParameter iGprsPassword1;
		private StringParameter iGprsOperator1;

		private StringParameter  iGprsApn2;
		private StringParameter  iGprsUsername2;
		private StringParameter  iGprsPassword2;
		private StringParameter  iGprsOperator2;

		private ByteParameter iCommsMode;
		private ByteParameter iVoiceSim;
		private ByteParameter iMaxGprsFailsBeforeReset;
		private StringParameter iRemoteHostAddress;
		private Int32Parameter iTxSocketNumber;
		private StringParameter iBackupRemoteHostAddress;
		private Int32Parameter iBackupTxSocketNumber;
		private Int32Parameter iAirportServiceTcpPort;
		private Int32Parameter iSignatureTcpPort;
		private Int32Parameter iJobPreviewTcpPort;
		private Int32Parameter iNoDataInAirTimeout;
		private ByteParameter iGprsConnectMode;
		private ByteParameter iGsmFrequencyBand;
		private UInt16Parameter iGprsRxPort;
		private ByteParameter iProtocolMode;
		private ByteParameter iModemMode;
		private ByteParameter iSecurityLevel;
		private ByteParameter iGprsComPort;
		private ByteParameter iSimSwitchMode;
		private ByteParameter iDownloadMode;
		private UInt16Parameter iTelitPowerDownDelay;

        /// <summary>
        /// The last fallback for WebApiTcpPort, and the default of the job preview port parameter.
        /// </summary>
        const int KDefaultJobPreviewTcpPort = 9801;
	}
}
