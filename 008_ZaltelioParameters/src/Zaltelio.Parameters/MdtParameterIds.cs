/*
 * Numeric ids for device parameters, stored as ushort, so every value must lie between 0 and
 * 65535. Each Parameter carries one of these as its Id, and Parameter defaults it to
 * ParametersProgrammedCount (0). Every value is written out, so entries can be moved in the source
 * without changing any number, but renumbering an entry changes the id it stands for. The prefix
 * before the underscore groups the names, yet the groups are spread across the number range rather
 * than kept in blocks.
 */
namespace Zaltelio.Parameters
{
  /// <summary>
  /// C# accepts two names with one value, so a new entry needs a number not already used here, or
  /// it silently becomes an alias of the existing name.
  /// </summary>
  public enum ParameterIds : ushort
  {
    // NOTE - new parameters and parameter types - ParameterFactory must be updated to reflect changes

    ParametersProgrammedCount          = 0,
    Identity_MdtId                     = 1, // MDT identity

    /// <summary>
    /// The Identity group also has LanguageCode at 145 and TimeZone at 207, far from these first
    /// three.
    /// </summary>
    Identity_BaseId                    = 2,
    Identity_SystemId                  = 3,
    /// <summary>
    /// Number 4 has no name, and neither do 12 and 15 below; casting such a number to this enum
    /// gives a value that matches no member.
    /// </summary>
    Radio_BaudRate                     = 5, // Radio parameters
    Radio_Risetime                     = 6,
    Radio_Falltime                     = 7,
    /// <summary>
    /// Tx and Rx each have a SyncWord id and a separately numbered SyntWord id, running from 8 to
    /// 11.
    /// </summary>
    Radio_TxSyncWord                   = 8,
    Radio_TxSyntWord                   = 9,
    Radio_RxSyncWord                   = 10,

    Radio_RxSyntWord                   = 11,
    Radio_ChannelFreeAfterBusyDelay    = 13,
    Radio_ChannelBusyTimeout           = 14,
    Radio_ChannelBusyPolarity          = 16,
    Radio_ChannelBusyLevel             = 17,

    Misc_PowerDownMode                 = 18,

    /// <summary>
    /// AckRetry ids use 20, 21 and 23, with 22 unnamed; the GPRS timeout and retries follow at 147
    /// and 148, and the retry slot count at 165.
    /// </summary>
    AckRetry_RadioAckResponseTimeout   = 20,
    AckRetry_MinRetryDelay             = 21,
    AckRetry_MessageRetries            = 23,
    Command_CommandRetries             = 24,

    Message_DisplayTime                = 28,
    Job_AcceptJobTimeout               = 32,

    Message_MaxMessagesStored          = 38,
    Job_MaxJobsStored                  = 39,

    /// <summary>
    /// Gps ids are scattered: 41, 54, 80 to 82, 167, 562 and 569.
    /// </summary>
    Gps_MaximumDop                     = 41,

    Autoplot_AutoPlotMode              = 43, // Auto Plot/Low Level Mode Parameters

    /// <summary>
    /// Autoplot settings continue at 77 to 79 and at 106 to 107.
    /// </summary>
    Autoplot_RefreshTime               = 44,
    Autoplot_RefreshDistance           = 45,
    Autoplot_CheckTime                 = 46,
    Autoplot_AutoPlotChangeCount       = 47,

    Meter_OnOffAction                  = 48, // Meter parameters
    Meter_MeterType                    = 49,
    Meter_MeterBounceTime              = 50,
    /// <summary>
    /// More Meter ids appear at 138, 154, 187, 208 to 209, 508 to 510, and several between 530 and
    /// 564.
    /// </summary>
    Meter_MeterPolarity                = 51,

    Misc_UserPassword                  = 52,

    Gps_Minimum2DSpeed                 = 54,

    Command_FareScreenMode             = 55,

    Radio_DataPttGpOut                 = 57, // PTT parameters
    /// <summary>
    /// Data and voice PTT each pair a GP output id with a polarity id.
    /// </summary>
    Radio_DataPttPolarity              = 58,
    Radio_VoicePttGpOut                = 59,
    Radio_VoicePttPolarity             = 60,

    Radio_ChannelBusyGpIn              = 61,

    Radio_ChSelectBit1GpOut            = 62, // Channel select uses GP outputs
    Radio_ChSelectBit1Polarity         = 63,
    /// <summary>
    /// Bit 3 of the channel select uses 123 and 124, further down.
    /// </summary>
    Radio_ChSelectBit2GpOut            = 64,
    Radio_ChSelectBit2Polarity         = 65,

    Channel_VoiceChannel               = 66, // Channel parameters
    /// <summary>
    /// Data channels 2 and 3 follow at 131 and 132, and 68 has no name.
    /// </summary>
    Channel_DataChannel1               = 67,

    Channel_RadioVoiceMode             = 69,

    /// <summary>
    /// Here the polarity id (72) comes before its GP output id (73), the reverse of the PTT pairs
    /// above.
    /// </summary>
    Radio_MutePaPolarity               = 72, // Mute PA/Mic parameters
    Radio_MutePaGpOut                  = 73,

    Misc_SendPowerOn                   = 75, // Sundry Parameters
    Misc_SendPowerOff                  = 76,

    Autoplot_AfterBusyMode             = 77,
    Autoplot_MessageRetries            = 78,
    Autoplot_WaitCount                 = 79,

    Gps_AppendGpsPlot                  = 80,
    Gps_AppendGpsCommand               = 81,
    Gps_AppendGpsFare                  = 82,

    Job_AcceptDelayTime                = 83,
    Comm_NoDataInAirTimeout            = 84,

    /// <summary>
    /// Emergency ids are 88 to 90, 98, 117 and 118; the emergency mic output and polarity sit in
    /// the Radio group at 119 and 120.
    /// </summary>
    Emergency_Mode                     = 88,
    Emergency_PanicPolarity            = 89,

    Emergency_PanicRepeatTime          = 90,

    Radio_MuteMicGpOut                 = 94, // Mute Mic & Mute Headset
    Radio_MuteMicPolarity              = 95,

    Job_RejectJobMode                  = 97,

    Emergency_PanicBounceTime          = 98,

    /// <summary>
    /// MicPttSense pairs a GP input id, not an output, with its polarity.
    /// </summary>
    Radio_MicPttSenseGpIn              = 101,
    Radio_MicPttSensePolarity          = 102,
    /// <summary>
    /// DCP levels come in three Tx/Rx pairs, 103/104, 108/109 and 110/111, and 105 has no name.
    /// </summary>
    Radio_DcpTxLevel                   = 103,
    Radio_DcpRxLevel                   = 104,
    Autoplot_InvalidGpsWarnMode        = 106,
    Autoplot_InvalidGpsWarnTime        = 107,
    Radio_DcpTxLevel2                  = 108,
    Radio_DcpRxLevel2                  = 109,
    Radio_DcpTxLevel3                  = 110,
    Radio_DcpRxLevel3                  = 111,
    Radio_DcpPresetMode                = 112,
    Swipe_CardSwipeMode                = 113,
    Job_RejectRetryCount               = 115,

    Emergency_VoiceTime                = 117,
    Emergency_MaxRetries               = 118,
    Radio_EmergencyMicGpOut            = 119,
    Radio_EmergencyMicPolarity         = 120,
    Radio_ChSelectBit3GpOut            = 123,
    Radio_ChSelectBit3Polarity         = 124,
    /// <summary>
    /// Channel change settings take 127 to 130 and 134, after data channels 2 and 3 and the backup
    /// depth at 131 to 133.
    /// </summary>
    Channel_ChangeMode                 = 127,
    Channel_ChangeTimeout              = 128,
    Channel_ChangeNoCommTime           = 129,
    Channel_ChangeNakCount             = 130,
    Channel_DataChannel2               = 131,
    Channel_DataChannel3                = 132,
    Channel_BackupDepth                = 133,
    Channel_ChangeNakTimeout           = 134,
    Command_SettingsMap                = 136,

    Meter_ShoutMode                    = 138,
    Misc_ZonesDisplayed                = 139,
    Radio_RiseTimeMultiplier           = 142,

    Job_HeadsetJobAcceptExt            = 144,
    Identity_LanguageCode              = 145,
    Comm_CommsMode                     = 146,
    AckRetry_GprsAckResponseTimeout    = 147,
    AckRetry_GprsMaxRetries            = 148,
    
    Channel_BackupPlan                 = 150,
    Comm_GprsComPort                   = 152,
    Meter_ComPort                      = 154,

    Misc_PrinterType                   = 156,
    Misc_PrinterComPort                = 157,
    
    /// <summary>
    /// Ping ids sit at 160 and 173 here and at 502 to 504 in the upper range.
    /// </summary>
    Ping_SuccessPingInterval           = 160,
    Comm_GprsConnectMode               = 161,
    Misc_BidBeepMode                   = 162,
    Command_ExtendedCommands           = 163,
    Job_EnableJobTTS                   = 164,
    AckRetry_NumRetrySlots             = 165,
    
    Gps_PersistTime                    = 167,
    Command_RepeatTimeout              = 169,
    
    Ping_PingMode                      = 173,
    Misc_WebsiteMode                   = 174,
    
    Misc_PredefinedTextMsgMode         = 177,
    
    Misc_ChauffeurMode                 = 182,
    
    Comm_AirportServiceTcpPort         = 184,
    
    Meter_GprsDisableMeterTime         = 187,
    
    Swipe_PayWithdrawMode              = 190,
    Comm_GsmFrequencyBand              = 191,
    
    Radio_ChannelBusyMode              = 195,
    
    Misc_DisableUiWhenMobile           = 200,
    Comm_GprsRxPort                    = 201,
    Comm_ProtocolMode                  = 202,
    
    Misc_AirportFilter                 = 203,
    Misc_ZoneCol3Time                  = 204,
    Misc_ZoneCol4Time                  = 205,
    Comm_SecurityLevel                 = 206,
    Identity_TimeZone                  = 207,
    
    Meter_SeatSensorGpIn               = 208,
    Meter_SeatSensorPolarity           = 209,
    
    /// <summary>
    /// After 209 the numbering jumps to 500, and from 500 to 569 only 501 and 558 are unnamed.
    /// </summary>
    Comm_MaxGprsFailsBeforeReset       = 500,
    
    Ping_MaxPingRetries                = 502,
    Ping_FailurePingInterval           = 503,
    Ping_PingAckTimeout                = 504,
    
    Job_AllowHeadsetAcceptJobs         = 505,
    
    Map_MapWorkingDirectory            = 506,
    Map_NavigationVoice                = 507,
    
    Meter_PulseInput                   = 508,
    Meter_RoofLightOutput              = 509,
    Meter_RoofLightPolarity            = 510,
    
    Radio_Type                         = 511,
    Radio_ComPort                      = 512,
    Radio_ComPortBaudRate              = 513,
    Radio_EarlyPTT                     = 514,
    
    /// <summary>
    /// Primary host and socket are 515 and 516, and the backup pair repeats that layout at 517 and
    /// 518.
    /// </summary>
    Comm_RemoteHostAddress             = 515,
    Comm_TxSocketNumber                = 516,
    Comm_BackupRemoteHostAddress       = 517,
    Comm_BackupTxSocketNumber          = 518,
    
    /// <summary>
    /// GPRS credentials form two sets of APN, username and password, at 519 to 521 and 522 to 524;
    /// operator ids 1 and 2 are at 559 and 560.
    /// </summary>
    Comm_GprsApn1                      = 519,
    Comm_GprsUsername1                 = 520,
    Comm_GprsPassword1                 = 521,
    Comm_GprsApn2                      = 522,
    Comm_GprsUsername2                 = 523,
    Comm_GprsPassword2                 = 524,

    Comm_VoiceSim                      = 525,
    
    /// <summary>
    /// Three numbered radio types sit beside the single Radio_Type at 511.
    /// </summary>
    Radio_RadioType1                   = 526,
    Radio_RadioType2                   = 527,
    Radio_RadioType3                   = 528,
    
    Map_NavigationSoftware             = 529,
    Meter_AllowNoGps                   = 530,
    Misc_VoiceDialMode                 = 531,
    Swipe_CreditCardMode               = 532,
    Swipe_LoyaltyCardMode              = 533,
    Misc_CustomisationMode             = 534,
    Message_IndicatorMode              = 535,
    Misc_ZoneDisplayFormat             = 536,
    Meter_DoNotHideWhenHired           = 537,
    Meter_DisableOnBoot                = 538,
    Job_SignatureMode                  = 539,
    Meter_ChargeDistanceWhenStopped    = 540,
    Misc_AutoZoneSelect                = 541,
    Misc_ZoneDisplayLayout             = 542,
    Comm_ModemMode                     = 543,
    Radio_WatchdogTimeout              = 544,
    Swipe_CardReaderComPort            = 545,
    Swipe_CardReaderType               = 546,
    Meter_Options                      = 547,
    Misc_FeatureAccess                 = 548,
    Swipe_SynchronisationHostAddress   = 549,
    Swipe_SynchronisationPort          = 550,
    Radio_DisconnectedWarningTime      = 551,
    Map_NavigationObjective            = 552,
    Misc_ScreenOrientation             = 553,
    Message_UrgentMessageMode          = 554,
    Comm_SignatureTcpPort              = 555,
    Misc_UsbMode                       = 556,
    Misc_BtPiaMode                     = 557,
    Comm_GprsOperator1                 = 559,
    Comm_GprsOperator2                 = 560,
    Misc_MicPosition                   = 561,
    Gps_WaitFixBeforeGsmPowerOn        = 562,
    Comm_SimSwitchMode                 = 563,
    Meter_FareDecimalShift             = 564,
    Comm_DownloadMode                  = 565,
    Comm_JobPreviewTcpPort             = 566,
    Comm_TelitPowerDownDelay           = 567,
    Misc_PrinterProtocol               = 568,
    /// <summary>
    /// Entries added after this one still need explicit values; without one, the compiler would
    /// assign 570.
    /// </summary>
    Gps_LocationMode                   = 569,
  }
}
