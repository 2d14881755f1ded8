/*
 * Holds the command-handling settings as byte parameters registered in the base row's Parameters
 * collection, and exposes them as read-only properties. Two properties work out a flag rather than
 * returning a stored byte: one tests a single bit of the fare screen mode, and the other also
 * reads the global Configuration.Current comm protocol mode.
 */
using Zaltelio.Core;
using Zaltelio.Data;

namespace Zaltelio.Parameters
{
	public class CommandParameters : ParameterTypesDataRow
	{
		public byte CommandRetries
		{
			get { return iCommandRetries.Value; }
		}
		public byte RepeatTimeout
		{ 
			get { return iRepeatTimeout.Value; }
		}
		public byte SettingsMap
		{ 
			get { return iSettingsMap.Value; }
		}
		public byte FareScreenMode
		{ 
			get { return iFareScreenMode.Value; }
		}
		public bool FareScreenShowsGratuity
		{ 
			// Only the TipWithFare bit is tested, so any other bits set in the fare screen mode
			// have no effect on this result.
			get { return (iFareScreenMode.Value & (byte)Globals.FareScreenMode.TipWithFare) != 0; }
		}
		public bool UseCompressedCommands
		{ 
			get
			{ 
				// A nonzero comm protocol mode turns compressed commands on whatever the
				// extended-commands bit holds. Configuration.Current must already be assigned, or
				// reading it here throws a NullReferenceException.
				return ((byte)Configuration.Current.Comm.ProtocolMode != 0)
					|| ((iExtendedCommands.Value & (byte)Globals.ExtendedCommands.UseCompressedCommands) != 0); 
			}
		}

		public CommandParameters() : base("ParametersType.Commands")
		{
			iCommandRetries = new ByteParameter(ParameterIds.Command_CommandRetries, "Parameter.Command.CommandRetries", 3);
			iRepeatTimeout = new ByteParameter(ParameterIds.Command_RepeatTimeout, "Parameter.Command.RepeatTimeout", 15);
			iSettingsMap = new ByteParameter(ParameterIds.Command_SettingsMap, "Parameter.Command.SettingsMap", 0);
			iFareScreenMode = new ByteParameter(ParameterIds.Command_FareScreenMode, "Parameter.Command.FareScreenMode", 0);
			// The default sets the compressed-commands bit, so compressed commands are on unless a
			// stored value clears that bit.
			iExtendedCommands = new ByteParameter(ParameterIds.Command_ExtendedCommands, "Parameter.Command.ExtendedCommands", (byte)Globals.ExtendedCommands.UseCompressedCommands);

			// Registering each parameter is what lets Configuration.GetParameter find it by id and
			// lets SetParameter change it; a parameter left out here could not be looked up that
			// way.
			Parameters.Add(iCommandRetries);
			Parameters.Add(iRepeatTimeout);
			Parameters.Add(iSettingsMap);
			Parameters.Add(iFareScreenMode);
			Parameters.Add(iExtendedCommands);
		}

		private ByteParameter iCommandRetries;
		private ByteParameter iRepeatTimeout;
		private ByteParameter iSettingsMap;
		private ByteParameter iFareScreenMode;
		private ByteParameter iExtendedCommands;
	}
}
