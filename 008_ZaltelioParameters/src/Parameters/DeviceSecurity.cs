/*
 * Holds the device's lock level, stamp, program identity, activation flag, system settings, web
 * API endpoint and comms/logging options, and saves them in a versioned binary layout. The reading
 * constructor accepts older layouts by reading a field only when the stored format byte is high
 * enough, while Write always emits the newest layout in full. Set and Get expose a few values by
 * numeric id, and the stamp is guarded by a challenge: Get(AuthenticationSessionId) hands out a
 * random session id, Set(AuthenticationKey) checks a key derived from it, and only then does
 * Set(DeviceStamp) take effect. The device fingerprint is read from and passed to Device.Current
 * alongside the saved fields.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Zaltelio.OperatingSystems;
using Zaltelio.Devices;

namespace Zaltelio.Parameters
{
    #region public class DeviceSecurity
    public class DeviceSecurity
    {
        /// <summary>
        /// Ids used by Set and Get; members without an explicit value follow on, so
        /// AuthenticationKey is 3 and DeviceStamp is 4.
        /// </summary>
        private enum SecurityParam : ushort
        {
            DeviceLockLevel = 1,
            AuthenticationSessionId = 2,
            AuthenticationKey,
            DeviceStamp
        }

        /// <summary>
        /// Authenticate only acts from NotAuthenticated, so after one wrong key (InvalidKey) no
        /// later key is checked on this instance.
        /// </summary>
        private enum SecurityState
        {
            NotAuthenticated = 0,
            Authenticated,
            InvalidKey
        }

        /// <summary>
        /// Prefixed to the session id in Get, ahead of the decimal digits.
        /// </summary>
        private const string AuthenticationVersion = "02";
        /// <summary>
        /// Always written by Write; the reader enables each block with "format &gt; n", so format 8
        /// reads every field.
        /// </summary>
        private const byte FileFormat = 8;
        private SecurityState iSecurityState;
        private uint  iDeviceLockLevel;
        private ushort iSessionId;
        private uint iDeviceStamp;
        private long iCurrentProgramId;
        private int  iCurrentProgramVersion;
        private long iRequiredProgramId;
        private int iRequiredProgramVersion;
        private ushort iCloudAppMdtId;
        private bool iActivationComplete;
        private SystemSettings iSystemSettings = new SystemSettings();
        private string iWebApiHost = String.Empty;
        private int iWebApiPort;
        private bool iWebApiHttps;
        private ushort iSystemId;
        private CountryCode iCountry;
        private byte iCommsSecurityLevel;
        private byte iLogging;

        public static DeviceSecurity Current;


        /// <summary>
        /// Lock level zero leaves every FromUI permission open; a fresh session id is drawn and the
        /// state starts unauthenticated.
        /// </summary>
        public DeviceSecurity()
        {
            iDeviceLockLevel = 0;
            iDeviceStamp = 0;
            iSessionId = GenerateSessionId();
            iSecurityState = SecurityState.NotAuthenticated;
        }

        /// <summary>
        /// Fields must be read in exactly the order Write emits them, because each block is only
        /// skipped as a whole by its format check.
        /// </summary>
        public DeviceSecurity(BinaryReader aReader)
        {
            iSystemSettings = new SystemSettings();
            iWebApiHost = string.Empty;

            // The current layout starts with a format byte and two uints; a stream of 6 bytes or
            // fewer is treated as older data holding only the lock level.
            if (aReader.BaseStream.Length > 6)
            {
                byte vFileFormat = aReader.ReadByte();
                iDeviceLockLevel = aReader.ReadUInt32();
                iDeviceStamp = aReader.ReadUInt32();

                if (vFileFormat > 1)
                {
                    iCurrentProgramId = aReader.ReadInt64();
                    iCurrentProgramVersion = aReader.ReadInt32();
                    iRequiredProgramId = aReader.ReadInt64();
                    iRequiredProgramVersion = aReader.ReadInt32();
                }

                if (vFileFormat > 2)
                {
                    iCloudAppMdtId = aReader.ReadUInt16();
                }

                if (vFileFormat > 3)
                {
                    iActivationComplete = aReader.ReadBoolean();
                }
                else
                {
                    // Layouts before format 4 stored no activation flag, so it is derived from the
                    // ids just read; format 1 data leaves them at zero, which gives false.
                    iActivationComplete = ProgramUpToDate;
                }

                string vManufacturerSpecificInfo = string.Empty;
                string vProductSpecificInfo      = string.Empty;

                if (vFileFormat > 4)
                {
                    vManufacturerSpecificInfo = aReader.ReadString();
                    vProductSpecificInfo      = aReader.ReadString();
                }

                // Below format 5 the fingerprint is still pushed to Device.Current, with empty
                // strings and a null third argument.
                Device.Current.SetDeviceFingerprint(vManufacturerSpecificInfo, vProductSpecificInfo, null);

                if (vFileFormat > 6)
                {
                    // From format 7 the settings carry a length prefix, so after
                    // SystemSettings.Read the position jumps to the recorded end; if 10 bytes were
                    // stored and Read takes 7, the remaining 3 are skipped. Format 6 has no
                    // prefix, so Read there must consume exactly what was written.
                    ushort vSystemSettingsLength = aReader.ReadUInt16();
                    long vSettingsEndPosition = aReader.BaseStream.Position + vSystemSettingsLength;

                    iSystemSettings.Read(aReader);

                    aReader.BaseStream.Position = vSettingsEndPosition;

                    iWebApiHost  = aReader.ReadString();
                    iWebApiPort  = aReader.ReadInt32();
                    iWebApiHttps = aReader.ReadBoolean();
                }
                else if (vFileFormat > 5)
                {
                    iSystemSettings.Read(aReader);
                }

                if (vFileFormat > 7)
                {
                    iSystemId = aReader.ReadUInt16();
                    iCountry = (CountryCode)aReader.ReadUInt16();
                    iCommsSecurityLevel = aReader.ReadByte();
                    iLogging = aReader.ReadByte();
                }
            }
            else
            {
                // Migrate existing device data.
                iDeviceLockLevel = aReader.ReadUInt32();
                iDeviceStamp = 0;
            }

            // The session id is redrawn on every load and the state reset, so authentication never
            // carries over from saved data.
            iSessionId = GenerateSessionId();
            iSecurityState = SecurityState.NotAuthenticated;
        }

        public bool FlaggedParametersLockedFromUI
        {
            // Any nonzero lock level locks flagged parameters.
            get { return (iDeviceLockLevel != 0); }
        }

        public bool UserPasswordChangeAllowedFromUI
        {
            // Only lock level 0 allows this; for example level 5 blocks password changes but still
            // allows editing parameters.
            get { return (iDeviceLockLevel < 1); }
        }

        public bool TerminalIdChangeAllowedFromUI
        {
            get { return (iDeviceLockLevel < 1); }
        }

        public bool EditParametersAllowedFromUI
        {
            // Levels 0 to 8 allow editing; 9 and above block it.
            get { return (iDeviceLockLevel < 9); }
        }

        public bool ConfigPulseAllowedFromUI
        {
            get { return (iDeviceLockLevel < 9); }
        }

        public uint DeviceStamp
        {
            get { return iDeviceStamp; }
        }

        public long CurrentProgramId
        {
            get { return iCurrentProgramId; }
            set { iCurrentProgramId = value; }
        }

        public int CurrentProgramVersion
        {
            get { return iCurrentProgramVersion; }
            set { iCurrentProgramVersion = value; }
        }

        public long RequiredProgramId
        {
            get { return iRequiredProgramId; }
            set { iRequiredProgramId = value; }
        }

        public int RequiredProgramVersion
        {
            get { return iRequiredProgramVersion; }
            set { iRequiredProgramVersion = value; }
        }

        public ushort CloudAppMdtId
        {
            get { return iCloudAppMdtId; }
            set { iCloudAppMdtId = value; }
        }

        public bool ActivationComplete
        {
            get { return iActivationComplete; }
        }

        public bool UsingActivationCode
        {
            // True when a nonzero cloud id is stored or the device itself reports being a cloud
            // app.
            get { return (iCloudAppMdtId != 0) || Device.Current.IsCloudApp; }
        }

        public bool ProgramUpToDate
        {
            get
            {
                // A required id or version of zero never counts as up to date, even if the current
                // value is also zero.
                return (iRequiredProgramId > 0                   &&
                        iCurrentProgramId  == iRequiredProgramId &&
                        RequiredProgramVersion > 0               &&
                        CurrentProgramVersion == RequiredProgramVersion);
            }
        }

        public SystemSettings SystemSettings
        {
            get { return iSystemSettings; }
            set { iSystemSettings = value; }
        }

        public string WebApiHost
        {
            get { return iWebApiHost; }
            set { iWebApiHost = value; }
        }

        public int WebApiPort
        {
            get { return iWebApiPort; }
            set { iWebApiPort = value; }
        }

        public bool WebApiHttps
        {
            get { return iWebApiHttps; }
            set { iWebApiHttps = value; }
        }

        public ushort SystemId
        {
            get { return iSystemId; }
            set { iSystemId = value; }
        }

        public CountryCode Country
        {
            get { return iCountry; }
            set { iCountry = value; }
        }

        public byte CommsSecurityLevel
		{
			get { return iCommsSecurityLevel; }
			set { iCommsSecurityLevel = value; }
		}


        public byte Logging
		{
			get { return iLogging; }
			set { iLogging = value; }
		}

        public bool CommsLoggingEnabled
        {
            // Logging is a bit set: bit 0 comms, bit 1 verbose, bit 2 RD logging; a value of 5
            // enables comms and RD but not verbose.
            get { return ((iLogging & 0x01) != 0); }
        }

        public bool VerboseLogging
        {
            get { return ((iLogging & 0x02) != 0); }
        }

        public bool RDLoggingEnabled
        {
            get { return ((iLogging & 0x04) != 0); }
        }

        /// <summary>
        /// Settings are turned into bytes first so their length can be written ahead of them; the
        /// (ushort) cast keeps only the low 16 bits of that length. The third fingerprint output is
        /// fetched but not stored.
        /// </summary>
        public void Write(BinaryWriter aWriter)
        {
            string vManufacturerSpecificInfo = string.Empty;
            string vProductSpecificInfo      = string.Empty;

            byte[] vSystemSettings = iSystemSettings.ToBytes();

            byte[] vGuid;
            Device.Current.GetDeviceFingerprint(out vManufacturerSpecificInfo, out vProductSpecificInfo, out vGuid);

            aWriter.Write(FileFormat);
            aWriter.Write(iDeviceLockLevel);
            aWriter.Write(iDeviceStamp);
            aWriter.Write(iCurrentProgramId);
            aWriter.Write(iCurrentProgramVersion);
            aWriter.Write(iRequiredProgramId);
            aWriter.Write(iRequiredProgramVersion);
            aWriter.Write(iCloudAppMdtId);
            aWriter.Write(iActivationComplete);
            aWriter.Write(vManufacturerSpecificInfo);
            aWriter.Write(vProductSpecificInfo);
            aWriter.Write((ushort)vSystemSettings.Length);
            aWriter.Write(vSystemSettings);
            aWriter.Write(iWebApiHost);
            aWriter.Write(iWebApiPort);
            aWriter.Write(iWebApiHttps);
            aWriter.Write(iSystemId);
            aWriter.Write((ushort)iCountry);
            aWriter.Write(iCommsSecurityLevel);
            aWriter.Write(iLogging);
        }

        /// <summary>
        /// Returns true only when the flag changed. A zero required id forces false; matching ids
        /// and versions set true; any other mismatch leaves the old value, so a flag already true
        /// stays true while the required id is nonzero.
        /// </summary>
        public bool UpdateActivationComplete()
        {
            bool vOldValue = iActivationComplete;

            // If program version or ID is zero, then we need to activate,
            // even if we think we are up to date.
            // "0" is not a valid value for required version or ID.
            if (iRequiredProgramId == 0)
            {
                iActivationComplete = false;
            }
            else if (ProgramUpToDate)
            {
                iActivationComplete = true;
            }

            return (vOldValue != iActivationComplete);
        }

        /// <summary>
        /// Values are parsed with uint.Parse and ushort.Parse, which throw on text that is not a
        /// number in range; AuthenticationSessionId and unknown ids are ignored.
        /// </summary>
        public void Set(ushort aId, string aValue)
        {
            switch ((SecurityParam)aId)
            {
                case SecurityParam.DeviceLockLevel:
                    iDeviceLockLevel = uint.Parse(aValue);
                    break;

                case SecurityParam.AuthenticationKey:
                    Authenticate(ushort.Parse(aValue));
                    break;

                case SecurityParam.DeviceStamp:
                    SetStamp(uint.Parse(aValue));
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Session id 513 gives "02513"; the number is not padded, so the string length varies. Ids
        /// other than the two handled return an empty string.
        /// </summary>
        public string Get(ushort aId)
        {
            string vResult = string.Empty;

            switch ((SecurityParam)aId)
            {
                case SecurityParam.AuthenticationSessionId:
                    vResult = String.Format("{0}{1}", AuthenticationVersion, iSessionId);
                    break;

                case SecurityParam.DeviceStamp:
                    vResult = GetStampStatus();
                    break;
            }

            return vResult;
        }

        /// <summary>
        /// Two bytes from the cryptographic generator give any value from 0 to 65535.
        /// </summary>
        private ushort GenerateSessionId()
        {
            byte[] vBytes = new byte[2];
            using (RandomNumberGenerator vRandom = RandomNumberGenerator.Create())
            {
                vRandom.GetBytes(vBytes);
            }
            return BitConverter.ToUInt16(vBytes, 0);
        }

        private void Authenticate(ushort aKey)
        {
            if (iSecurityState == SecurityState.NotAuthenticated)
            {
                if (aKey == GetKey(iSessionId))
                {
                    iSecurityState = SecurityState.Authenticated;
                }
                else
                {
                    iSecurityState = SecurityState.InvalidKey;
                }
            }
        }

        /// <summary>
        /// Ignored without a successful Authenticate on this instance.
        /// </summary>
        private void SetStamp(uint aValue)
        {
            if (iSecurityState == SecurityState.Authenticated)
            {
                iDeviceStamp = aValue;
            }
        }

        private string GetStampStatus()
        {
            // Returns "1" or "0" for whether a stamp is set, but only once authenticated;
            // otherwise an empty string.
            return (iSecurityState == SecurityState.Authenticated) ? ((iDeviceStamp != 0) ? "1" : "0") : string.Empty;
        }

        /// <summary>
        /// Applies the quadratic step 25 times, casting to ushort each round, so every result is
        /// taken modulo 65536; the int product c0*val*val can exceed int range and wrap, but that
        /// leaves the low 16 bits kept by the cast unchanged.
        /// </summary>
        private ushort GetKey(ushort aSessionId)
        {
            ushort c0 = 3;
            ushort c1 = 7607;
            ushort c2 = 1039;
            uint n = 25;
            ushort val = aSessionId;

            for (int i = 0; i < n; i++)
            {
                val = (ushort)(c0 * val * val + c1 * val + c2);
            }

            return val;
        }
    }
    #endregion
}
