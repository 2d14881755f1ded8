/*
 * Exposes the miscellaneous vehicle parameters as typed getters over parameter objects registered
 * in the constructor, covering zone display, printer, voice dial, feature access and Bluetooth PIA
 * options. Most values decode a byte directly or as bit fields, and several let
 * DeviceSecurity.Current.SystemSettings take over depending on OverrideVehicleParameters and a
 * Version threshold of 0, 2 or 3 depending on the getter. Printer type is resolved into a cache by
 * InitCachedParameters, while printer baud rate, detection and protocol are decoded on each read
 * from one protocol byte. MiscSettingsChanged compares cached and current state against the
 * previous settings, so it must be called before InitCachedParameters rebuilds the cache.
 */
using System;
using Zaltelio.Core.Printing;
using Zaltelio.Data;
using Zaltelio.Devices;
using Zaltelio.UI.Settings;

namespace Zaltelio.Parameters
{
	public class MiscParameters : ParameterTypesDataRow
	{
        #region Printer Protocols

        /// <summary>
        /// Protocol byte values: each combines a protocol with a baud rate and whether to detect
        /// the printer, and the private getters at the end decode them; e.g. 0x06 means Woosim at
        /// 9600 with detection.
        /// </summary>
        private const byte kPrinterProtocolEscPos = 0x00;
        private const byte kPrinterProtocolWoosim57600 = 0x01;
        private const byte kPrinterProtocolWoosim57600Detect = 0x02;
        private const byte kPrinterProtocolAble = 0x03;
        private const byte kPrinterProtocolAbleDetect = 0x04;
        private const byte kPrinterProtocolWoosim9600 = 0x05;
        private const byte kPrinterProtocolWoosim9600Detect = 0x06;

        #endregion

        public String UserPassword
		{
			get
			{
				// Returns the value in string form via GetValueString rather than as the raw
				// Value.
				return iUserPassword.GetValueString();
			}
		}

		public bool SendPowerOn
		{
			get { return (iSendPowerOnMode.Value != 0); }
		}

		public bool SendPowerOff
		{
			get{ return (iSendPowerOffMode.Value != 0); }
		}

		public short ZonesDisplayed
		{
			get { return iZonesDisplayed.Value; }
            // The only writable zone setting; it writes straight to the parameter.
            set
            {
                iZonesDisplayed.Value = value;
            }
		}

		public int ZoneDisplayFormat
		{
			// The low three bits give a format from 0 to 7, and bit 0x08 is a separate flag read
			// by HideZoneInfoWhenBusy; e.g. 0x0B gives format 3 with hiding on.
			get { return iZoneDisplayFormat.Value & 0x7; }
		}

		public bool HideZoneInfoWhenBusy
		{
			get { return (iZoneDisplayFormat.Value & 0x08) != 0; }
		}
		
		public ZoneDisplayLayout ZoneDisplayLayout
		{
			get{ return (ZoneDisplayLayout)iZoneDisplayLayout.Value; }
		}

		public bool AutoZoneSelect
		{
			get { return (iAutoZoneSelect.Value != 0); }
		}

		public byte ZoneCol3Time
		{
            get
            {
                // With any settings Version above 0, the advanced booking times from system
                // settings replace the stored values whether or not OverrideVehicleParameters is
                // set; the stored defaults are 15 and 30.
                if (DeviceSecurity.Current.SystemSettings.Version > 0)
                {
                    return DeviceSecurity.Current.SystemSettings.AdvancedBookingTime1;
                }
                else
                {
			        return iZoneCol3Time.Value;
                }
            }
		}

		public byte ZoneCol4Time
		{
			get
			{
                if (DeviceSecurity.Current.SystemSettings.Version > 0)
                {
                    return DeviceSecurity.Current.SystemSettings.AdvancedBookingTime2;
                }
                else
                {
                    return iZoneCol4Time.Value;
                }
			}
		}

		public BidBeep BidBeepMode
		{
			get { return (BidBeep)iBidBeepMode.Value; }
		}
		
		public bool UsingAiportBrowser
		{
			get { return (iWebsiteMode.Value != 0); }
		}
		
		public string AirportFilter
		{
			get { return iAirportFilter.Value; }
		}
		
		public bool UsingDriverMessages
		{
			get { return (iPredefinedTextMsgMode.Value != 0); }
		}
		
		public bool UsingJobPreview
		{
			get { return (iChauffeurMode.Value != 0); }
		}
		
		public Boolean DisableUiWhenMobile
		{
			get
			{
				return (iDisableUiWhenMobile.Value != 0);
			}
		}

		public PowerDown PowerDownMode
		{
			get { return (PowerDown)iPowerDownMode.Value; }
		}
		
		public Boolean AllowVoiceDial
		{
			get
			{
				// iVoiceDialMode is a VoiceDialBehaviour bit set, and EnableVoiceDial must be set
				// to allow dialling.
				return ((iVoiceDialMode.Value & (byte)VoiceDialBehaviour.EnableVoiceDial) != 0);
			}
		}

		public Boolean PhoneCustomerDirect
		{
			get
			{
				// Inverted sense: direct customer calls are allowed unless DisableCustomerDirect
				// is set, so the default 0 gives true.
				return ((iVoiceDialMode.Value & (byte)VoiceDialBehaviour.DisableCustomerDirect) == 0);
			}
		}
		
		public byte MicPosition
		{
			get 
			{ 
				byte lMicPos = iMicPosition.Value;
				// Only 1 to 6 are accepted; anything else, including the stored default 0, falls
				// back to 3.
				return ((lMicPos >= 1 && lMicPos <= 6) ? lMicPos : (byte)3); 
			}
		}
		
		public bool ShowPrePobStatus
		{
			// iCustomisationMode holds a single choice, so at most one of these four flags is
			// true, and values outside 1 to 4 turn all of them off.
			get { return (iCustomisationMode.Value == 1); }
		}
		
		public bool ShowActiveZonesShortcut
		{
			get { return (iCustomisationMode.Value == 2); }
		}
		
		public bool AlternativeMeterColour
		{
			get { return (iCustomisationMode.Value == 3); }
		}
		
		public bool HideEmergencyShortcut
		{
			get { return (iCustomisationMode.Value == 4); }
		}

		/// <summary>
		/// Cached value of printer type
		/// </summary>
		/// <remarks>
		/// This is the same as iPrinterType, unless vehicle parameters are overridden and it's a new 
		/// system (Version>2) in which case it's the type specified in the system settings packet.
		/// Normally you'd want to use PrinterType which returns this cached value.
		/// </remarks>
		private PrinterType iCachedPrinterType;

		public PrinterType PrinterType
		{
			// Returns the cache built by InitCachedParameters; raw iPrinterType changes show up
			// only after that method runs again.
			get { return iCachedPrinterType; }
		}

		public string PrinterComPort
		{
			get { return Device.Current.ExternalComPortName(iPrinterComPort.Value); }
		}

		public int PrinterBaudRate
		{
			get
			{
                // The override needs both the flag and Version > 2; otherwise the rate is decoded
                // from the stored protocol byte.
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
                {
                    return DeviceSecurity.Current.SystemSettings.PrinterBaudRate;
                }
                else
                {
				    return PrinterBaudRateFromParam;
                }
			}
		}

		public Boolean DetectPrinter
		{
			get
			{
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
                {
                    return DeviceSecurity.Current.SystemSettings.PrinterDetection;
                }
                else
                {
                    return DetectPrinterFromParam;
                }
			}
		}

		public PrinterProtocol PrinterProtocol
		{
			get
			{
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
                {
                    return DeviceSecurity.Current.SystemSettings.PrinterProtocol;
                }
                else
                {
                    return PrinterProtocolFromParam;
                }
			}
		}
		
		public ScreenOrientationMode ScreenOrientation
		{
			get { return (ScreenOrientationMode)iScreenOrientation.Value; }
		}

		public Device.UsbOtgMode UsbMode
		{
			get { return (Device.UsbOtgMode)iUsbMode.Value; }
		}

		public bool EnableBtPia
		{
            // Any nonzero mode enables PIA; the named bits only refine it, so a mode with a single
            // option bit set still counts as enabled.
            get { return (BtPiaMode != 0); }
		}
		
		public bool NoBtPiaWarning
		{
            get { return ((BtPiaMode & (byte)BtPiaModeType.NoWarningMessages) != 0); }
		}
		
		public bool EnableBtPiaRelay
		{
            get { return ((BtPiaMode & (byte)BtPiaModeType.EnableRelay) != 0); }
		}
		
		public bool EnableBtPiaWatchdog
		{
            get { return ((BtPiaMode & (byte)BtPiaModeType.EnableWatchdog) != 0); }
		}

		#region Variables

		private Int32Parameter iUserPassword;
		private ByteParameter iSendPowerOnMode;
		private ByteParameter iSendPowerOffMode;
		private Int16Parameter iZonesDisplayed;
		private ByteParameter iZoneDisplayFormat;
		private ByteParameter iZoneDisplayLayout;
		private ByteParameter iAutoZoneSelect;
		private ByteParameter iZoneCol3Time;
		private ByteParameter iZoneCol4Time;
		private ByteParameter iBidBeepMode;
		private ByteParameter iWebsiteMode;
		private ByteParameter iPredefinedTextMsgMode;
		private ByteParameter iChauffeurMode;
		private ByteParameter iDisableUiWhenMobile;
		private ByteParameter iPowerDownMode;
		private ByteParameter iVoiceDialMode;
		private ByteParameter iMicPosition;
		private Int32Parameter iCustomisationMode;
		private StringParameter iAirportFilter;
		private ByteParameter iPrinterType;
		private ByteParameter iPrinterComPort;
		private ByteParameter iPrinterProtocol;
		private UInt16Parameter iFeatureAccess;
		private ByteParameter iScreenOrientation;
		private ByteParameter iUsbMode;
		private ByteParameter iBtPiaMode;

		#endregion

		#region Constructor

		public MiscParameters()
			: base ("ParametersType.Misc")
		{
			// Defaults: zone column times 15 and 30, bid beep mode 2, power down mode 2 and auto
			// zone select 1, with feature access 0, which makes every feature available.
			iUserPassword				= new Int32Parameter((ParameterIds)ParameterIds.Misc_UserPassword, "Parameter.Misc.UserPassword", 11111111, (byte)8);
			iSendPowerOnMode			= new ByteParameter((ParameterIds)ParameterIds.Misc_SendPowerOn, "Parameter.Misc.SendPowerOn", 0);
			iSendPowerOffMode			= new ByteParameter((ParameterIds)ParameterIds.Misc_SendPowerOff, "Parameter.Misc.SendPowerOff", 0);
			iZonesDisplayed				= new Int16Parameter((ParameterIds)ParameterIds.Misc_ZonesDisplayed, "Parameter.Misc.ZonesDisplayed", 0);
			iZoneDisplayFormat			= new ByteParameter((ParameterIds)ParameterIds.Misc_ZoneDisplayFormat, "Parameter.Misc.ZoneDisplayFormat", 0);
			iZoneDisplayLayout			= new ByteParameter((ParameterIds)ParameterIds.Misc_ZoneDisplayLayout, "Parameter.Misc.ZoneDisplayLayout", 0);
			iAutoZoneSelect				= new ByteParameter((ParameterIds)ParameterIds.Misc_AutoZoneSelect, "Parameter.Misc.AutoZoneSelect", 1);
			iZoneCol3Time				= new ByteParameter((ParameterIds)ParameterIds.Misc_ZoneCol3Time, "Parameter.Misc.ZoneCol3Time", 15);
			iZoneCol4Time				= new ByteParameter((ParameterIds)ParameterIds.Misc_ZoneCol4Time, "Parameter.Misc.ZoneCol4Time", 30);
			iBidBeepMode				= new ByteParameter((ParameterIds)ParameterIds.Misc_BidBeepMode, "Parameter.Misc.BidBeepMode", 2);
			iWebsiteMode				= new ByteParameter((ParameterIds)ParameterIds.Misc_WebsiteMode, "Parameter.Misc.WebsiteMode", 0);
			iAirportFilter				= new StringParameter((ParameterIds)ParameterIds.Misc_AirportFilter, "Parameter.Misc.AirportFilter", "@GBR.EN");
			iPredefinedTextMsgMode		= new ByteParameter((ParameterIds)ParameterIds.Misc_PredefinedTextMsgMode, "Parameter.Misc.PredefinedTextMsgMode", 0);
			iChauffeurMode				= new ByteParameter((ParameterIds)ParameterIds.Misc_ChauffeurMode, "Parameter.Misc.ChauffeurMode", 0);
			iDisableUiWhenMobile		= new ByteParameter((ParameterIds)ParameterIds.Misc_DisableUiWhenMobile, "Parameter.Misc.DisableUiWhenMobile", 0);
			iPowerDownMode				= new ByteParameter((ParameterIds)ParameterIds.Misc_PowerDownMode, "Parameter.Misc.PowerDownMode", 2);
			iVoiceDialMode				= new ByteParameter((ParameterIds)ParameterIds.Misc_VoiceDialMode, "Parameter.Misc.VoiceDialMode", 0);
			iMicPosition				= new ByteParameter((ParameterIds)ParameterIds.Misc_MicPosition, "Parameter.Misc.MicPosition", 0);
			iCustomisationMode			= new Int32Parameter((ParameterIds)ParameterIds.Misc_CustomisationMode, "Parameter.Misc.CustomisationMode", 0);
			iPrinterType				= new ByteParameter((ParameterIds)ParameterIds.Misc_PrinterType, "Parameter.Misc.PrinterType", 0);
			iPrinterComPort				= new ByteParameter((ParameterIds)ParameterIds.Misc_PrinterComPort, "Parameter.Misc.PrinterComPort", 0);
			iPrinterProtocol			= new ByteParameter((ParameterIds)ParameterIds.Misc_PrinterProtocol, "Parameter.Misc.PrinterProtocol", 0);
			iFeatureAccess				= new UInt16Parameter((ParameterIds)ParameterIds.Misc_FeatureAccess, "Parameter.Misc.FeatureAccess", 0);
			iScreenOrientation			= new ByteParameter((ParameterIds)ParameterIds.Misc_ScreenOrientation, "Parameter.Misc.ScreenOrientation", 0);
			iUsbMode					= new ByteParameter((ParameterIds)ParameterIds.Misc_UsbMode, "Parameter.Misc.UsbMode", 0);
			iBtPiaMode					= new ByteParameter((ParameterIds)ParameterIds.Misc_BtPiaMode, "Parameter.Misc.BtPiaMode", 0);

			Parameters.Add(iUserPassword);
			Parameters.Add(iSendPowerOnMode);
			Parameters.Add(iSendPowerOffMode);
			Parameters.Add(iZonesDisplayed);
			Parameters.Add(iZoneDisplayFormat);
			Parameters.Add(iZoneDisplayLayout);
			Parameters.Add(iAutoZoneSelect);
			Parameters.Add(iZoneCol3Time);
			Parameters.Add(iZoneCol4Time);
			Parameters.Add(iBidBeepMode);
			Parameters.Add(iWebsiteMode);
			Parameters.Add(iAirportFilter);
			Parameters.Add(iPredefinedTextMsgMode);
			Parameters.Add(iChauffeurMode);
			Parameters.Add(iDisableUiWhenMobile);
			Parameters.Add(iPowerDownMode);
			Parameters.Add(iVoiceDialMode);
			Parameters.Add(iMicPosition);
			Parameters.Add(iCustomisationMode);
			Parameters.Add(iPrinterType);
			Parameters.Add(iPrinterComPort);
			Parameters.Add(iPrinterProtocol);
			Parameters.Add(iFeatureAccess);
			Parameters.Add(iScreenOrientation);
			Parameters.Add(iUsbMode);
			Parameters.Add(iBtPiaMode);
		}

		#endregion

        #region InitCachedParameters

        public override void InitCachedParameters()
        {
            // Printer type comes from the system settings PrinterConnection only with an override
            // at Version > 2, matching the printer getters; this must run again after settings or
            // parameters change, since PrinterType reads only this cache.
            if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
            {
                iCachedPrinterType = DeviceSecurity.Current.SystemSettings.PrinterConnection;
            }
            else
            {
                iCachedPrinterType = (PrinterType)iPrinterType.Value;
            }
        }

        #endregion

		public bool IsFeatureAvailable(Feature aFeature)
		{
			// A set bit marks the feature as unavailable; e.g. access 0x0005 with feature 0x0004
			// masks to 4 and returns false.
			return ((iFeatureAccess.Value & (ushort)aFeature) == 0);
		}
		
		public void SetFeatureAvailable(Feature aFeature, bool aAvailable)
		{
			// Clears the feature's bit to allow it and sets it to forbid it, leaving other
			// features' bits untouched; e.g. allowing 0x0004 from 0x0005 gives 0x0001.
			if (aAvailable)
			{
				iFeatureAccess.Value &= (ushort)~(ushort)aFeature;
			}
			else
			{
				iFeatureAccess.Value |= (ushort)aFeature;
			}
		}

		#region PrinterProtocol getters

        private int PrinterBaudRateFromParam
        {
            get
            {
                // Only 0x01 and 0x02 run at 57600; every other value, including unlisted ones,
                // falls back to 9600.
                switch (iPrinterProtocol.Value)
                {
                    case 0x01:
                    case 0x02:
                        return 57600;

                    default:
                        return 9600;
                }
            }
        }

        private Boolean DetectPrinterFromParam
        {
            get
            {
                // The even codes 0x02, 0x04 and 0x06 are the detect variants; 0x00 and all other
                // values give no detection.
                switch (iPrinterProtocol.Value)
                {
                    case 0x02:
                    case 0x04:
                    case 0x06:
                        return true;

                    default:
                        return false;
                }
            }
        }

        private PrinterProtocol PrinterProtocolFromParam
        {
            get
            {
                // 0x03 and 0x04 are Able; 0x01, 0x02, 0x05 and 0x06 are Woosim; 0x00 or any
                // unlisted value is EscPos.
                switch (iPrinterProtocol.Value)
                {
                    case 0x03:
                    case 0x04:
                        return PrinterProtocol.Able;

                    case 0x01:
                    case 0x02:
                    case 0x05:
                    case 0x06:
                        return PrinterProtocol.Woosim;

                    default:
                        return PrinterProtocol.EscPos;
                }
            }
        }

        #endregion

        #region Bluetooth getters

        private byte BtPiaMode
        {
            get
            {
                // Uses Version > 3, one higher than the printer overrides, so a Version 3 override
                // still leaves this mode on the stored parameter.
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 3)
                {
                    return DeviceSecurity.Current.SystemSettings.BtPiaMode;
                }
                else
                {
                    return iBtPiaMode.Value;
                }
            }
        }

        #endregion

        #region MiscSettingsChanged

        /// <summary>
        /// Guess whether misc settings have changed; either explicitly (through parameters) or implied (through system settings)
        /// </summary>
        public bool MiscSettingsChanged(SystemSettings aOldSettings)
        {
            // Works out the old effective PIA mode the same way BtPiaMode does, but from
            // aOldSettings, and reports a change when its enabled state differs from the current
            // one.
            var piaDisabled = aOldSettings.OverrideVehicleParameters && aOldSettings.Version > 3
                ? aOldSettings.BtPiaMode
                : iBtPiaMode.Value;

            if ((piaDisabled != 0) != EnableBtPia) return true;

            // With a current override, the cached type is compared with the current connection,
            // which can only differ while the cache still holds older values; when an override has
            // just been dropped, it is compared with the raw parameter instead.
            if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version>2)
            {
                return iCachedPrinterType != DeviceSecurity.Current.SystemSettings.PrinterConnection;
            }
            else if (aOldSettings.OverrideVehicleParameters && aOldSettings.Version > 2)
            {
                return iCachedPrinterType != (PrinterType)iPrinterType.Value;
            }

            // With no override in either the old or current settings, a change to the stored
            // printer type is not reported here.
            return false;
        }

        #endregion
	}
}
