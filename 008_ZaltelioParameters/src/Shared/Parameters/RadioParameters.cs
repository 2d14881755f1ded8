/*
 * Holds the radio link settings as one parameter row. These cover the protocol, the serial port,
 * sync words kept as hex text, channel-busy handling, DCP levels with up to three presets, GPIO
 * pin and polarity pairs, watchdog and disconnect warning. The constructor creates each typed
 * parameter with its default and adds it to the base Parameters collection, and the getters then
 * read those same objects. Some getters derive values: hex words are parsed, the port name is
 * mapped through Device.Current, the busy level is fixed in GhostDuplex mode, and DCP levels are
 * picked by the preset mode. DcpPresetMode is the only writable property.
 */
using Zaltelio.Data;
using Zaltelio.Devices;
using static Zaltelio.Parameters.Globals;

namespace Zaltelio.Parameters
{
    public class RadioParameters : ParameterTypesDataRow
    {
        /// <summary>
        /// Holds the protocol as a raw byte; ProtocolType casts it, and Enabled and IsSerialRadio
        /// derive from that cast.
        /// </summary>
        private ByteParameter iProtocolType;
        public RadioProtocolType ProtocolType
        {
            get { return (RadioProtocolType)iProtocolType.Value; }
        }

        public bool Enabled
        {
            // True for every stored value except Disabled, including numbers with no named
            // RadioProtocolType member.
            get { return RadioProtocolType.Disabled != ProtocolType; }
        }

        public bool IsSerialRadio
        {
            // Only HighSpeed and Serial count, so any other enabled protocol gives false here
            // while Enabled is still true.
            get { return RadioProtocolType.HighSpeed == ProtocolType || RadioProtocolType.Serial == ProtocolType; }
        }

        private StringParameter iComPort;
        public string ComPort
        {
            // The stored text is not returned directly: Device.Current.ExternalComPortName maps
            // it, so with the default "COM1" the result is whatever the current device gives for
            // that name.
            get { return Device.Current.ExternalComPortName(iComPort.Value); }
        }

        private Int32Parameter iComPortBaudRate;
        public int ComPortBaudRate
        {
            get { return iComPortBaudRate.Value; }
        }

        /// <summary>
        /// The four word properties keep their values as hex text and parse on every read, e.g. the
        /// default "7D4C" gives 0x7D4C = 32076; the Rx default "4C7D" holds the same two bytes in
        /// swapped order and gives 19581.
        /// </summary>
        private StringParameter iTxSyncWord;
        public ushort TxSyncWord
        {
            get { return ParseHex(iTxSyncWord.Value); }
        }

        /// <summary>
        /// The default "0000" parses to 0, the same value ParseHex returns for unparsable text, so
        /// a zero here does not show whether the stored text was valid.
        /// </summary>
        private StringParameter iTxSyntWord;
        public ushort TxSyntWord
        {
            get { return ParseHex(iTxSyntWord.Value); }
        }

        private StringParameter iRxSyncWord;
        public ushort RxSyncWord
        {
            get { return ParseHex(iRxSyncWord.Value); }
        }

        private StringParameter iRxSyntWord;
        public ushort RxSyntWord
        {
            get { return ParseHex(iRxSyntWord.Value); }
        }

        private Int32Parameter iChannelBusyLevel;
        public int ChannelBusyLevel
        {
            get
            {
                // The protocol mode is read from Configuration.Current on every call, so a change
                // of mode takes effect on the next read without rebuilding this row.
                Protocol mode = Configuration.Current.Comm.ProtocolMode;
                if (Protocol.GhostDuplex == mode)
                {
                    // In GhostDuplex mode the level is fixed at 4 and the stored parameter is not
                    // consulted at all.
                    return 4;
                }
                return iChannelBusyLevel.Value;
            }
        }

        /// <summary>
        /// Stored as a short, so it can hold at most 32767; the default of 10000 is within that
        /// range.
        /// </summary>
        private Int16Parameter iChannelBusyTimeout;
        public short ChannelBusyTimeout
        {
            get { return iChannelBusyTimeout.Value; }
        }

        private Int32Parameter iChannelFreeAfterBusyDelay;
        public int ChannelFreeAfterBusyDelay
        {
            get { return iChannelFreeAfterBusyDelay.Value; }
        }

        private Int32Parameter iBaudRate;
        public int BaudRate
        {
            get { return iBaudRate.Value; }
        }

        private ByteParameter iRiseTime;
        public byte RiseTime
        {
            get { return iRiseTime.Value; }
        }

        private ByteParameter iFallTime;
        public byte FallTime
        {
            get { return iFallTime.Value; }
        }
        
        private ByteParameter iRiseTimeMultiplier;
        public byte RiseTimeMultiplier
        {
            get { return iRiseTimeMultiplier.Value; }
        }

        private ByteParameter iDcpTxLevel;
        public byte DcpTxLevel
        {
            // Not read from iDcpTxLevel directly: the preset mode picks the field through
            // GetDcpTxLevel, e.g. preset 0 (the default) gives iDcpTxLevel with default 19, preset
            // 2 gives iDcpTxLevel2, preset 3 gives iDcpTxLevel3.
            get { return GetDcpTxLevel(iDcpPresetMode.Value); }
        }
        
        private ByteParameter iDcpRxLevel;
        public byte DcpRxLevel
        {
            // Same selection as DcpTxLevel over the Rx fields; preset 0 gives iDcpRxLevel with
            // default 26, while 2 and 3 give the level-2 and level-3 fields, which default to 0.
            get { return GetDcpRxLevel(iDcpPresetMode.Value); }
        }

        /// <summary>
        /// These four have no property of their own and are reached only through GetDcpTxLevel and
        /// GetDcpRxLevel.
        /// </summary>
        private ByteParameter iDcpTxLevel2;
        private ByteParameter iDcpRxLevel2;
        private ByteParameter iDcpTxLevel3;
        private ByteParameter iDcpRxLevel3;

        private ByteParameter iDcpPresetMode;
        public byte DcpPresetMode
        {
            get { return iDcpPresetMode.Value; }
            // Writes into the parameter object itself, so the next read of DcpTxLevel or
            // DcpRxLevel switches to the fields of the new preset.
            set { iDcpPresetMode.Value = value; }
        }

        /// <summary>
        /// Read only through GetRadioType; all three default to an empty string.
        /// </summary>
        private StringParameter iRadioType1;
        private StringParameter iRadioType2;
        private StringParameter iRadioType3;

        /// <summary>
        /// This and the GpIn/GpOut and Polarity pairs below return the stored byte unchanged; no
        /// pin or polarity mapping is done in this class.
        /// </summary>
        private ByteParameter iChannelBusyGpIn;
        public byte ChannelBusyGpIn
        {
            get { return iChannelBusyGpIn.Value; }
        }

        private ByteParameter iChannelBusyPolarity;
        public byte ChannelBusyPolarity
        {
            get { return iChannelBusyPolarity.Value; }
        }

        private ByteParameter iChSelectBit1GpOut;
        public byte ChSelectBit1GpOut
        {
            get { return iChSelectBit1GpOut.Value; }
        }

        private ByteParameter iChSelectBit1Polarity;
        public byte ChSelectBit1Polarity
        {
            get { return iChSelectBit1Polarity.Value; }
        }

        private ByteParameter iChSelectBit2GpOut;
        public byte ChSelectBit2GpOut
        {
            get { return iChSelectBit2GpOut.Value; }
        }

        private ByteParameter iChSelectBit2Polarity;
        public byte ChSelectBit2Polarity
        {
            get { return iChSelectBit2Polarity.Value; }
        }

        private ByteParameter iChSelectBit3GpOut;
        public byte ChSelectBit3GpOut
        {
            get { return iChSelectBit3GpOut.Value; }
        }

        private ByteParameter iChSelectBit3Polarity;
        public byte ChSelectBit3Polarity
        {
            get { return iChSelectBit3Polarity.Value; }
        }

        private ByteParameter iDataPttGpOut;
        public byte DataPttGpOut
        {
            get { return iDataPttGpOut.Value; }
        }

        private ByteParameter iDataPttPolarity;
        public byte DataPttPolarity
        {
            get { return iDataPttPolarity.Value; }
        }

        private ByteParameter iVoicePttGpOut;
        public byte VoicePttGpOut
        {
            get { return iVoicePttGpOut.Value; }
        }

        private ByteParameter iVoicePttPolarity;
        public byte VoicePttPolarity
        {
            get { return iVoicePttPolarity.Value; }
        }

        private ByteParameter iMicPttSenseGpIn;
        public byte MicPttSenseGpIn
        {
            get { return iMicPttSenseGpIn.Value; }
        }

        private ByteParameter iMicPttSensePolarity;
        public byte MicPttSensePolarity
        {
            get { return iMicPttSensePolarity.Value; }
        }

        private ByteParameter iMuteMicGpOut;
        public byte MuteMicGpOut
        {
            get { return iMuteMicGpOut.Value; }
        }

        private ByteParameter iMuteMicPolarity;
        public byte MuteMicPolarity
        {
            get { return iMuteMicPolarity.Value; }
        }

        private ByteParameter iMutePaGpOut;
        public byte MutePaGpOut
        {
            get { return iMutePaGpOut.Value; }
        }

        private ByteParameter iMutePaPolarity;
        public byte MutePaPolarity
        {
            get { return iMutePaPolarity.Value; }
        }

        private ByteParameter iEmergencyMicGpOut;
        public byte EmergencyMicGpOut
        {
            get { return iEmergencyMicGpOut.Value; }
        }

        private ByteParameter iEmergencyMicPolarity;
        public byte EmergencyMicPolarity
        {
            get { return iEmergencyMicPolarity.Value; }
        }

        private ByteParameter iEarlyPtt;
        public byte EarlyPtt
        {
            get { return iEarlyPtt.Value; }
        }

        private ByteParameter iChannelBusyMode;
        public byte ChannelBusyMode
        {
            get { return iChannelBusyMode.Value; }
        }
        public bool ChannelBusyModeGated
        {
            // Bit 0 of the mode byte; with the default 3 both this and ChannelBusyModeIntelligent
            // are true, and a value of 2 leaves only Intelligent set.
            get { return !(0 == (iChannelBusyMode.Value & 1)); }
        }
        public bool ChannelBusyModeIntelligent
        {
            // Bit 1 of the mode byte; higher bits are ignored by both flags, so e.g. 6 reads as
            // Intelligent only.
            get { return !(0 == (iChannelBusyMode.Value & 2)); }
        }

        private ByteParameter iWatchdogTimeout;
        public byte WatchdogTimeout
        {
            get { return iWatchdogTimeout.Value; }
        }

        private UInt16Parameter iDisconnectedWarningTime;
        public ushort DisconnectedWarningTime
        {
            get { return iDisconnectedWarningTime.Value; }
        }

        /// <summary>
        /// Every parameter is created with its default before any is added; the getters read these
        /// same objects, so values set through the collection show up in the properties.
        /// </summary>
        public RadioParameters() : base("ParametersType.Radio")
        {
            // A stored 0 is what ProtocolType casts until another value is set.
            iProtocolType = new ByteParameter(ParameterIds.Radio_Type, "Parameter.Radio.ProtocolType", 0);

            iComPort = new StringParameter(ParameterIds.Radio_ComPort, "Parameter.Radio.ComPort", "COM1");
            iComPortBaudRate = new Int32Parameter(ParameterIds.Radio_ComPortBaudRate, "Parameter.Radio.ComPortBaudRate", 19200);

            iTxSyncWord = new StringParameter(ParameterIds.Radio_TxSyncWord, "Parameter.Radio.TxSyncWord", "7D4C");
            iTxSyntWord = new StringParameter(ParameterIds.Radio_TxSyntWord, "Parameter.Radio.TxSyntWord", "0000");
            iRxSyncWord = new StringParameter(ParameterIds.Radio_RxSyncWord, "Parameter.Radio.RxSyncWord", "4C7D");
            iRxSyntWord = new StringParameter(ParameterIds.Radio_RxSyntWord, "Parameter.Radio.RxSyntWord", "0000");
            iChannelBusyLevel = new Int32Parameter(ParameterIds.Radio_ChannelBusyLevel, "Parameter.Radio.ChannelBusyLevel", 0);
            iChannelBusyTimeout = new Int16Parameter(ParameterIds.Radio_ChannelBusyTimeout, "Parameter.Radio.ChannelBusyTimeout", 10000);
            iChannelFreeAfterBusyDelay = new Int32Parameter(ParameterIds.Radio_ChannelFreeAfterBusyDelay, "Parameter.Radio.ChannelFreeAfterBusyDelay", 350);
            iBaudRate = new Int32Parameter(ParameterIds.Radio_BaudRate, "Parameter.Radio.BaudRate", 1200);
            iRiseTime = new ByteParameter(ParameterIds.Radio_Risetime, "Parameter.Radio.Risetime", 120);
            iFallTime = new ByteParameter(ParameterIds.Radio_Falltime, "Parameter.Radio.Falltime", 0);
            iRiseTimeMultiplier = new ByteParameter(ParameterIds.Radio_RiseTimeMultiplier, "Parameter.Radio.RiseTimeMultiplier", 0);
            iDcpTxLevel = new ByteParameter(ParameterIds.Radio_DcpTxLevel, "Parameter.Radio.DcpTxLevel", 19);
            iDcpRxLevel = new ByteParameter(ParameterIds.Radio_DcpRxLevel, "Parameter.Radio.DcpRxLevel", 26);
            iDcpTxLevel2 = new ByteParameter(ParameterIds.Radio_DcpTxLevel2, "Parameter.Radio.DcpTxLevel2", 0);
            iDcpRxLevel2 = new ByteParameter(ParameterIds.Radio_DcpRxLevel2, "Parameter.Radio.DcpRxLevel2", 0);
            iDcpTxLevel3 = new ByteParameter(ParameterIds.Radio_DcpTxLevel3, "Parameter.Radio.DcpTxLevel3", 0);
            iDcpRxLevel3 = new ByteParameter(ParameterIds.Radio_DcpRxLevel3, "Parameter.Radio.DcpRxLevel3", 0);
            iDcpPresetMode = new ByteParameter(ParameterIds.Radio_DcpPresetMode, "Parameter.Radio.DcpPresetMode", 0);
            iRadioType1 = new StringParameter(ParameterIds.Radio_RadioType1, "Parameter.Radio.Type1", string.Empty);
            iRadioType2 = new StringParameter(ParameterIds.Radio_RadioType2, "Parameter.Radio.Type2", string.Empty);
            iRadioType3 = new StringParameter(ParameterIds.Radio_RadioType3, "Parameter.Radio.Type3", string.Empty);
            iChannelBusyGpIn = new ByteParameter(ParameterIds.Radio_ChannelBusyGpIn, "Parameter.Radio.ChannelBusyGpIn", 5);
            iChannelBusyPolarity = new ByteParameter(ParameterIds.Radio_ChannelBusyPolarity, "Parameter.Radio.ChannelBusyPolarity", 0);
            iChSelectBit1GpOut = new ByteParameter(ParameterIds.Radio_ChSelectBit1GpOut, "Parameter.Radio.ChSelectBit1GpOut", 3);
            iChSelectBit1Polarity = new ByteParameter(ParameterIds.Radio_ChSelectBit1Polarity, "Parameter.Radio.ChSelectBit1Polarity", 0);
            iChSelectBit2GpOut = new ByteParameter(ParameterIds.Radio_ChSelectBit2GpOut, "Parameter.Radio.ChSelectBit2GpOut", 4);
            iChSelectBit2Polarity = new ByteParameter(ParameterIds.Radio_ChSelectBit2Polarity, "Parameter.Radio.ChSelectBit2Polarity", 0);
            iChSelectBit3GpOut = new ByteParameter(ParameterIds.Radio_ChSelectBit3GpOut, "Parameter.Radio.ChSelectBit3GpOut", 0);
            iChSelectBit3Polarity = new ByteParameter(ParameterIds.Radio_ChSelectBit3Polarity, "Parameter.Radio.ChSelectBit3Polarity", 0);
            iDataPttGpOut = new ByteParameter(ParameterIds.Radio_DataPttGpOut, "Parameter.Radio.DataPttGpOut", 1);
            iDataPttPolarity = new ByteParameter(ParameterIds.Radio_DataPttPolarity, "Parameter.Radio.DataPttPolarity", 0);
            iVoicePttGpOut = new ByteParameter(ParameterIds.Radio_VoicePttGpOut, "Parameter.Radio.VoicePttGpOut", 0);
            iVoicePttPolarity = new ByteParameter(ParameterIds.Radio_VoicePttPolarity, "Parameter.Radio.VoicePttPolarity", 0);
            iMicPttSenseGpIn = new ByteParameter(ParameterIds.Radio_MicPttSenseGpIn, "Parameter.Radio.MicPttSenseGpIn", 0);
            iMicPttSensePolarity = new ByteParameter(ParameterIds.Radio_MicPttSensePolarity, "Parameter.Radio.MicPttSensePolarity", 0);
            iMuteMicGpOut = new ByteParameter(ParameterIds.Radio_MuteMicGpOut, "Parameter.Radio.MuteMicGpOut", 0);
            iMuteMicPolarity = new ByteParameter(ParameterIds.Radio_MuteMicPolarity, "Parameter.Radio.MuteMicPolarity", 0);
            iMutePaGpOut = new ByteParameter(ParameterIds.Radio_MutePaGpOut, "Parameter.Radio.MutePaGpOut", 0);
            iMutePaPolarity = new ByteParameter(ParameterIds.Radio_MutePaPolarity, "Parameter.Radio.MutePaPolarity", 0);
            iEmergencyMicGpOut = new ByteParameter(ParameterIds.Radio_EmergencyMicGpOut, "Parameter.Radio.EmergencyMicGpOut", 0);
            iEmergencyMicPolarity = new ByteParameter(ParameterIds.Radio_EmergencyMicPolarity, "Parameter.Radio.EmergencyMicPolarity", 0);
            iEarlyPtt = new ByteParameter(ParameterIds.Radio_EarlyPTT, "Parameter.Radio.EarlyPtt", 0);
            iChannelBusyMode = new ByteParameter(ParameterIds.Radio_ChannelBusyMode, "Parameter.Radio_ChannelBusyMode", 3);
            iWatchdogTimeout = new ByteParameter(ParameterIds.Radio_WatchdogTimeout, "Parameter.Radio.WatchdogTimeout", 0);
            iDisconnectedWarningTime = new UInt16Parameter(ParameterIds.Radio_DisconnectedWarningTime, "Parameter.Radio.DisconnectedWarningTime", 0);

            // Every parameter created above is added here, including the level-2 and level-3 DCP
            // fields and the radio types that have no property of their own.
            this.Parameters.Add(iProtocolType);
            this.Parameters.Add(iComPort);
            this.Parameters.Add(iComPortBaudRate);
            this.Parameters.Add(iTxSyncWord);
            this.Parameters.Add(iTxSyntWord);
            this.Parameters.Add(iRxSyncWord);
            this.Parameters.Add(iRxSyntWord);
            this.Parameters.Add(iChannelBusyLevel);
            this.Parameters.Add(iChannelBusyTimeout);
            this.Parameters.Add(iChannelFreeAfterBusyDelay);
            this.Parameters.Add(iBaudRate);
            this.Parameters.Add(iRiseTime);
            this.Parameters.Add(iFallTime);
            this.Parameters.Add(iRiseTimeMultiplier);
            this.Parameters.Add(iDcpTxLevel);
            this.Parameters.Add(iDcpRxLevel);
            this.Parameters.Add(iDcpTxLevel2);
            this.Parameters.Add(iDcpRxLevel2);
            this.Parameters.Add(iDcpTxLevel3);
            this.Parameters.Add(iDcpRxLevel3);
            this.Parameters.Add(iDcpPresetMode);
            this.Parameters.Add(iRadioType1);
            this.Parameters.Add(iRadioType2);
            this.Parameters.Add(iRadioType3);
            this.Parameters.Add(iChannelBusyGpIn);
            this.Parameters.Add(iChannelBusyPolarity);
            this.Parameters.Add(iChSelectBit1GpOut);
            this.Parameters.Add(iChSelectBit1Polarity);
            this.Parameters.Add(iChSelectBit2GpOut);
            this.Parameters.Add(iChSelectBit2Polarity);
            this.Parameters.Add(iChSelectBit3GpOut);
            this.Parameters.Add(iChSelectBit3Polarity);
            this.Parameters.Add(iDataPttGpOut);
            this.Parameters.Add(iDataPttPolarity);
            this.Parameters.Add(iVoicePttGpOut);
            this.Parameters.Add(iVoicePttPolarity);
            this.Parameters.Add(iMicPttSenseGpIn);
            this.Parameters.Add(iMicPttSensePolarity);
            this.Parameters.Add(iMuteMicGpOut);
            this.Parameters.Add(iMuteMicPolarity);
            this.Parameters.Add(iMutePaGpOut);
            this.Parameters.Add(iMutePaPolarity);
            this.Parameters.Add(iEmergencyMicGpOut);
            this.Parameters.Add(iEmergencyMicPolarity);
            this.Parameters.Add(iEarlyPtt);
            this.Parameters.Add(iChannelBusyMode);
            this.Parameters.Add(iWatchdogTimeout);
            this.Parameters.Add(iDisconnectedWarningTime);
        }

        /// <summary>
        /// Index 2 and 3 pick the second and third type; every other index, including 0, 1 and
        /// negatives, falls back to the first.
        /// </summary>
        public string GetRadioType(int aIndex)
        {
            switch (aIndex)
            {
                case 2: return iRadioType2.Value;
                case 3: return iRadioType3.Value;
                default: return iRadioType1.Value;
            }
        }
        /// <summary>
        /// Uses the same index rule as GetRadioType; DcpTxLevel passes the preset mode byte here,
        /// so any preset other than 2 or 3 reads the first level.
        /// </summary>
        public byte GetDcpTxLevel(int aIndex)
        {
            switch (aIndex)
            {
                case 2: return iDcpTxLevel2.Value;
                case 3: return iDcpTxLevel3.Value;
                default: return iDcpTxLevel.Value;
            }
        }
        /// <summary>
        /// Rx counterpart of GetDcpTxLevel with the same fallback to the first level for any index
        /// other than 2 or 3.
        /// </summary>
        public byte GetDcpRxLevel(int aIndex)
        {
            switch (aIndex)
            {
                case 2: return iDcpRxLevel2.Value;
                case 3: return iDcpRxLevel3.Value;
                default: return iDcpRxLevel.Value;
            }
        }

        /// <summary>
        /// Parses plain hex digits with NumberStyles.HexNumber, which allows surrounding whitespace
        /// but no "0x" prefix; any exception is caught and 0 is returned.
        /// </summary>
        private ushort ParseHex(string aHex)
        {
            try 
            { 
                // E.g. " 7D4C " gives 32076, while "0x7D4C", an empty string, null and "10000"
                // (65536, above ushort.MaxValue) all throw here and end as 0.
                return ushort.Parse(aHex, System.Globalization.NumberStyles.HexNumber); 
            } 
            catch 
            {            
            }
            // Reached only after a caught exception, so 0 stands for both a parsed "0000" and a
            // failed parse.
            return 0;
        }
    }
}
