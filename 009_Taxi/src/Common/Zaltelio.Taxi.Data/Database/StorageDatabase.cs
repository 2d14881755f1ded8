/*
 * Holds one instance of each storage class and exposes it through a read-only property, so every
 * caller that reaches a storage through the same StorageDatabase shares that instance and its
 * state. The string constants are file names that the storage classes pass to their base class, as
 * TxStatsStorage does with TxStatsFilename. All storages are created together in the constructor
 * and the private fields are never reassigned in this class, so no property returns null once
 * construction has finished.
 */
namespace Zaltelio.Taxi.Data.Database
{
    /// <summary>
    /// Internal container, while the storage types it hands out are public classes, so other code
    /// in this assembly gets storages through here rather than building its own.
    /// </summary>
    internal class StorageDatabase
    {
        /// <summary>
        /// File name given to a storage's base constructor; changing a value points that storage at
        /// a different file, and anything already saved under the old name is no longer found by
        /// it.
        /// </summary>
        public const string AutoChChFilename = "AAA";
        public const string BluetoothFilename = "BBB";
        public const string BluetoothDevicesFilename = "BBC";
        public const string CommandsFilename = "CCC";
        public const string ConfigSecurityFilename = "DDD";
        public const string CurrentJobActionFilename = "EEE";
        public const string CustomDestinationFilename = "FFF";
        public const string DriverMessagesFilename = "GGG";
        public const string ZonesFilename = "HHH";
        public const string MessagesFilename = "III";
        public const string MessageDataFilename = "IIJ";
        public const string MeterTotalizerFilename = "JJJ";
        public const string JobDataNewFilename = "JJK";
        public const string JobsOldFilename = "KKK";
        public const string PulseCalibrationFilename = "LLL";
        public const string TxStatsFilename = "MMM";
        public const string VolumesFilename = "NNN";
        public const string ZonePointsFilename = "OOO";
        public const string ParameterFilename = "PPP";
        public const string DeviceSecurityFilename = "QQQ";
        public const string BrightnessFilename = "RRR";
        public const string ShortcutsFilename = "SSS";
        public const string ExternalCardTransactionFilename = "TTT";
        public const string JobsFilename = "UUU";
        public const string AirportsFilename = "VVV";
        public const string JobDataOldFilename = "WWW";
        public const string MapConfigFilename = "XXX";
        public const string SignatureFilename = "YYY";
        public const string JobDataFilename = "ZZZ";

        /// <summary>
        /// One field per storage, set only in the constructor and read only through the matching
        /// property below.
        /// </summary>
        private AirportsStorage iAirportsStorage;
        private BluetoothDevicesStorage iBluetoothDevicesStorage;
        private BrightnessStorage iBrightnessStorage;
        private JobsStorage iJobsStorage;
        private MessagesStorage iMessagesStorage;
        private CommandsStorage iCommandsStorage;
        private DriverMessagesStorage iDriverMessagesStorage;
        private CurrentJobActionStorage iCurrentJobActionStorage;
        private CustomDestinationStorage iCustomDestinationStorage;
        private ParameterStorage iParameterStorage;
        private MeterTotalizerStorage iMeterTotalizerStorage;
        private PulseCalibrationStorage iPulseCalibrationStorage;
        private VolumesStorage iVolumesStorage;
        private ExternalCardTransactionStorage iExternalCardTransactions;
        private MapConfigStorage iMapConfig;
        private ShortcutsStorage iShortcuts;
        private TxStatsStorage iTxStatsStorage;
        private ZonesStorage iZonesStorage;
        private ZonePointsStorage iZonePointsStorage;
        private AutoChChStorage iAutoChChStorage;
        private ConfigSecurityStorage iConfigSecurityStorage;
        private DeviceSecurityStorage iDeviceSecurityStorage;
        private SignatureStorage iSignatureStorage;

        public AirportsStorage Airports
        {
            get { return iAirportsStorage; }
        }

        public BluetoothDevicesStorage BluetoothDevices
        {
            get { return iBluetoothDevicesStorage; }
        }

        public BrightnessStorage Brightness
        {
            get { return iBrightnessStorage; }
        }

        /// <summary>
        /// Property name differs from the type: JobHistory returns the JobsStorage instance.
        /// </summary>
        public JobsStorage JobHistory
        {
            get { return iJobsStorage; }
        }

        /// <summary>
        /// Property name differs from the type: MessageHistory returns the MessagesStorage
        /// instance.
        /// </summary>
        public MessagesStorage MessageHistory
        {
            get { return iMessagesStorage; }
        }

        public CommandsStorage Commands
        {
            get { return iCommandsStorage; }
        }

        public DriverMessagesStorage DriverMessages
        {
            get { return iDriverMessagesStorage; }
        }

        public CurrentJobActionStorage CurrentJobActions
        {
            get { return iCurrentJobActionStorage; }
        }

        public CustomDestinationStorage CustomDestinations
        {
            get { return iCustomDestinationStorage; }
        }

        public ParameterStorage Parameters
        {
            get { return iParameterStorage; }
        }

        public MeterTotalizerStorage MeterTotalizer
        {
            get { return iMeterTotalizerStorage; }
        }

        public PulseCalibrationStorage PulseCalibration
        {
            get { return iPulseCalibrationStorage; }
        }

        public VolumesStorage Volumes
        {
            get { return iVolumesStorage; }
        }

        public ExternalCardTransactionStorage ExternalCardTransactions
        {
            get { return iExternalCardTransactions; }
        }

        public MapConfigStorage MapConfig
        {
            get { return iMapConfig; }
        }

        public ShortcutsStorage Shortcuts
        {
            get { return iShortcuts; }
        }

        public TxStatsStorage TxStats
        {
            get { return iTxStatsStorage; }
        }

        public ZonesStorage Zones
        {
            get { return iZonesStorage; }
        }

        public ZonePointsStorage ZonePoints
        {
            get { return iZonePointsStorage; }
        }

        public AutoChChStorage AutoChCh
        {
            get { return iAutoChChStorage; }
        }
        
        public ConfigSecurityStorage ConfigSecurity
        {
            get { return iConfigSecurityStorage; }
        }

        public DeviceSecurityStorage DeviceSecurity
        {
            get { return iDeviceSecurityStorage; }
        }

        /// <summary>
        /// Property has the same name as its type, so inside this class SignatureStorage refers to
        /// the property unless a type is expected.
        /// </summary>
        public SignatureStorage SignatureStorage
        {
            get { return iSignatureStorage; }
        }

        /// <summary>
        /// Creates every storage up front, so each one is built here, even those a caller never
        /// uses; each storage constructor supplies its own file-name constant to its base, as
        /// TxStatsStorage shows.
        /// </summary>
        public StorageDatabase()
        {
            iAirportsStorage = new AirportsStorage();
            iBluetoothDevicesStorage = new BluetoothDevicesStorage();
            iBrightnessStorage = new BrightnessStorage();
            iJobsStorage = new JobsStorage();
            iMessagesStorage = new MessagesStorage();
            iCommandsStorage = new CommandsStorage();
            iDriverMessagesStorage = new DriverMessagesStorage();
            iCurrentJobActionStorage = new CurrentJobActionStorage();
            iCustomDestinationStorage = new CustomDestinationStorage();
            iParameterStorage = new ParameterStorage();
            iMeterTotalizerStorage = new MeterTotalizerStorage();
            iPulseCalibrationStorage = new PulseCalibrationStorage();
            iVolumesStorage = new VolumesStorage();
            iExternalCardTransactions = new ExternalCardTransactionStorage();
            iMapConfig = new MapConfigStorage();
            iShortcuts = new ShortcutsStorage();
            iTxStatsStorage = new TxStatsStorage();
            iZonesStorage = new ZonesStorage();
            iZonePointsStorage = new ZonePointsStorage();
            iAutoChChStorage = new AutoChChStorage();
            iConfigSecurityStorage = new ConfigSecurityStorage();
            iDeviceSecurityStorage = new DeviceSecurityStorage();
            iSignatureStorage = new SignatureStorage();
        }
    }
}
