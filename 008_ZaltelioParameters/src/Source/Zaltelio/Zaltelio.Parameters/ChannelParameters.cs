/*
 * Holds the radio channel-change settings: the change mode, timeouts, the voice channel, up to
 * three data channels, backup depth and plan, NAK handling and the radio voice mode. Each value is
 * stored as a byte or UInt16 parameter registered in the base row's Parameters collection. The
 * properties return the stored values, cast to their enum where one applies. UsingGeography and
 * UsingList group the change-mode values into broader tests for callers.
 */
using System;
using Zaltelio.Core;
using Zaltelio.Data;

namespace Zaltelio.Parameters
{
	public class ChannelParameters : ParameterTypesDataRow
	{
		public Globals.ChannelChangeMode ChangeChannelMode
		{
			// The cast does not check its value, so a stored byte with no named ChannelChangeMode
			// still casts, and both UsingGeography and UsingList then return false.
			get { return (Globals.ChannelChangeMode)(iChangeChannelMode.Value); }
		}
		public bool UsingGeography
		{
			get 
			{ 
				Globals.ChannelChangeMode mode = ChangeChannelMode;

				// Zone changing and both list modes count as geographic. UsingList accepts only
				// the two list modes, so whenever UsingList is true UsingGeography is true as
				// well.
				return mode == Globals.ChannelChangeMode.ZoneChanging
					|| mode == Globals.ChannelChangeMode.UseList
					|| mode == Globals.ChannelChangeMode.UseNewList; 
			}
		}
		public bool UsingList
		{
			get
			{
				Globals.ChannelChangeMode mode = ChangeChannelMode;
				return mode == Globals.ChannelChangeMode.UseList || mode == Globals.ChannelChangeMode.UseNewList;
			}
		}
		/// <summary>
		/// Returned exactly as stored; no unit conversion is done here.
		/// </summary>
		public UInt16 ChangeTimeout
		{ 
			get { return iChangeTimeout.Value; }
		}
		public byte VoiceChannel
		{ 
			get { return iVoiceChannel.Value; }
		}
		public byte RadioDataChannel1
		{ 
			get { return iRadioDataChannel1.Value; }
		}
		public byte RadioDataChannel2
		{ 
			get { return iRadioDataChannel2.Value; }
		}
		public byte RadioDataChannel3
		{ 
			get { return iRadioDataChannel3.Value; }
		}
		public byte ChannelBackupDepth
		{ 
			get { return iChannelBackupDepth.Value; }
		}
		public byte ChangeNakCount
		{ 
			get { return iChangeNakCount.Value; }
		}
		public UInt16 ChangeNakTimeout
		{ 
			get { return iChangeNakTimeout.Value; }
		}
		public UInt16 ChangeNoCommTime
		{ 
			get { return iChangeNoCommTime.Value; }
		}
        public Globals.RadioVoiceMode RadioVoiceMode
        {
            // The cast does not check its value, the same as ChangeChannelMode.
            get { return (Globals.RadioVoiceMode)iRadioVoiceMode.Value; }
        }
		public byte BackupPlan
		{ 
			get { return iBackupPlan.Value; }
		}

		public ChannelParameters() : base("ParametersType.Channel")
		{
            // Defaults: Normal change mode, the Voice channel for voice, DataA for the first data
            // channel, no backup depth and the Normal backup action.
            iChangeChannelMode = new ByteParameter(ParameterIds.Channel_ChangeMode, "Parameter.Channel.ChangeMode", (byte)Globals.ChannelChangeMode.Normal);
			// This id is a cast number rather than a named ParameterIds member. GetParameter
			// compares (ushort)Id, so SetParameter finds this parameter when it is given 0x0080.
			iChangeTimeout = new UInt16Parameter((ParameterIds)0x0080, "Parameter.Channel.ChangeTimeout", 30);
            iVoiceChannel = new ByteParameter(ParameterIds.Channel_VoiceChannel, "Parameter.Channel.VoiceChannel", (byte)Globals.RadioChannel.Voice);
            iRadioDataChannel1 = new ByteParameter(ParameterIds.Channel_DataChannel1, "Parameter.Channel.DataChannel1", (byte)Globals.RadioChannel.DataA);
            // Data channels 2 and 3 default to None, so only the first data channel is set up by
            // default.
            iRadioDataChannel2 = new ByteParameter(ParameterIds.Channel_DataChannel2, "Parameter.Channel.DataChannel2", (byte)Globals.RadioChannel.None);
            iRadioDataChannel3 = new ByteParameter(ParameterIds.Channel_DataChannel3, "Parameter.Channel.DataChannel3", (byte)Globals.RadioChannel.None);
			iChannelBackupDepth = new ByteParameter(ParameterIds.Channel_BackupDepth, "Parameter.Channel.BackupDepth", (byte)Globals.ChannelBackupDepth.None);
			// The NAK count defaults to 1, and the NAK and no-comm timeouts below default to 60
			// and 120.
			iChangeNakCount = new ByteParameter(ParameterIds.Channel_ChangeNakCount, "Parameter.Channel.ChangeNakCount", 1);
			iChangeNakTimeout = new UInt16Parameter((ParameterIds)0x0086, "Parameter.Channel.ChangeNakTimeout", 60);
            iChangeNoCommTime = new UInt16Parameter((ParameterIds)0x0081, "Parameter.Channel.ChangeNoCommTime", 120);
            iRadioVoiceMode = new ByteParameter(ParameterIds.Channel_RadioVoiceMode, "Parameter.Channel.RadioVoiceMode", (byte)Globals.RadioVoiceMode.SubVocalDigital);
			iBackupPlan = new ByteParameter(ParameterIds.Channel_BackupPlan, "Parameter.Channel.BackupPlan", (byte)Globals.ChannelBackupAction.Normal);

			// Every parameter built above is registered here. Within a row, GetParameter checks
			// parameters in this order.
			Parameters.Add(iChangeChannelMode);
			Parameters.Add(iChangeTimeout);
			Parameters.Add(iVoiceChannel);
			Parameters.Add(iRadioDataChannel1);
			Parameters.Add(iRadioDataChannel2);
			Parameters.Add(iRadioDataChannel3);
			Parameters.Add(iChannelBackupDepth);
			Parameters.Add(iChangeNakCount);
			Parameters.Add(iChangeNakTimeout);
            Parameters.Add(iChangeNoCommTime);
            Parameters.Add(iRadioVoiceMode);
			Parameters.Add(iBackupPlan);
		}

        /// <summary>
        /// Each field is the only reference this class uses to read its value; the same object is
        /// also held in Parameters, so a value set through SetParameter shows up in these
        /// properties.
        /// </summary>
        private ByteParameter iChangeChannelMode;
        private UInt16Parameter iChangeTimeout;
        private ByteParameter iVoiceChannel;
        private ByteParameter iRadioDataChannel1;
        private ByteParameter iRadioDataChannel2;
        private ByteParameter iRadioDataChannel3;
        private ByteParameter iChannelBackupDepth;
        private ByteParameter iChangeNakCount;
        private UInt16Parameter iChangeNakTimeout;
        private UInt16Parameter iChangeNoCommTime;
        private ByteParameter iRadioVoiceMode;
		private ByteParameter iBackupPlan;
	}
}
