/*
 * Exposes the meter section of the vehicle parameters as typed properties, each backed by a
 * ByteParameter or UInt16Parameter that the constructor registers with the base row's Parameters
 * collection. Many getters let DeviceSecurity.Current.SystemSettings take precedence when
 * OverrideVehicleParameters is set, some only above a settings Version threshold. Meter type and
 * on/off action are resolved once by InitCachedParameters, with MidMode forcing a pulse meter, and
 * the Using*, HaveMeter and SendMeter* flags derive from those cached values. MeterSettingsChanged
 * compares the cached state with new settings, so it must run before the cache is rebuilt.
 */
using System;
using Zaltelio.Data;
using Zaltelio.Devices;

namespace Zaltelio.Parameters
{
	public class MeterParameters : ParameterTypesDataRow
	{
        /// <summary>
        /// Returns the value last resolved by InitCachedParameters, not the raw parameter; until
        /// that method first runs it is the enum's zero value.
        /// </summary>
        public MeterType MeterType
		{
            get { return iCachedMeterType; }
		}

		public UInt16 MeterBounceTime
		{
			get { return iMeterBounceTime.Value; }
		}

		public Boolean MeterPolarity
		{
			get 
            {
                // The system settings override replaces the vehicle parameter here with no Version
                // check, unlike QueryTariff and the seat sensor getters, which also require
                // Version > 2.
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters)
                {
                    return DeviceSecurity.Current.SystemSettings.MeterPolarityReversed;
                }
                else
                {
				    // Any nonzero byte gives true, e.g. 2.
				    return (iMeterPolarity.Value != 0);
                }
			}
		}

		public bool UsingMeter
		{
			// The fare calculator type is excluded here but included in
			// UsingMeterOrFareCalculator.
			get { return (UsingGpsMeter || UsingPulseMeter); }
		}
		
		public bool UsingMeterOrFareCalculator
		{
			get { return (UsingGpsMeter || UsingPulseMeter || UsingFareCalculator); }
		}
		
		public bool UsingGpsMeter
		{
			get
			{
				// Three GPS-based types count; GpsAndDefault also makes UsingDefaultMeter true, so
				// both flags can hold at once.
				switch (MeterType)
				{
					case MeterType.Gps:
					case MeterType.GpsPrivateHire:
					case MeterType.GpsAndDefault:
						return true;
					default:
						return false;
				}
			}
		}
		
		public bool UsingGpsMeterOrFareCalculator
		{
			get { return (UsingGpsMeter || UsingFareCalculator); }
		}
				
		public bool UsingPulseMeter
		{
			get { return MeterType == MeterType.Pulse; }
		}
		
		public bool UsingDefaultMeter
		{
			get
			{
				switch (MeterType)
				{
					case MeterType.Default:
					case MeterType.DefaultWithGpsDist:
					case MeterType.GpsAndDefault:
						return true;
				}
				return false;
			}
		}
		
		public bool UsingFareCalculator
		{
			get { return (MeterType == MeterType.GpsFareCalculator); }
		}

        public bool MeterMdtExtras
        {
            get { return MeterType == MeterType.F1MdtExtras; }
        }
		
		public bool TypeSupportsBluetooth
		{
			get
			{
				switch (MeterType)
				{
					case MeterType.Nitax57:
                    case MeterType.MiniTax:
					case MeterType.MiniTaxAlternate:
						return true;
					default:
						return false;
				}
			}
		}
		
		public MeterOnOffActionType MeterOnOffAction
		{
			get
			{
                return iCachedMeterOnOffAction;
			}
		}
		
		public bool HaveMeter
		{
			get
			{
				// Both conditions are needed: a meter type with action None still reports no
				// meter, e.g. the override path with SystemSettings.HaveMeter false sets action
				// None whatever MeterType it copied.
				return ((MeterType != MeterType.NoMeter) && (MeterOnOffAction != MeterOnOffActionType.None));
			}
		}

		public bool SendMeterOn
		{
			// A fare calculator suppresses on/off sends even when the SendOn bit is set;
			// SendGpsWithMeterMessage has no such exception.
			get { return (!UsingFareCalculator && ((MeterOnOffAction & MeterOnOffActionType.SendOn) != 0)); }
		}

		public bool SendMeterOff
		{
			get { return (!UsingFareCalculator && ((MeterOnOffAction & MeterOnOffActionType.SendOff) != 0)); }
		}
		
		public bool SendGpsWithMeterMessage
		{
            get { return ((MeterOnOffAction & MeterOnOffActionType.SendWithGps) != 0); }
		}
		
		public bool QueryTariff
		{
			get
			{
                // Reads the raw iMeterOnOffAction byte rather than the cached action, so with an
                // override at Version 2 or lower the QueryTariff bit still comes from the vehicle
                // parameter; the override path of InitCachedParameters never puts that bit in the
                // cache.
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
                {
                    return DeviceSecurity.Current.SystemSettings.MeterQueryTariff;
                }
                else
                {
				    return ((iMeterOnOffAction.Value & (byte)MeterOnOffActionType.QueryTariff) != 0);
                }
			}
		}
		
		public MeterShoutMode ShoutMode
		{
			get { return (MeterShoutMode)iShoutMode.Value; }
		}

		public string ComPort
		{
			// The stored byte is a port index that Device.Current.ExternalComPortName turns into a
			// port name.
			get { return Device.Current.ExternalComPortName(iComPort.Value); }
		}

		public UInt16 GprsDisableMeterTime
		{
			get { return iGprsDisableMeterTime.Value; }
		}

		public byte SeatSensorGpIn
        {
			get 
            {
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
                {
                    return DeviceSecurity.Current.SystemSettings.SeatSensorPin;
                }
                else
                {
				    return iSeatSensorGpIn.Value;
                }
			} 
        }

		public Boolean SeatSensorPolarity
		{
			get 
            {
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
                {
                    return DeviceSecurity.Current.SystemSettings.SeatSensorPolarityReversed;
                }
                else
                {
                    return iSeatSensorPolarity.Value != 0;
                }
			}
		}

		public MeterPulseInput MeterPulseInput
		{
			get
			{
				// MidMode forces no pulse input regardless of the stored value.
				return (iMidMode ? MeterPulseInput.None : (MeterPulseInput)iMeterPulseInput.Value);
			} 
		}

		public MeterRoofLightOutput MeterRoofLightOutput
		{
			get { return (MeterRoofLightOutput)iMeterRoofLightOutput.Value; } 
		}
		
		public MeterRoofLightPolarity MeterRoofLightPolarity
		{
			get
			{
				if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters)
				{
					// Maps the reversed flag to enum value 1 and otherwise to 0.
					return (MeterRoofLightPolarity)(DeviceSecurity.Current.SystemSettings.RoofLightPolarityReversed ? 1 : 0);
				}
				return (MeterRoofLightPolarity)iMeterRoofLightPolarity.Value;
			}
		}

		public bool AllowNoGps
		{
			get
			{
				return (iAllowNoGps.Value != 0);
			}
		}
				
		public Boolean DoNotHideWhenHired
		{
			get
			{
				// Only exactly 1 gives true; the default is 1, and any other value such as 2 reads
				// as false, unlike the nonzero tests in other getters.
				return (iDoNotHideWhenHired.Value == 1);
			}
		}

		public Boolean DisableOnBoot
		{
			get
			{
                // Depends only on Version > 0, not on OverrideVehicleParameters, so any settings
                // packet above Version 0 decides this flag.
                if (DeviceSecurity.Current.SystemSettings.Version > 0)
                {
                    return DeviceSecurity.Current.SystemSettings.MeterDisableOnBoot;
                }
                else
                {
				    return iDisableOnBoot.Value == 1;
                }
			}
		}		

		public Boolean ChargeDistanceWhenStopped
		{
			get
			{
				return (iChargeDistanceWhenStopped.Value == 1);
			}
		}

		public Boolean ManualWaitingTime
		{
			get
			{
				// iMeterOptions is a bit field: 0x01 here, 0x02 manual tariff change, 0x04 meter
				// on status, 0x08 journey log; e.g. 0x05 enables manual waiting time and meter on
				// status.
				return ((iMeterOptions.Value & 0x01) != 0);
			}
		}

		public Boolean AllowManualTariffChangeWhileHired
		{
			get
			{
				return ((iMeterOptions.Value & 0x02) != 0);
			}
		}
		
		public Boolean EnableMeterOnStatus
		{
			get
			{
				return ((iMeterOptions.Value & 0x04) != 0);
			}
		}
		
		public Boolean EnableJourneyLog
		{
			get
			{
				// MidMode forces the journey log on even when bit 0x08 is clear.
				return (iMidMode || ((iMeterOptions.Value & 0x08) != 0));
			}
		}

		public byte FareDecimalShift
		{
			get
			{
                // MidMode forces a shift of zero.
                return (iMidMode ? (byte)0 : iFareDecimalShift.Value);
			}
		}

		public Boolean MidMode
		{
			get { return iMidMode; }
			// Changing MidMode re-runs InitCachedParameters because MeterType and MeterOnOffAction
			// are served from the cache and would otherwise keep the previous mode's values.
			set
			{
				iMidMode = value;
				InitCachedParameters();
			}
		}

		#region Variables

		private ByteParameter iMeterType;
		private UInt16Parameter iMeterBounceTime;
		private ByteParameter iMeterPolarity;
		private ByteParameter iMeterOnOffAction;
		private ByteParameter iShoutMode;
		private ByteParameter iComPort;
		private UInt16Parameter iGprsDisableMeterTime;
		private ByteParameter iMeterPulseInput;
		private ByteParameter iMeterRoofLightOutput;
		private ByteParameter iMeterRoofLightPolarity;
		private ByteParameter iAllowNoGps;
		private ByteParameter iDoNotHideWhenHired;
		private ByteParameter iDisableOnBoot;
		private ByteParameter iChargeDistanceWhenStopped;
		private ByteParameter iMeterOptions;
		private ByteParameter iSeatSensorGpIn;
		private ByteParameter iSeatSensorPolarity;
		private ByteParameter iFareDecimalShift;
		private Boolean iMidMode = false;

		/// <summary>
		/// Written only by InitCachedParameters.
		/// </summary>
		private MeterType iCachedMeterType;
		private MeterOnOffActionType iCachedMeterOnOffAction;
		
		#endregion

        #region Constructor

		public MeterParameters()
			: base ("ParametersType.Meter")
		{
			// Each parameter gets its id, a key string and a default: bounce time 1000, shout mode
			// 1 and DoNotHideWhenHired 1, all others 0.
			iMeterType			= new ByteParameter((ParameterIds)ParameterIds.Meter_MeterType, "Parameter.Meter.Type", 0);
			iMeterBounceTime	= new UInt16Parameter((ParameterIds)ParameterIds.Meter_MeterBounceTime, "Parameter.Meter.MeterBounceTime", 1000);
			iMeterPolarity		= new ByteParameter((ParameterIds)ParameterIds.Meter_MeterPolarity, "Parameter.Meter.MeterPolarity", 0);
			iMeterOnOffAction	= new ByteParameter((ParameterIds)ParameterIds.Meter_OnOffAction, "Parameter.Meter.OnOffMode", 0);
			iShoutMode			= new ByteParameter((ParameterIds)ParameterIds.Meter_ShoutMode, "Parameter.Meter.ShoutMode", 1);
			iComPort			= new ByteParameter((ParameterIds)ParameterIds.Meter_ComPort, "Parameter.Meter.ComPort", 0);
			iGprsDisableMeterTime = new UInt16Parameter((ParameterIds)ParameterIds.Meter_GprsDisableMeterTime, "Parameter.Meter.GprsDisableMeterTime", 0);
			iSeatSensorGpIn		= new ByteParameter((ParameterIds)ParameterIds.Meter_SeatSensorGpIn, "Parameter.Meter.SeatSensorGpIn", 0);
			iSeatSensorPolarity	= new ByteParameter((ParameterIds)ParameterIds.Meter_SeatSensorPolarity, "Parameter.Meter.SeatSensorPolarity", 0);
			iMeterPulseInput	= new ByteParameter((ParameterIds)ParameterIds.Meter_PulseInput, "Parameter.Meter.PulseInput", 0);
			iMeterRoofLightOutput	= new ByteParameter((ParameterIds)ParameterIds.Meter_RoofLightOutput, "Parameter.Meter.RoofLightOutput", (byte)0);
			iMeterRoofLightPolarity = new ByteParameter((ParameterIds)ParameterIds.Meter_RoofLightPolarity, "Parameter.Meter.RoofLightPolarity", (byte)0);
			iAllowNoGps			= new ByteParameter((ParameterIds)ParameterIds.Meter_AllowNoGps, "Parameter.Meter.AllowNoGps", (byte)0);
			iDoNotHideWhenHired = new ByteParameter((ParameterIds)ParameterIds.Meter_DoNotHideWhenHired, "Parameter.Meter.DoNotHideWhenHired", 1);
			iDisableOnBoot      = new ByteParameter((ParameterIds)ParameterIds.Meter_DisableOnBoot, "Parameter.Meter.DisableOnBoot", 0);
			iChargeDistanceWhenStopped = new ByteParameter((ParameterIds)ParameterIds.Meter_ChargeDistanceWhenStopped, "Parameter.Meter.ChargeDistanceWhenStopped", 0);
			iMeterOptions		= new ByteParameter((ParameterIds)ParameterIds.Meter_Options, "Parameter.Meter.Options", (byte)0);
			iFareDecimalShift	= new ByteParameter((ParameterIds)ParameterIds.Meter_FareDecimalShift, "Parameter.Meter.FareDecimalShift", 0);

			Parameters.Add(iMeterType);
			Parameters.Add(iMeterBounceTime);
			Parameters.Add(iMeterPolarity);
			Parameters.Add(iMeterOnOffAction);
			Parameters.Add(iShoutMode);
			Parameters.Add(iComPort);
			Parameters.Add(iGprsDisableMeterTime);
			Parameters.Add(iSeatSensorGpIn);
			Parameters.Add(iSeatSensorPolarity);
			Parameters.Add(iMeterPulseInput);
			Parameters.Add(iMeterRoofLightOutput);
			Parameters.Add(iMeterRoofLightPolarity);
			Parameters.Add(iAllowNoGps);
			Parameters.Add(iDoNotHideWhenHired);
			Parameters.Add(iDisableOnBoot);
			Parameters.Add(iChargeDistanceWhenStopped);
			Parameters.Add(iMeterOptions);
			Parameters.Add(iFareDecimalShift);
		}

		#endregion

        #region InitCachedParameters

        /// <summary>
        /// The order of the checks sets precedence: MidMode beats the system settings override,
        /// which beats the stored parameters. In MidMode the type is Pulse but the action still
        /// comes from the stored byte, so HaveMeter then depends on that byte being nonzero.
        /// </summary>
        public override void InitCachedParameters()
        {
            if (iMidMode)
            {
                iCachedMeterType = MeterType.Pulse;
                iCachedMeterOnOffAction = (MeterOnOffActionType)iMeterOnOffAction.Value;
            }
            else if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters)
            {
                iCachedMeterType = DeviceSecurity.Current.SystemSettings.MeterType;
                // The override carries only a HaveMeter flag, so a meter gets the fixed action
                // SendOn, SendOff and SendWithGps, and no meter gets None.
                iCachedMeterOnOffAction = (DeviceSecurity.Current.SystemSettings.HaveMeter)
                    ? MeterOnOffActionType.SendWithGps | MeterOnOffActionType.SendOff | MeterOnOffActionType.SendOn
                    : MeterOnOffActionType.None;
            }
            else
            {
                iCachedMeterType = (MeterType)iMeterType.Value;
                iCachedMeterOnOffAction = (MeterOnOffActionType)iMeterOnOffAction.Value;
            }
        }

        #endregion

        #region MeterSettingsChanged

        /// <summary>
        /// Guess whether meter settings have changed; either explicitly (through parameters) or implied (through system settings)
        /// </summary>
        public bool MeterSettingsChanged(SystemSettings aOldSettings, SystemSettings aNewSettings)
        {
            // mid always sends meter
            if (!Configuration.Current.Meter.MidMode)
            {
                // New settings override the vehicle: changed when meter presence differs from the
                // cached HaveMeter, or when the new settings have a meter and the type differs; a
                // type change without a meter is ignored.
                if (aNewSettings.OverrideVehicleParameters)
                {
                    if (HaveMeter != aNewSettings.HaveMeter || (aNewSettings.HaveMeter && iCachedMeterType != aNewSettings.MeterType))
                    {
                        return true;
                    }
                }
                else if (aOldSettings.OverrideVehicleParameters)
                {
                    // The override is being dropped: meter presence is rebuilt from the raw
                    // parameters, treating type value 100 or action 0 as no meter, and compared
                    // with the cached state left from the override.
                    var meter = (iMeterType.Value != 100 && iMeterOnOffAction.Value != 0);

                    if (meter != HaveMeter || (meter && iMeterType.Value != (byte)iCachedMeterType))
                    {
                        return true;
                    }
                }
            }

            // The seat sensor check runs even in MidMode: the old effective pin (stored parameter,
            // or the old settings pin when it overrode at Version > 2) is compared with
            // SeatSensorGpIn, which reads DeviceSecurity.Current rather than aNewSettings.
            var seatSensor = iSeatSensorGpIn.Value;

            if (aOldSettings.OverrideVehicleParameters && aOldSettings.Version > 2)
            {
                seatSensor = aOldSettings.SeatSensorPin;
            }

            return (seatSensor != SeatSensorGpIn);
        }
        
        #endregion
	}
}
