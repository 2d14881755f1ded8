/*
 * Gathers sixteen parameter groups as the rows of a table data source and gives every parameter,
 * across all of them, a single place to be looked up, set and counted. The constructor builds each
 * group, adds them in a fixed order and then sorts the rows, so a row's position can differ from
 * the order it was added in. The typed properties return the same group objects whatever their
 * position. The static Current field is the instance that other code reads, for example
 * CommandParameters when deciding on compressed commands; it is not assigned here.
 */
using Zaltelio.Data;
using Zaltelio.Core;
using Zaltelio.Devices;
using Zaltelio.Core.Bluetooth.Pia;

namespace Zaltelio.Parameters
{
	public class Configuration : TableDataSource
	{
		/// <summary>
		/// Must be assigned by whoever creates the configuration. Readers such as
		/// CommandParameters.UseCompressedCommands dereference it without a null check.
		/// </summary>
		public static Configuration Current;

		public ParameterTypesDataRow this[int pos]
		{
			// The cast holds because only ParameterTypesDataRow groups are added in
			// AddParameterTypes.
			get { return (ParameterTypesDataRow)base[pos]; }
		}

		public Configuration()
		{
			iMeterParameters = new MeterParameters();
			iMapParameters = new MapParameters();
			iJobParameters = new JobParameters();
			iMessageParameters = new MessageParameters();
			iIdentityParameters = new IdentityParameters();
			iCommParameters = new CommParameters();
			iRadioParameters = new RadioParameters();
			iAutoPlotParameters = new AutoPlotParameters();
			iPingParameters = new PingParameters();
			iAckRetryParameters = new AckRetryParameters();
			iCommandParameters = new CommandParameters();
			iChannelParameters = new ChannelParameters();
			iGpsParameters = new GpsParameters();
			iSwipeParameters = new SwipeParameters();
			iEmergencyParameters = new EmergencyParameters();
			iMiscParameters = new MiscParameters();

			// Rows must be added only after every field is built, and sorting comes last so that
			// it sees all sixteen rows.
			AddParameterTypes();

			Sort();
		}

		public void InitCachedParameters()
		{
			int count = Count;
			// Passes the call on to each row in its sorted order.
			for (int pos = 0; pos < count; pos++)
				this[pos].InitCachedParameters();
		}

		public void SetParameter(ushort aNumber, string aValue)
		{
			Parameter parameter = GetParameter(aNumber);
			// An id that matches no parameter is ignored silently; the string is converted by the
			// parameter's own SetValueByString.
			if (parameter != null)
                parameter.SetValueByString(aValue);
		}

		/// <summary>
		/// Searches row by row in sorted order and, within each row, in registration order,
		/// returning the first parameter whose (ushort)Id equals aNumber. If two parameters share
		/// an id, only the first one found is reachable. Returns null when none matches; each call
		/// walks every parameter until it finds a match.
		/// </summary>
		public Parameter GetParameter(ushort aNumber)
		{
			int count = Count;
			for (int pos = 0; pos < count; pos++)
			{
				ParameterTypesDataRow ptdr = this[pos];
				ParametersDataSource pds = ptdr.Parameters;

				int parametersCount = pds.Count;
				for (int parametersPos = 0; parametersPos < parametersCount; parametersPos++)
				{
					Parameter parameter = pds[parametersPos];
					if ((ushort)parameter.Id == aNumber)
						return parameter;
				}
			}
			return null;
		}

		public int ParameterCount()
		{
			int count = 0;
			int rowCount = Count;
			for (int rowPos = 0; rowPos < rowCount; rowPos++)
			{
				// The total is the sum of each row's own count.
				count += this[rowPos].ParameterCount();
			}
			return count;
		}

		public DeviceConfig GetDeviceConfig()
		{
			return new DeviceConfig() {
			    MeterComPort = iMeterParameters.ComPort,
                UsbMode = iMiscParameters.UsbMode,
				RadioEnabled = iRadioParameters.Enabled,
				PanicEnabled = iEmergencyParameters.PanicButton,
				UsingMeterInput = iMeterParameters.UsingDefaultMeter && (iMeterParameters.MeterOnOffAction != MeterOnOffActionType.None),
				EnableAndroidSimSwitch = iCommParameters.EnableAndroidSimSwitch
			};
		}

		public BtPiaConfig GetBtPiaConfig()
		{
			BtPiaConfig btPiaConfig = new BtPiaConfig();

			btPiaConfig.SeatSensorGpIn = iMeterParameters.SeatSensorGpIn;
			btPiaConfig.EnableBtPiaRelay = iMiscParameters.EnableBtPiaRelay;
			// Requires 1200 baud only when both conditions hold: the meter is that one meter type,
			// and its com port name starts with the BT-PIA prefix.
			btPiaConfig.Require1200Baud = (iMeterParameters.MeterType == MeterType.Microtax06 && iMeterParameters.ComPort.StartsWith("BT-PIA"));

			return btPiaConfig;
		}

		private void AddParameterTypes()
		{
			Add(iMeterParameters);
			Add(iMapParameters);
			Add(iJobParameters);
			Add(iMessageParameters);
			Add(iIdentityParameters);
			Add(iCommParameters);
			Add(iRadioParameters);
			Add(iAutoPlotParameters);
			Add(iPingParameters);
			Add(iAckRetryParameters);
			Add(iCommandParameters);
			Add(iChannelParameters);
			Add(iGpsParameters);
			Add(iSwipeParameters);
			Add(iEmergencyParameters);
			Add(iMiscParameters);
		}

		/// <summary>
		/// These members hide the base versions with new. They only cast the base results, so calls
		/// made through a base-typed reference skip the cast but act on the same selection.
		/// </summary>
		public new ParameterTypesDataRow SelectedItem
		{
			get { return (ParameterTypesDataRow)base.SelectedItem; }
		}

		public new ParameterTypesDataRow MoveSelectedTop()
		{
			return (ParameterTypesDataRow)base.MoveSelectedTop();
		}

		public new ParameterTypesDataRow MoveSelectedUp()
		{
			return (ParameterTypesDataRow)base.MoveSelectedUp();
		}

		public new ParameterTypesDataRow MoveSelectedDown()
		{
			return (ParameterTypesDataRow)base.MoveSelectedDown();
		}

		public new ParameterTypesDataRow MoveSelectedBottom()
		{
			return (ParameterTypesDataRow)base.MoveSelectedBottom();
		}

		/// <summary>
		/// The typed accessors return the same objects that sit in the rows, so a change made
		/// through a row or through GetParameter is seen here, and the other way round.
		/// </summary>
		public MeterParameters Meter
		{
			get { return iMeterParameters; }
		}

		public MapParameters Map
		{
			get { return iMapParameters; }
		}

		public JobParameters Job
		{
			get { return iJobParameters; }
		}

		public MessageParameters Message
		{
			get { return iMessageParameters; }
		}

		public IdentityParameters Identity
		{
			get { return iIdentityParameters; }
		}

		public CommParameters Comm
		{
			get { return iCommParameters; }
		}

		public RadioParameters Radio
		{
			get { return iRadioParameters; }
		}

		public AutoPlotParameters AutoPlot
		{
			get { return iAutoPlotParameters; }
		}

		public PingParameters Ping
		{
			get { return iPingParameters; }
		}

		public AckRetryParameters AckRetry
		{
			get { return iAckRetryParameters; }
		}

		public CommandParameters Command
		{
			get { return iCommandParameters; }
		}

		public ChannelParameters ChannelChange
		{
			get { return iChannelParameters; }
		}

		public GpsParameters Gps
		{
			get { return iGpsParameters; }
		}

		public SwipeParameters Swipe
		{
			get { return iSwipeParameters; }
		}

		public EmergencyParameters Emergency
		{
			get { return iEmergencyParameters; }
		}

		public MiscParameters Misc
		{
			get { return iMiscParameters; }
		}

		/// <summary>
		/// Each field is built once in the constructor and never replaced, so the typed accessors
		/// and the table rows always point to the same objects.
		/// </summary>
		private MeterParameters iMeterParameters;
		private MapParameters iMapParameters;
		private JobParameters iJobParameters;
		private MessageParameters iMessageParameters;
		private IdentityParameters iIdentityParameters;
		private CommParameters iCommParameters;
		private RadioParameters iRadioParameters;
		private AutoPlotParameters iAutoPlotParameters;
		private PingParameters iPingParameters;
		private AckRetryParameters iAckRetryParameters;
		private CommandParameters iCommandParameters;
		private ChannelParameters iChannelParameters;
		private GpsParameters iGpsParameters;
		private SwipeParameters iSwipeParameters;
		private EmergencyParameters iEmergencyParameters;
		private MiscParameters iMiscParameters;
	}
}
