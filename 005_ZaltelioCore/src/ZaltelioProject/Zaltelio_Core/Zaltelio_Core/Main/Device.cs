using System;
using System.Collections.Generic;
using System.Drawing;
using Zaltelio.Core.Data;
using Zaltelio.Core.Ports;
using Zaltelio.Core.Protocol;
using Zaltelio.Debug;
using Zaltelio.Devices.Audio;
using Zaltelio.Devices.Backlight;
using Zaltelio.Devices.Bluetooth;
using Zaltelio.Devices.LEDs;
using Zaltelio.Devices.Modem;
using Zaltelio.Devices.Power;
using Zaltelio.Devices.Pulse;
using Zaltelio.Devices.Swipe;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Devices
{
	/// <summary>
	/// Provides different functionality depending on target device
	/// </summary>
    public abstract class Device
    {
        /// <summary>
        /// These values are written into the security unique ID, so changing one changes every ID
        /// built for that type.
        /// </summary>
        protected enum TerminalType : byte
        {
            ZeusMinos = 6,
            WindowsPda = 7,
            Omicron = 8,
            AndroidPda = 9,
            GigaConceptPN5000 = 10,
            Yuanfeng = 11,
            Minos2 = 12,
            iOsDriverApp = 13,
            AndroidDriverApp = 14
        }

        public enum UsbOtgMode : byte
        {
			Device		= 0,
			Host		= 1,
			Both		= 2
        }

        /// <summary>
        /// How the GPRS data link is made
        /// </summary>
        public enum GprsType
        {
            Dummy,
            Android
        }

        /// <summary>
        /// How the terminal is programmed from a PC
        /// </summary>
        public enum ProgramMethod
        {
            Serial,
            TCP,
            USB,
            File,
            WindowsMobileTCP
        }

        /// <summary>
        /// Must be assigned before anything that calls into Device.Current, such as
        /// ExternalCardHandlerConfig.ConfigPath.
        /// </summary>
        public static Device Current;

        /// <summary>
        /// 0 doubles as "not yet read" and "no cradle", so a device without a cradle is queried
        /// again on every call.
        /// </summary>
        protected const ulong UndefinedUniqueId = 0;

		/// <summary>
		/// The number 20 is also the threshold above which ExternalComPortName produces a BT-PIA
		/// name.
		/// </summary>
		private const int KSecurityUniqueIdBytes = 20;
          
		protected BluetoothHandler iBluetoothHandler = new BluetoothHandler();
		protected ModemHandler iModemHandler = new ModemHandler();
        protected HardwareInputMonitor iInputMonitor = new HardwareInputMonitor();
		protected PowerHandler iPowerHandler = new PowerHandler();
        protected PulseHandler iPulseHandler = new PulseHandler();
        protected LEDHandler iLEDHandler = new NoLEDHandler();
        protected BacklightHandler iBacklightHandler = new NoBacklightHandler();
        protected AudioPlayer iAudioPlayer = new AudioPlayer();
        protected AudioRouting iAudioRouting = new AudioRouting();
        protected SwipeHandler iSwipeHandler = new NoSwipeHandler();
        protected ScreenLogistics iScreenLogistics;
        protected bool iIsCloudApp;

        private const int KMonitorInterval = 1000;

        private MySerialPort iRadioSerialPort;
        private ZaltelioTimer iMonitorTimer;
        private int iStartTime = Environment.TickCount;
        private bool iGpsFixReceived;

		protected string iGpsComPort = String.Empty;
		protected int iGpsBaudRate;

		private string iSoftwareVersion = String.Empty;

		private byte[] iDeviceUniqueId;
        private ulong iCradleUniqueId;
        private byte[] iSecurityUniqueId;

        protected bool iOnExternalPower = true;

		protected bool iIgnoreAllSerialPortsForGps;
        private List<string> iSerialPortsToIgnoreForGps = new List<string>();
        private object iSerialPortsToIgnoreForGpsLock = new object();

		public Device()
        {
        }

		/// <summary>
		/// Gets the root folder containing the application's installation files
		/// </summary>
		public abstract string GetInstallationRootFolder();

		/// <summary>
		/// Gets the root folder containing other application data
		/// </summary>
		public abstract string GetSettingsRootFolder();

        /// <summary>
		/// Gets unique ID for this device 
		/// </summary>
		/// <returns>Always returns a value</returns>
		public byte[] GetDeviceUniqueId()
		{
			// The result is computed once and cached. A null result from the override is replaced,
			// so this method never returns null.
			if (iDeviceUniqueId == null)
			{
				iDeviceUniqueId = ReallyGetDeviceUniqueId();
				if (iDeviceUniqueId == null)
				{
					// Failed, fall back to single zero byte
					iDeviceUniqueId = new byte[] { 48 };
				}
			}
			return iDeviceUniqueId;
		}

		/// <summary>
		/// Gets unique ID for this device to be included in messages for security purposes
		/// </summary>
        public byte[] GetSecurityUniqueId()
        {
            // Built once and cached, so later fingerprint changes do not alter the ID for the rest
            // of the process.
            if (iSecurityUniqueId == null)
            {
                // Source bytes beyond 20 are dropped, and shorter sources are padded below.
                byte[] deviceBytes = ReallyGetSecurityUniqueId();

                // Build array of exactly KSecurityUniqueIdBytes long from available source data
                List<byte> idData = new List<byte>();
                byte xorValue = 0;
                for (int loop = 0; loop < KSecurityUniqueIdBytes; loop++)
                {
                    if (loop < deviceBytes.Length)
                    {
                        byte value = deviceBytes[loop];
                        idData.Add(value);
                        xorValue ^= value;
                    }
                    else
                    {
                        // Padding continues from the XOR of the source bytes, with byte arithmetic
                        // wrapping. For source {1, 2}: byte 2 = 3; then 3*23+2 = 71; then 71*23+3
                        // = 1636, wrapping to 100; and so on.
                        idData.Add(xorValue);
                        xorValue *= 23;
                        xorValue += (byte)loop;
                    }
                }

                // Add terminal type marker after source data
                idData.Add((byte)GetTerminalType());

                // Add CRC to end
                ushort crc = CRC.CalculateCrc16(idData);
                // The CRC is stored high byte first, so the result is always 23 bytes: 20 data
                // bytes, the type marker and 2 CRC bytes.
                idData.Add((byte)(crc >> 8));
                idData.Add((byte)(crc & 0xff));

                iSecurityUniqueId = idData.ToArray();
            }

            return iSecurityUniqueId;
        }

        /// <summary>
        /// Gets security unique ID as a string
        /// </summary>
        public string GetSecurityUniqueIdString()
        {
            return ZBase32.Encode(GetSecurityUniqueId());
        }

        /// <summary>
        /// Returns device hardware unique byte array as a string suitable for
        /// use as a computer name or for server comparison logic
        /// </summary>
        public virtual string GetHardwareId()
        {
            return string.Empty;
        }

        /// <summary>
		/// Gets unique ID for cradle this device is inserted into
		/// </summary>
		/// <returns>0 if device is not inserted in cradle</returns>
		public ulong GetCradleUniqueId()
        {
            // A cradle ID of 0 is never cached.
            if (iCradleUniqueId == UndefinedUniqueId)
            {
                iCradleUniqueId = ReallyGetCradleUniqueId();
            }

            return iCradleUniqueId;
        }

        /// <summary>
        /// Returns array of bytes read from the cradle (usually from Pacom memory)
		/// or null if there is no cradle or no data available from it
        /// </summary>
        public virtual byte[] ReadCradleData()
        {
            return null;
        }

        /// <summary>
		/// Gets root of removable storage
		/// </summary>
		public abstract string GetRemovableStorageRootFolder();

        /// <summary>
		/// Returns whether removable storage is available
		/// </summary>
		/// <param name="aForWriting">Only report available if medium is writable</param>
		/// <param name="aWait">Wait for device to become available if checking or busy</param>
        public abstract bool IsRemovableStorageAvailable(bool aForWriting, bool aWait);

		/// <summary>
		/// Returns remaining battery charge in percentage as a number between 0 - 100
		/// or 0 if device can't report charge
		/// </summary>
		public virtual int BatteryChargePercentage()
		{
			return 0;
		}

        public bool OnExternalPower()
        {
            return iOnExternalPower;
        }

		/// <summary>
		/// Returns the number of SIM cards supported by this device
		/// </summary>
		public virtual int NumberOfSimCards()
		{
            // Default implementation returns 1
			return 1;
		}

        /// <summary>
		/// Name of COM port used for GPS
		/// </summary>
		public string GpsComPort
		{
			get { return iGpsComPort; }
		}

		/// <summary>
		/// Baud rate to use for GPS port
		/// </summary>
		public int GpsBaudRate
		{
			get { return iGpsBaudRate; }
		}

		/// <summary>
		/// Gets or sets firmware version of this terminal
		/// </summary>
		public string SoftwareVersion
		{
			get{ return iSoftwareVersion; }
			set{ iSoftwareVersion = value; }
		}

		public byte TerminalTypeValue
		{
			get { return (byte)GetTerminalType(); }
		}

		/// <summary>
		/// Configures the device based on settings
		/// </summary>
		/// <param name="aConfig">Configuration</param>
		public virtual void Configure(DeviceConfig aConfig)
		{
		}

        /// <summary>
		/// Returns whether device is locked down
		/// </summary>
		public virtual bool IsLockedDown()
		{
			// Default implementation returns true
			return true; 
		}

		/// <summary>
		/// Attempts to minimise application
		/// </summary>
		/// <returns>Whether successful</returns>
		public virtual bool MinimiseApp()
		{
			return false;
		}

		/// <summary>
		/// Attempts to restore application after being minimised
		/// </summary>
		/// <param name="aHwnd">Window handle</param>
		/// <returns>Whether successful</returns>
		public virtual bool RestoreApp(IntPtr aHwnd)
		{
			return false;
		}

		public void AddSerialPortToIgnoreForGps(string aPort)
		{
			lock (iSerialPortsToIgnoreForGpsLock)
			{
				// Duplicates are kept out, so a single Remove is enough to clear a port.
				if (!iSerialPortsToIgnoreForGps.Contains(aPort))
				{
					iSerialPortsToIgnoreForGps.Add(aPort);
				}				
			}
		}

		public void RemoveSerialPortToIgnoreForGps(string aPort)
		{
			lock (iSerialPortsToIgnoreForGpsLock)
			{
				iSerialPortsToIgnoreForGps.Remove(aPort);
			}
		}

		public bool SerialPortToBeIgnoredForGps(string aPort)
		{
			lock (iSerialPortsToIgnoreForGpsLock)
			{
				// The all-ports flag overrides the list.
				return iIgnoreAllSerialPortsForGps ||
					   iSerialPortsToIgnoreForGps.Contains(aPort);
			}
		}

		/// <summary>
		/// Translates support external com port number into COM port name
		/// </summary>
		public string ExternalComPortName(int aNumber)
        {
			// Numbers below 1 are treated as port 1.
			if (aNumber < 1) aNumber = 1;
            int port = MapExternalComPort(aNumber);
			// Above 20 gives a BT-PIA name, so 21 becomes "BT-PIA1". Below 10 gives a plain name
			// such as "COM5", and 10 to 20 give the device path form such as "\$device\COM12".
			if (port>KSecurityUniqueIdBytes)
			{
				return "BT-PIA" + (port - KSecurityUniqueIdBytes).ToString();
			}
			else if(port<10)
			{
				return string.Format("COM{0}", port);
			}
			else
			{
				return string.Format("\\$device\\COM{0}", port);
			}
        }

		/// <summary>
		/// Translates support external com port number into COM port name
		/// </summary>
		public string ExternalComPortName(string aName)
		{
			// Names that are null, shorter than 3 characters, not starting with "COM", or without
			// a numeric suffix are returned unchanged, because the exceptions are caught here.
			try
			{
				if (aName.Substring(0, 3) == "COM")
				{
					int port = int.Parse(aName.Substring(3));
					return ExternalComPortName(port);
				}
			}
			catch{}
			return aName;
		}

		/// <summary>
		/// Gets the BT handler object
		/// </summary>
		public BluetoothHandler Bluetooth
		{
			get { return iBluetoothHandler; }
		}

		/// <summary>
		/// Gets the modem handler object
		/// </summary>
		public ModemHandler Modem
		{
			get { return iModemHandler; }
		}

        /// <summary>
        /// Gets the hardware input monitor object
        /// </summary>
        public HardwareInputMonitor HardwareInputMonitor
        {
            get { return iInputMonitor; }
        }

		/// <summary>
		/// Gets the power handler object
		/// </summary>
		public PowerHandler Power
		{
			get { return iPowerHandler; }
		}

		/// <summary>
		/// Gets the pulse handler object
		/// </summary>
		public PulseHandler Pulse
		{
			get { return iPulseHandler; }
            set { iPulseHandler = value; }
		}

		/// <summary>
		/// Enables support for an MTD 670 external modem, disabling the internal one
		/// </summary>
		/// <param name="aComPort">Name of COM port used by external modem, e.g. "COM7"</param>
		public virtual void EnableExternalModem(string aComPort)
		{
			// Default implementation does nothing
		}

        /// <summary>
		/// Launches Gsoft payment terminal application if required.  Invoked when a new job has been allocated.
		/// </summary>
		/// <param name="aVehicle">Allocated vehicle</param>
		/// <param name="aJobNumber">Allocated job number</param>
		public virtual void LaunchGSoftPaymentApp(string aVehicle, long aJobNumber)
		{
			// Default implementation does nothing
		}

		/// <summary>
		/// Get hardware device-specific data
		/// </summary>
		/// <param name="aFingerprint1">First, mainly unique fingerprint </param>
		/// <param name="aFingerprint2">Second, less unique fingerprint to paired with first</param>
		/// <param name="aGuid">GUID or arbitrary unique ID associated with combination of first & second fingerprints</param>
		public virtual void GetDeviceFingerprint(
			out string aFingerprint1,
			out string aFingerprint2,
			out byte[] aGuid)
        {
            aFingerprint1 = String.Empty;
            aFingerprint2 = String.Empty;
            aGuid = null;
        }

        /// <summary>
        /// Store hardware device-specific data
        /// </summary>
        /// <param name="aFingerprint1">First, mainly unique fingerprint </param>
        /// <param name="aFingerprint2">Second, less unique fingerprint to paired with first</param>
        /// <param name="aGuid">GUID or arbitrary unique ID associated with combination of first & second fingerprints</param>
        public virtual void SetDeviceFingerprint(
            string aFingerprint1,
            string aFingerprint2,
            byte[] aGuid)
        {
        }

        /// <summary>
        /// Gets the layout sizes of the screen
        /// </summary>
        public ScreenLogistics ScreenLogistics
        {
            get { return iScreenLogistics; }
        }

        public LEDHandler LED
        {
            get { return iLEDHandler; }
        }

        public BacklightHandler Backlight
        {
            get { return iBacklightHandler; }
        }

        public AudioPlayer AudioPlayer
        {
            get { return iAudioPlayer; }
        }

        public AudioRouting AudioRouting
        {
            get { return iAudioRouting; }
        }

        public SwipeHandler Swipe
        {
            get { return iSwipeHandler; }
        }

        /// <summary>
        /// Gets or sets the serial port the radio modem is open on
        /// </summary>
        public MySerialPort RadioSerialPort
        {
            get { return iRadioSerialPort; }
            set { iRadioSerialPort = value; }
        }

        /// <summary>
        /// Whether this is the cloud driver app (activated from the cloud)
        /// </summary>
        public bool IsCloudApp
        {
            get { return iIsCloudApp; }
        }

        public virtual bool IsDriverCompanion
        {
            get { return false; }
        }

        public virtual bool ExternalModemAvailable
        {
            get { return false; }
        }

        public virtual bool GprsCapable
        {
            get { return false; }
        }

        public virtual GprsType GprsCreationType
        {
            get { return GprsType.Dummy; }
        }

        public virtual bool SupportsSoftwareUpdate
        {
            get { return false; }
        }

        public virtual ProgramMethod ProgrammerType
        {
            get { return ProgramMethod.Serial; }
        }

        public virtual string ProgrammingPort
        {
            get { return "COM1"; }
        }

        public virtual int ProgrammingBaudRate
        {
            get { return 115200; }
        }

        public virtual string CradleRadioModemComPort
        {
            get { return string.Empty; }
        }

        public int FontSizeAdjustment
        {
            // These layout properties require iScreenLogistics, which is set only by
            // FixScreenOrientation in an override.
            get { return iScreenLogistics.GetFontAdjustment(); }
        }

        public int MinimumFontSize
        {
            get { return iScreenLogistics.GetMinimumFontSize(); }
        }

        public int MaximumFontSize
        {
            get { return iScreenLogistics.GetMaximumFontSize(); }
        }

        public Size GeneralGraphicButtonSize
        {
            get { return iScreenLogistics.GetGeneralGraphicButtonSize(); }
        }

        public ImageSize DisplayImageSize
        {
            get { return iScreenLogistics.GetDisplayImageSize(); }
        }

        /// <summary>
        /// Lowest volume (percent) a sound plays at
        /// </summary>
        public virtual int MinimumVolume
        {
            get { return 0; }
        }

        /// <summary>
        /// Audio channels set to maximum volume
        /// </summary>
        public virtual uint VolumeMask
        {
            get { return 0; }
        }

        /// <summary>
        /// Seconds without GPS before the driver is warned, 0 = never
        /// </summary>
        public virtual int NoGpsWarningTime
        {
            get { return 0; }
        }

        public ModemHandler GetModem(int aSimIndex)
        {
            // Both GetModem overloads return the one modem handler whatever the argument.
            return iModemHandler;
        }

        public ModemHandler GetModem(ModemHandler.ModemType aType)
        {
            return iModemHandler;
        }

        /// <summary>
        /// Sets the logger of the internal and/or external modem
        /// </summary>
        public void SetModemLogger(bool aInternal, bool aExternal, DebugLogger aLogger)
        {
            if (aInternal)
            {
                iModemHandler.Logger = aLogger;
            }
        }

        public virtual void InitModem()
        {
        }

        /// <summary>
        /// Sets the radio modem's download mode
        /// </summary>
        public virtual void SetDownloadMode(int aMode)
        {
        }

        /// <summary>
        /// Returns true while no GPS fix has been reported and less than aTimeout seconds have passed since start
        /// </summary>
        public bool WaitingForGpsFix(int aTimeout)
        {
            // Measured from construction of the Device, with aTimeout in seconds, so 30 means
            // 30000 ms. Once a fix is reported this stays false.
            return !iGpsFixReceived && Environment.TickCount - iStartTime < aTimeout * 1000;
        }

        public void OnGpsFix()
        {
            iGpsFixReceived = true;
        }

        /// <summary>
        /// Starts monitoring the light sensor and the audio player every second
        /// </summary>
        public void StartMonitoring()
        {
            // The timer is created once and re-enabled on later calls.
            if (iMonitorTimer == null)
            {
                iMonitorTimer = OpSystem.Current.CreateUiTimer(MonitorTimer_Tick, KMonitorInterval);
            }

            iMonitorTimer.Enabled = true;
        }

        public void StopMonitoring()
        {
            if (iMonitorTimer != null)
            {
                iMonitorTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Sets up the screen's layout for portrait or landscape
        /// </summary>
        public virtual void FixScreenOrientation(bool aPortrait)
        {
        }

        public virtual bool UsingBattery()
        {
            return false;
        }

        /// <summary>
        /// Gets a version string of the given category (see VersionScreen), empty if unknown
        /// </summary>
        public virtual string GetVersionString(string aCategory)
        {
            switch (aCategory)
            {
                case "SoftwareVersion":
                    return iSoftwareVersion;
                case "UniqueId":
                    return GetSecurityUniqueIdString();
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Installs a downloaded software package
        /// </summary>
        public virtual void InstallSoftwarePackage(string aPackagePath)
        {
        }

        private void MonitorTimer_Tick(object sender, EventArgs e)
        {
            iBacklightHandler.MonitorLightSensor();
            iAudioPlayer.Monitor();
        }

        /// <summary>
		/// Override to return actual unique ID for this device
		/// </summary>
		protected abstract byte[] ReallyGetDeviceUniqueId();

        /// <summary>
        /// Override to return the terminal type of this device
        /// </summary>
        protected abstract TerminalType GetTerminalType();

        /// <summary>
		/// Override to return actual unique ID of cradle this device is inserted into
		/// </summary>
		/// <remarks>Default implementation returns UndefinedUniqueId</remarks>
		protected virtual ulong ReallyGetCradleUniqueId()
		{
			return UndefinedUniqueId;
		}

        /// <summary>
        /// Override to return actual security unique ID for this device
        /// </summary>
        /// <remarks>Default implementation returns GetDeviceUniqueId()</remarks>
        protected virtual byte[] ReallyGetSecurityUniqueId()
        {
            // GetDeviceUniqueId never returns null, so GetSecurityUniqueId always has source bytes
            // from this default.
            return GetDeviceUniqueId();
        }

        /// <summary>
		/// Override to map onboard modems port number between 1 and 4 onto actual external port number
		/// </summary>
		/// <remarks>Default implementation returns the same number mapped in</remarks>
		protected virtual int MapExternalComPort(int aNumber)
        {
            // Values returned above 20 are shown as BT-PIA ports by ExternalComPortName.
            return aNumber;
        }

    }
}
