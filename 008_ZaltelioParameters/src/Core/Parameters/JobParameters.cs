/*
 * Holds the job-offer settings: accept timeout and delay, storage limit, headset and
 * text-to-speech switches, signature mode and a bit-coded reject mode. Each is a typed parameter
 * with a default, added to the base row's Parameters list in order. The reject options are
 * separate bits of one byte, and two properties let the system settings replace the stored value.
 */
using System;
using Zaltelio.Data;



namespace Zaltelio.Parameters
{
	public class JobParameters : ParameterTypesDataRow
	{
		private Int16Parameter	iAcceptJobTimeout;
		private Int16Parameter	iAcceptDelayTime;
		private ByteParameter	iMaxJobsStored;
		/// <summary>
		/// One byte holding reject options as bits: 1 meter on, 2 no GPS, 4 manual reject, 8 no
		/// external power, 16 no BtPia. For example 0x0A sets RejectJobIfNoGps and
		/// RejectJobIfNoExternalPower only.
		/// </summary>
		private ByteParameter	iRejectJobMode;                                  
        private ByteParameter   iRejectRetryCount;        
        private Int16Parameter  iHeadsetJobAcceptExtention;
        private ByteParameter   iAllowHeadsetAcceptJobs;
        private ByteParameter   iEnableJobTTS;
		private ByteParameter	iSignatureMode;

        #region Properties
        public Int16 AcceptJobTimeout
        {
            get { return iAcceptJobTimeout.Value; }
        }

        /// <summary>
        /// The Int16 value is widened to Int32, so it still stays within the Int16 range, at most
        /// 32767, despite the wider return type.
        /// </summary>
        public Int32 AcceptDelayTime
        {
            get { return iAcceptDelayTime.Value; }
        }
      
        public Byte MaxJobsStored
        {
            get { return iMaxJobsStored.Value; }
        }

        public Boolean RejectJobIfMeterOn
        {
            get { return ((iRejectJobMode.Value & 1) != 0); }
        }

        public Boolean RejectJobIfNoGps
        {
            get { return ((iRejectJobMode.Value & 2) != 0); }
        }

        public Boolean AllowManualReject
        {
            get { return ((iRejectJobMode.Value & 4) != 0); }
        }

        public Boolean RejectJobIfNoExternalPower
        {
            get { return ((iRejectJobMode.Value & 8) != 0); }
        }



		public Boolean RejectJobIfNoBtPia
		{
			get
			{
				// With the override on and Version above 3 the system settings decide and bit 16
				// is ignored; at Version 3 or lower the bit applies.
				if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 3)
					return DeviceSecurity.Current.SystemSettings.RejectJobNoPIA;
				else
					return ((iRejectJobMode.Value & 16) != 0);
			}
		}

        public Byte RejectRetryCount
        {
            get { return iRejectRetryCount.Value; }
        }

        public Int16 HeadsetJobAcceptExtention
        {
            get { return iHeadsetJobAcceptExtention.Value; }
        }

        public Boolean AllowHeadsetAcceptJobs
        {
            get { return (iAllowHeadsetAcceptJobs.Value != 0); }
        }

        public Boolean EnableJobTTS
        {
            get { return (iEnableJobTTS.Value != 0); }
        }


		public Boolean SignatureMode
		{
			get
			{
				// Unlike the reject override this checks only Version, not
				// OverrideVehicleParameters, so any settings Version above 0 replaces the stored
				// value.
				if (DeviceSecurity.Current.SystemSettings.Version > 0)
					return DeviceSecurity.Current.SystemSettings.SignatureCapture;
				else
					return (iSignatureMode.Value != 0);
			}
		}

        #endregion

		public JobParameters()
			: base(ParametersType.Job)
		{
			// The 20000 defaults fit below 32767, the largest value an Int16 parameter can hold.
			iAcceptJobTimeout = new Int16Parameter(ParameterIds.Job_AcceptJobTimeout, "Parameter.Job.AcceptJobTimeout", 20000);
			iAcceptDelayTime = new Int16Parameter(ParameterIds.Job_AcceptDelayTime, "Parameter.Job.AcceptDelayTime", 500);
			iMaxJobsStored = new ByteParameter(ParameterIds.Job_MaxJobsStored, "Parameter.Job.MaxJobsStored", 30);
			iRejectJobMode = new ByteParameter(ParameterIds.Job_RejectJobMode, "Parameter.Job.RejectJobMode", (byte)RejectJobMode.TimerStoppedOnly);
			iRejectRetryCount = new ByteParameter(ParameterIds.Job_RejectRetryCount, "Parameter.Job.RejectRetryCount", 3);
			iHeadsetJobAcceptExtention = new Int16Parameter(ParameterIds.Job_HeadsetJobAcceptExt, "Parameter.Job.HeadsetJobAcceptExt", 20000);
			iAllowHeadsetAcceptJobs = new ByteParameter(ParameterIds.Job_AllowHeadsetAcceptJobs, "Parameter.Job.AllowHeadsetAcceptJobs", 1);
			iEnableJobTTS = new ByteParameter(ParameterIds.Job_EnableJobTTS, "Parameter.Job.EnableJobTTS", 0);
			iSignatureMode = new ByteParameter(ParameterIds.Job_SignatureMode, "Parameter.Job.SignatureMode", 0);

      Parameters.Add(iAcceptJobTimeout);
      Parameters.Add(iAcceptDelayTime);
      Parameters.Add(iMaxJobsStored);
      Parameters.Add(iRejectJobMode);
      Parameters.Add(iRejectRetryCount);
      Parameters.Add(iHeadsetJobAcceptExtention);
      Parameters.Add(iAllowHeadsetAcceptJobs);
      Parameters.Add(iEnableJobTTS);
      Parameters.Add(iSignatureMode);
		}
	}
}
