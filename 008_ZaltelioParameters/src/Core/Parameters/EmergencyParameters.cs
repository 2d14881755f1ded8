/*
 * Holds the emergency and panic-button settings as typed parameters with defaults, added to the
 * base row's Parameters list in construction order. Whether a panic button exists is worked out in
 * InitCachedParameters and kept in a field, because the system settings can override the vehicle
 * parameter. EmergencySettingsChanged compares that cached answer against what the current or
 * previous settings give; it does not update the cache, so InitCachedParameters has to run again
 * to pick up a change.
 */
using System;

namespace Zaltelio.Parameters
{
	public class EmergencyParameters : ParameterTypesDataRow
	{
		private ByteParameter iEmergencyMode;
		private ByteParameter iPanicPolarity;
		private Int16Parameter iPanicRepeatTime;
		private Int16Parameter iPanicBounceTime;
		private UInt16Parameter iEmergencyVoiceTime;
		private ByteParameter iEmergencyMaxRetries;

		/// <summary>
		/// Stays false until InitCachedParameters runs, so PanicButton and EmergencyVoice both read
		/// false before then.
		/// </summary>
		private bool iCachedPanicButton;

		#region Properties

		public bool PanicButton
		{
			get { return iCachedPanicButton; }
		}

		public bool EmergencyVoice
		{
			// True only when a panic button is present and the mode byte equals EmergencyVoice;
			// with the default mode, Emergency, it is false.
			get { return (PanicButton && (iEmergencyMode.Value == (byte)EmergencyMode.EmergencyVoice)); }
		}

		public bool PanicPolarity
		{
			// Any nonzero byte counts as true; the default is 0.
			get { return (iPanicPolarity.Value != 0); }
		}

		public short PanicRepeatTime
		{
			get { return iPanicRepeatTime.Value; }
		}

		public short PanicBounceTime
		{
			get { return iPanicBounceTime.Value; }
		}

		public int VoiceTime
		{
			get { return iEmergencyVoiceTime.Value; }
		}

		public byte MaxRetries
		{
			get { return iEmergencyMaxRetries.Value; }
		}

		#endregion

		public EmergencyParameters()
			: base(ParametersType.Emergency)
		{
			iEmergencyMode = new ByteParameter(ParameterIds.Emergency_Mode, "Parameter.Emergency.EmergencyMode", (byte)EmergencyMode.Emergency);
			iPanicPolarity = new ByteParameter(ParameterIds.Emergency_PanicPolarity, "Parameter.Emergency.PanicPolarity", 0);
			iPanicRepeatTime = new Int16Parameter(ParameterIds.Emergency_PanicRepeatTime, "Parameter.Emergency.PanicRepeatTime", 20000);
			iPanicBounceTime = new Int16Parameter(ParameterIds.Emergency_PanicBounceTime, "Parameter.Emergency.PanicBounceTime", 100);
			iEmergencyVoiceTime = new UInt16Parameter(ParameterIds.Emergency_VoiceTime, "Parameter.Emergency.VoiceTime", 10000);
			iEmergencyMaxRetries = new ByteParameter(ParameterIds.Emergency_MaxRetries, "Parameter.Emergency.MaxRetries", 2);

      Parameters.Add(iEmergencyMode);
      Parameters.Add(iPanicPolarity);
      Parameters.Add(iPanicRepeatTime);
      Parameters.Add(iPanicBounceTime);
      Parameters.Add(iEmergencyVoiceTime);
      Parameters.Add(iEmergencyMaxRetries);
		}

		public override void InitCachedParameters()
		{
			// The system settings win only when they ask to override and their Version is above 2;
			// for example Version 2 with the override on still takes the value from the mode
			// parameter.
			if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
			{
				iCachedPanicButton = DeviceSecurity.Current.SystemSettings.PanicButton;
				return;
			}
			else
				iCachedPanicButton = iEmergencyMode.Value != (byte)EmergencyMode.NoPanicButton;
		}

		public bool EmergencySettingsChanged(SystemSettings aOldSettings)
		{
			// Three cases: an override active now compares the cache against the new PanicButton;
			// an override only in the old settings compares it against the mode parameter, since
			// the cache still holds the old override value; otherwise it returns false, so a
			// change to the mode parameter alone is not reported. aOldSettings is read only when
			// the current override is inactive.
			if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
				return iCachedPanicButton != DeviceSecurity.Current.SystemSettings.PanicButton;
			else
			{
				if (aOldSettings.OverrideVehicleParameters && aOldSettings.Version > 2)
					return iCachedPanicButton != (iEmergencyMode.Value != (byte)EmergencyMode.NoPanicButton);
			}
			return false;
		}

	}
}
