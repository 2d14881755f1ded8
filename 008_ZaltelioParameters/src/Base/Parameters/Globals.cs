/*
 * Defines the shared constants and byte-coded enumerations that the parameter classes and the
 * radio and GPRS message code use to read wire values, channel numbers and option bits. Most enums
 * give several names to one value, so one byte can be read under different names depending on
 * context. IsGprsChannel is the only method; it sorts a channel number against the GPRS constants.
 * Some enums take their values from members of other enums in this class, so changing one number
 * can renumber another type.
 */
using System;

namespace Zaltelio.Parameters
{
	public class Globals
	{
		public const Int32 KPasswordMaxLength = 8;
		
		public const Byte KJobStageNone = 0xff;

		/// <summary>
		/// The four BtPia mode values are separate single bits, so they are combined with OR into
		/// one byte and tested with AND; for example Enable|Relay gives 0x05.
		/// </summary>
		public const Byte KBtPiaModeEnable = 0x01;
		public const Byte KBtPiaModeWarning = 0x02;
		public const Byte KBtPiaModeRelay = 0x04;
		public const Byte KBtPiaModeWatchdog = 0x08;
		/// <summary>
		/// The enquiry responses are plain codes, not bits: Timeout (3) equals Yes|No, so compare
		/// them with == rather than masking.
		/// </summary>
		public const Byte KEnquiryResponseYes = 0x01;
		public const Byte KEnquiryResponseNo = 0x02;
		public const Byte KEnquiryResponseTimeout = 0x03;
		/// <summary>
		/// Radio channels run up to 99, while 250 to 252 count as GPRS and 0xff as no valid
		/// channel, so one byte carries either kind of channel.
		/// </summary>
		public const Byte MaxRadioChannel = 99;
		public const Byte GprsChannel = 250;
		public const Byte GprsChannelInternal = 0xfb;
		public const Byte GprsChannelExternal = 0xfc;
		public const Byte InvalidChannel = 0xff;

		/// <summary>
		/// The count sits in the low three bits (AttemptsMask, 0 to 7) and the card-payment flag in
		/// the top bit; for example 0x83 masks to a count of 3 with the flag set.
		/// </summary>
		public const Byte AttemptsFlagCardPaymentTaken = 0x80;
		public const Byte AttemptsMask = 0x07;
		
		public const Byte KGratuityIndicator = 0x04;

		public const UInt32 KPriceNone = 0xffffffff;

		public static bool IsGprsChannel(byte aChannel)
		{
			// Inclusive range from GprsChannel (250) to GprsChannelExternal (252): 250, 251 and
			// 252 return true, while 253, InvalidChannel (0xff) and every radio channel up to 99
			// return false. GprsChannelInternal (251) falls inside the range and needs no separate
			// check.
			return (GprsChannel <= aChannel) && (aChannel <= GprsChannelExternal);
		}

		#region Enumerated Types

		/// <summary>
		/// Job and SpecialJob are both 0x13, NormalJob and JobWithAccepted are both 0x12, and
		/// MultiStopJob and ExtensionJob8 are both 0xee, so these cannot be told apart by value. A
		/// switch can hold only one label per value, so adding a case for an alias of a value
		/// already handled will not compile.
		/// </summary>
		public enum JobMessageTypes : byte
		{
			OldFormatShowDetails = 0x12,
			OldFormatHideDetails = 0x13,
			ModifyJob = 0xec,
			MultiPickupJob = 0xed,
			FormattedJob = 0xee,
			Job = OldFormatHideDetails,
			JobWithAccepted = OldFormatShowDetails,
			ModifiedJobFromRank = ModifyJob,
			MultiStopJob = FormattedJob,
			MultiStopJobWithAccepted = 0xef,
			NormalJob = OldFormatShowDetails,
			SpecialJob = OldFormatHideDetails,
			ExtensionJob12 = MultiPickupJob,
			ExtensionJob8 = FormattedJob,
			CancelJob = 0x21
		}
	
		public enum UrgentMessageTypes : byte
		{
			UrgentMessage = 0x18,
			NoTimeoutMessage = 0x20,
			CancelJob = 0x21,
			SpecialJobMessageTransfer = UrgentMessage,
			FreeTextWithTimer = NoTimeoutMessage,
			DelayedCancelJob = CancelJob,
			EmergencyPositionRequest = 0x22
		}

		/// <summary>
		/// Normal and None are aliases of NoChange (0) and List of UseList (3); ConnectionLost is
		/// the last value, 5.
		/// </summary>
		public enum ChannelChangeMode : int
		{
			NoChange,
			ZoneChanging,
			UseBackups,
			UseList,
			UseNewList,
			ConnectionLost,
			Normal = NoChange,
			None = NoChange,
			List = UseList
		}
		
		/// <summary>
		/// Members are bit values combined with OR, but the type has no [Flags] attribute, so
		/// ToString of a combination that matches no member prints a number. SetVoiceTransmit,
		/// ModeVoice, Volume1 and GsmVoiceCall are all the Voice bit 4, and ShowVoiceSpeakerIcon is
		/// SpeakerOn 1, so setting any of them sets the same bit.
		/// </summary>
		public enum ChannelChangeFlags : int
		{
			None = 0,
			SpeakerOn = 1,
			Emergency = 2,
			Voice = 4,
			/// <summary>
			/// EmergencyVoice is 6 (2|4) and VoiceSpeakerOn is 5 (4|1); (flags &amp;
			/// EmergencyVoice) != 0 is true when either bit is set, so compare against the full
			/// mask to require both.
			/// </summary>
			EmergencyVoice = (Emergency | Voice),
			VoiceSpeakerOn = (Voice | SpeakerOn),
			SetVoiceTransmit = Voice,
			ModeVoice = Voice,
			Volume1 = Voice,
			NoDelay = 0x10,
			NoNetworkUpdate = 0x20,
			VoiceStopData = 0x40,
			DataStopVoice = 0x80,
			DataStartVoice = 0x100,
			DataStartPriority = 0x200,
			GsmVoiceCall = Voice,
			ShowVoiceSpeakerIcon = SpeakerOn,
			/// <summary>
			/// GsmHideDialogAndPhone takes 0x08, the one bit left free between Voice (4) and
			/// NoDelay (0x10).
			/// </summary>
			GsmHideDialogAndPhone = 0x08,
			DisableAutomaticAreaSwitching = 0x400,
			SwitchingToVoiceMode = 0x800
		}

		public enum CommsChannelType : int
		{
			Invalid,
			Radio,
			Gprs
		}

		/// <summary>
		/// Dcp and Raydio are aliases of Radio (0) and RadioGprs (2); None is 4, not 0, so a zeroed
		/// CommsMode reads as Radio.
		/// </summary>
		public enum CommsMode : int
		{
			Radio,
			Gprs,
			RadioGprs,
			RadioGprsListen,
			None,
			Dcp = Radio,
			Raydio = RadioGprs
		}

		public enum PingMode : int
		{
			ConstantPing,
			ResetPingAfterAck,
			ResetPingAfterMsg,
			TransmitPingAsFirstPacket = ResetPingAfterAck,
			TransmitPingAsLastPacket = ResetPingAfterMsg
		}

		/// <summary>
		/// Values are explicit and not contiguous: 0 to 2, then 98, 99 and 100, with Cradle,
		/// DirectCable and NotAvailable as aliases.
		/// </summary>
		public enum RadioProtocolType : int
		{
			CradleModem = 0,
			HighSpeed = 1,
			Serial = 2,
			DirectCableConnection = 98,
			NoDataRadio = 99,
			Disabled = 100,
			Cradle = CradleModem,
			DirectCable = DirectCableConnection,
			NotAvailable = NoDataRadio
		}

		public enum RadioStatus : int
		{
			NotConnected,
			Connected
		}

		public struct RadioVoiceVolumes
		{
			public const int Default = 80;
			public const int Mute = 0;
			public const int Max = 100;
		}

		/// <summary>
		/// ModemMode and SwitchMode are [Flags] bytes made of single bits, so combinations print as
		/// comma-separated names and are tested by masking or HasFlag.
		/// </summary>
		[Flags]
		public enum ModemMode : byte
		{
			RebootBeforeVoice = 0x01,
			WaitForRegistrationBeforeDial = 0x02,
			RebootAfterConnectTimeout = 0x04,
			ExternalModem = 0x08,
			ExternalModemGhostDp = 0x10,
			DualActive = 0x20
		}

		[Flags]
		public enum SwitchMode : byte
		{
			EnableAndroid = 0x01,
			EnableFast = 0x02
		}

		/// <summary>
		/// None reuses InvalidChannel (0xff), the same no-channel byte as the plain constant.
		/// </summary>
		public enum RadioChannel : byte
		{
			Voice = 1,
			DataA = 2,
			None = InvalidChannel
		}

		public enum ChannelBackupDepth : byte
		{
			None = 0
		}

		public enum ChannelBackupAction : byte
		{
			Normal = 0
		}

		public enum RadioVoiceMode : byte
		{
			SubVocalDigital,
			CallDesk,
			BankHoliday,
			NoShowButton
		}

		[Flags]
		public enum FareScreenMode : byte
		{
			TipWithFare = 0x01
		}

		[Flags]
		public enum ExtendedCommands : byte
		{
			UseCompressedCommands = 0x01
		}

		// Stored job records are read back by their first byte: the message id they came in.
		public enum MobilePacketType : byte
		{
			/// <summary>
			/// These ids are taken from BaseToMobileMessage.Job, BaseToMobileMessage.UrgentMessage
			/// and CommsMsgTypes.UtcJobRejectedReason, giving 0x01, 0x02 and 0x03; renumbering
			/// those members changes how stored records are read.
			/// </summary>
			TextMessage = (byte)BaseToMobileMessage.Job,
			VoiceFormattedText = (byte)BaseToMobileMessage.UrgentMessage,
			XMLFormattedText = (byte)CommsMsgTypes.UtcJobRejectedReason
		}

		public enum CommsMsgTypes : byte
		{
			UtcJobRejectedReason = 0x03
		}
		
		// Messages from mobile to base
		public enum MobileToBaseMessage : byte
		{
			None=0,
			TrackingPing = 0x30,
			SubscriberIdentityPing = 0x32,
			EtaCallback = 0x46,
			UserEnquiryResponse = 0x4f,
			RrpResponse = 0x52,
			DriverMessage = 0x56,
			RrpUpdateResponse = 0x5f,
			LoginPin = 0x61,
			DocumentNumber = 0x65,
			AutoPlot = 0x66,
			FormResponse_0x67 = 0x67,
			FormResponse_0x68 = 0x68,
			AutoPlotInvalid = 0x77,       
			Fare = 0x86,
			RejectJob = 0x92,
			Meter = 0x93,
			ExternalMeter = 0x94,
			Gps = 0x96,
			ExternalMeterDataOn = 0x97,
			SelectDestination = 0xab,
			ActivationRequest = 0xae,
			BidJobListResponse = 0xb2,              
			MeterQueryTariff = 0xb5,
			ChangeTariffAck = 0xb7,
			MeterRequest = 0xbc,
			PowerOff = 0xc0,
			PowerOn = 0xc1,
			ChipAndPinTransaction = 0xc7,
			ChipAndPinRequest = 0xc8,
			LoyaltyCard = 0xca,
			CreditCard = 0xcc,
			ChipAndPinTransactionReceived = ChipAndPinTransaction,
			LoyaltyCardReceived = LoyaltyCard,
			Payment = 0xcb,
			CreditCardMoney = CreditCard,
			/// <summary>
			/// CompressedCommandFirst (0xe0) and CompressedCommandLast (0xef) bound a range of
			/// bytes; no other member falls inside it, and Bid sits just above at 0xf1.
			/// </summary>
			CompressedCommandFirst = 0xe0,
			CompressedCommandLast = 0xef,
			Bid = 0xf1,
			CommandPlot = 0xf2,
			VehicleQuery = 0xf3,
			ChannelChange = 0xff,
			Activate = ActivationRequest,
			RadioPingPacket = TrackingPing,
			AutoPlotTrackPosition = AutoPlot,
			AutoPlotInvalidTrackPosition = AutoPlotInvalid,
			GpsResponse = Gps,
			RejectJobAck = RejectJob,
			LoginWithPin = LoginPin,
			EnquiryResponse = UserEnquiryResponse,
			DriverMsgResp = DriverMessage,
			DocumentNumberRequest = DocumentNumber,
			EtaRequest = EtaCallback,
			FareInformation = Fare,
			FormResponse = FormResponse_0x67,
			EmergencyPanic = CommandPlot,			// The emergency is sent as a command (999).
			ChargingArea = 0x69,
			MeterRequestNextTariff = MeterRequest,
			MeterShoutClean = Meter,
			MeterShoutFile = Fare,
			MeterFare = Fare,
			MeterWithTariff = 0x98,
			EXTERNAL_REQUEST = MeterRequest,
			QUERY_TARIFF = MeterQueryTariff,
			CHANGE_TARIFF = ChangeTariffAck,
			QueryMeter = MeterRequest,
			ChangeTariffApproved = ChangeTariffAck,
			MeterCapabilities4 = 0xb8,
			MeterCapabilitySelection = 0xb9,
			/// <summary>
			/// EXT_METER_ON, EXT_METER_OFF and MeterShoutClean are all Meter (0x93), and
			/// MeterShoutFile, MeterFare, FareInformation and EXT_METER_OFF_WITH_DATA are all Fare
			/// (0x86), so the value alone does not say whether the meter went on or off.
			/// </summary>
			EXT_METER_ON = Meter,
			EXT_METER_ON_WITH_DATA = ExternalMeterDataOn,
			EXT_METER_ON_WITH_TARIFF = MeterWithTariff,
			EXT_METER_OFF = Meter,
			EXT_METER_OFF_WITH_DATA = Fare,
			TX_MDT_UPDATE = RrpUpdateResponse,
			TX_MDT_PROGRAM = RrpResponse
		}            

		// Messages from base to mobile
		public enum BaseToMobileMessage : byte
		{
			/// <summary>
			/// Some numbers also appear in MobileToBaseMessage, such as 0x67, 0x68 and 0xb2, so the
			/// direction of travel decides which enum a byte belongs to.
			/// </summary>
			None=0,
			Job = 0x01,
			UrgentMessage = 0x02,
			GpsRequest = 0x06,
			ZoneInfoLevel1Col1 = 0x10,
			ZoneInfoLevel1Col2 = 0x11,
			ZoneInfoLevel2Col1 = 0x12,
			ZoneInfoLevel2Col2 = 0x13,
			VoiceRequest = 0x20,
			TrackingPingAck = 0x31,
			LoggedOff = 0x4a,
			NewStatusBusy = 0x4b,
			NewStatusClear = 0x4c,
			CancelUserEnquiry = 0x4d,
			UserEnquiry = 0x4e,
			RrpRequest = 0x51,
			RrpRequestNoResponse = 0x53,
			DriverMessageUpdate = 0x57,
			DriverMessageDelete = 0x58,
			RemoteUpdateRequest = 0x5d,
			RrpUpdateRequest = 0x5e,
			LoginPin = 0x60,
			FormRequest_0x67 = 0x67,
			FormRequest_0x68 = 0x68,
			UserMessage = 0x80,
			StatusBusy = 0x81,
			StatusClear = 0x82,
			StatusBusyNoPlot = 0x83,
			StatusClearNoPlot = 0x84,
			StatusHidden = 0x85,
			ExtStatusBusy = 0x86,
			ExtStatusClear = 0x87,
			ExtStatusBusyNoPlot = 0x88,
			ExtStatusClearNoPlot = 0x89,
			Notification = 0x8a,
			FareUpdate = 0x8f,
			PassengerInfo = 0x91,
			Emergency = 0x99,
			ActivationResponse = 0xaf,
			BidJobList = 0xb1,
			ShortStatus = 0xb2,              
			ShortStatusHighZone = 0xb3,
			ZonePageUpdate = 0xb4,
			ChangeTariff = 0xb6,
			ZoneUpdateLongFormat = 0xb8,
			ZoneUpdateShortFormat = 0xb9,
			ZoneUpdateJobTypeFormat = 0xba,
			QueuePositionUpdate = 0xbb,
			MeterClass = 0xbd,
			MeterTimetable = 0xbe,
			MeterTariff = 0xbf,
			ChipAndPinResponse = 0xc9,
			CC_CreditCardMessage = 0xcc,
			CD_CreditCardMessage = 0xcd,
			EnableMeter = 0xd1,
			ArrivedAtPickup = 0xda,
			PaymentRequired = 0xdb,
			StartUpInfo = 0xea,
			MultiPacketMessage = 0xed,
			JobMessage = Job,
			RequestGps = GpsRequest,
			ZoneInfoColumn = ZoneInfoLevel1Col1,
			DriverZonesShortCarCount = ZoneInfoLevel1Col1,
			DriverZonesShortJobCount = ZoneInfoLevel1Col2,
			DriverZonesShortJobsIn15Mins = ZoneInfoLevel2Col1,
			DriverZonesShortJobsIn30Mins = ZoneInfoLevel2Col2,
			RequestVoice = VoiceRequest,
			NewStatus = NewStatusBusy,
			DefinedNewStatus = NewStatusClear,
			CancelUserEnquiryCommand = CancelUserEnquiry,
			UserEnquiryCommand = UserEnquiry,
			RrpPasswordResponse = RrpRequest,
			GpsPasswordResponse = RrpRequestNoResponse,
			LoginResponse = LoginPin,
			FormRequest = FormRequest_0x67,
			UserMessageNoHashCode = UserMessage,
			UserMessageWithHashCode = 0x8b,
			NewStatusPositionMaybe = StatusBusy,
			NewStatusPositionYes = StatusClear,
			DefinedNewStatusPositionMaybe = StatusBusyNoPlot,
			DefinedNewStatusPositionYes = StatusClearNoPlot,
			NewStatusExtended = ExtStatusBusy,
			NewStatusPositionExtended = ExtStatusClear,
			DefinedNewStatusExtended = ExtStatusBusyNoPlot,
			DefinedNewStatusPositionExtended = ExtStatusClearNoPlot,
			InfoRequest = PassengerInfo,
			EmergencyIndicator = Emergency,
			BidJobData = BidJobList,
			ShortStatusMessage = ShortStatus,
			DefinedShortStatusMessage = ShortStatusHighZone,
			ZoneUpdate = ZoneUpdateLongFormat,
			ActivationHello = ActivationResponse,
			ActivationChallenge = 0xac,
			ActivationSuccessCode = 0xad,
			ChipAndPinMessage = ChipAndPinResponse,
			/// <summary>
			/// CreditCardAvailable and CreditCardResult are both 0xcc, and CreditCardUnavailable
			/// and LoyaltyCardResult are both 0xcd, so these pairs cannot be told apart by id
			/// alone.
			/// </summary>
			CreditCardAvailable = CC_CreditCardMessage,
			CreditCardUnavailable = CD_CreditCardMessage,
			CreditCardResult = CC_CreditCardMessage,
			LoyaltyCardResult = CD_CreditCardMessage,
			MeterCapabilities = 0xc2,
			GhostTariff = 0xc3,
			GhostTariffEx = 0xc4
		}

		/// <summary>
		/// 0x84 has no member; TransactionOk is an alias of NoTransaction (0x85) and
		/// TransactionExpired of MoneyTimeout (0x87).
		/// </summary>
		public enum CreditCardMessageTypes : byte
		{
			TransactionCompleted = 0x80,
			WaitingMoney = 0x81,
			WaitingClearing = 0x82,
			SystemBusy = 0x83,
			NoTransaction = 0x85,
			TransactionFailed = 0x86,
			MoneyTimeout = 0x87,
			TransactionComplete = TransactionCompleted,
			TransactionYetToApprove = WaitingMoney,
			TransactionInProgress = WaitingClearing,
			CreditCardUnitBusy = SystemBusy,
			TransactionOk = NoTransaction,
			TransactionExpired = MoneyTimeout
		}
		#endregion
	}
}
