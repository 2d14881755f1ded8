/*
 * Holds the terminal's current status as one shared instance, which Init creates and Instance
 * returns. That status covers working and busy state, pickup, zone and queue position, penalty,
 * destination flags and external card payment totals. Status messages enter through Update, which
 * applies zone, position and busy state through UpdateCore, then job stages and penalty, then the
 * busy-only flags carried by a NewStatusMessage. MakeBusy, LoggedOff and the meter, payment and
 * ringback calls each change part of the same state, and most raise MdtStatusChanged. Leaving busy
 * clears the journey and payment data and ends the Odometer journey. Pickup starts journey
 * distance, and OnTick starts journey waiting once a scheduled tick count passes.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Core;
using Zaltelio.Core.Threading;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.Meter;
using Zaltelio.Taxi.Data.SpeedDistance;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Data
{
	public class MdtStatus
	{
		/// <summary>
		/// Position shown as "**". QueuePosition maps its 6-bit all-ones value, 63, to this.
		/// </summary>
		public const byte KMaxPosition = 255;

		/// <summary>
		/// Lets MakeBusy re-post itself through Window.Synchroniser.BeginInvoke with the same
		/// arguments.
		/// </summary>
		private delegate void MakeBusyDelegate(JobDataRow aAcceptedJob, bool aPickedUp);

		public event SimpleAction MdtStatusChanged = null;

		/// <summary>
		/// Assigned only by Init, so Instance returns null until Init has run.
		/// </summary>
		private static MdtStatus iInstance = null;

		private List<QueuePosition> iQueuePositions = null;
		private string iZoneName = string.Empty;
		private byte[] iCompletedJobStages = null;
		private Penalty iPenalty = null;
		private DateTime iJourneyStartTime = DateTime.MinValue;
		private uint iExternalCardPaymentTotalFare;
		private uint iExternalCardPaymentTotalGratuity;
		private uint iPaymentRequired;

		private bool iInitialised = false;
		private bool iWorking = true;
		private bool iBusy = false;
		private bool iPickedUp = false;
		private bool iBookedJob = true;
		private bool iFareRequired = true;
		private bool iHideDestination = false;
		private bool iNeedDestination = false;
		private bool iMeterIndicator = false;
		private bool iExternalCardPaymentTaken;

		private short iZone = 0;
		private byte iPosition = 0;

		private SelectDestinationMode iSelectDestinationMode;

		/// <summary>
		/// Environment.TickCount value after which OnTick starts journey waiting. It is only read
		/// while iStartWaiting is true.
		/// </summary>
		private int iStartWaitingTime;
		private bool iStartWaiting;
		private bool iRingbackDone;

		public MdtStatus()
		{
		}

		public static MdtStatus Instance
		{
			get
			{
				return iInstance;
			}
		}

		#region Properties

		public bool Initialised
		{
			get
			{
				return iInitialised;
			}
		}

		public bool Working
		{
			get
			{
				return iWorking;
			}
		}

		public bool Busy
		{
			get
			{
				return iBusy;
			}
		}

		public bool PickedUp
		{
			get
			{
				return iPickedUp;
			}
		}

		public bool BookedJob
		{
			get
			{
				return iBookedJob;
			}
		}

		public bool NeedDestination
		{
			get
			{
				return iNeedDestination;
			}
		}

		public bool HideDestination
		{
			get
			{
				return iHideDestination;
			}
		}

		public bool MeterIndicator
		{
			get
			{
				return iMeterIndicator;
			}
		}

		public short Zone
		{
			get
			{
				return iZone;
			}
		}

		public string ZoneName
		{
			get
			{
				return iZoneName;
			}
		}

		public byte Position
		{
			get
			{
				return iPosition;
			}
		}

		/// <summary>
		/// A position of 0 gives an empty string, 255 gives "**", and any other value gives its
		/// number, e.g. 7 gives "7".
		/// </summary>
		public string PositionText
		{
			get
			{
				switch (iPosition)
				{
					case 0: return string.Empty;
					case KMaxPosition: return "**";
					default: return iPosition.ToString();
				}
			}
		}

		public byte[] CompletedJobStages
		{
			get
			{
				return iCompletedJobStages;
			}
		}

		public Penalty Penalty
		{
			get
			{
				return iPenalty;
			}
		}

		public DateTime JourneyStartTime
		{
			get
			{
				return iJourneyStartTime;
			}
		}

		public List<QueuePosition> QueuePositions
		{
			get
			{
				return iQueuePositions;
			}
		}

		internal SelectDestinationMode SelectDestination
		{
			set
			{
				iSelectDestinationMode = value;
			}
		}

		public bool SelectDestinationMandatory
		{
			get
			{
				return iSelectDestinationMode == SelectDestinationMode.Mandatory;
			}
		}

		public bool FareRequired
		{
			get
			{
				return iFareRequired;
			}
		}

		public uint ExternalCardPaymentTotalFare
		{
			get
			{
				return iExternalCardPaymentTotalFare;
			}
		}

		public uint ExternalCardPaymentTotalGratuity
		{
			get
			{
				return iExternalCardPaymentTotalGratuity;
			}
		}

		public bool ExternalCardPaymentTaken
		{
			get
			{
				return iExternalCardPaymentTaken;
			}
		}

		public uint PaymentRequired
		{
			get
			{
				return iPaymentRequired;
			}
		}

		public bool RingbackDone
		{
			get
			{
				return iRingbackDone;
			}
		}
		#endregion

		public static void Init()
		{
			iInstance = new MdtStatus();
		}

		/// <summary>
		/// When the message mode is 133, only zone and position are applied, so busy state and
		/// journey data stay as they were. Otherwise the busy flag from the message goes through
		/// the clearing path.
		/// </summary>
		public void Update(StatusMessage aMessage)
		{
			// Captured before UpdateCore sets iInitialised, so job-state recovery below runs only
			// for the first message. The exception is when MakeBusy or LoggedOff has already set
			// iInitialised.
			bool firstTime = !iInitialised;

			if (aMessage.Mode == 133)
			{
				UpdateCore(aMessage.DisplayZone, aMessage.Position);
			}
			else
			{
				UpdateCore(aMessage.DisplayZone, aMessage.Position, aMessage.Busy);
			}

			iCompletedJobStages = aMessage.CompletedJobStages;
			// The ringback flag is cleared whenever UpdateCurrentJobStage returns true for the new
			// stages.
			if (TaxiDataSource.Current.UpdateCurrentJobStage(iCompletedJobStages))
			{
				iRingbackDone = false;
			}
			iPenalty = aMessage.Penalty;

			// These defaults are reset on every message. Only a NewStatusMessage received while
			// busy sets them again.
			iNeedDestination = false;
			iFareRequired = true;

			iHideDestination = false;

			NewStatusMessage nsm = aMessage as NewStatusMessage;

			if ((object)nsm != null)
			{
				// UpdateCore has just nulled the queue positions, so a plain StatusMessage leaves
				// them null.
				iQueuePositions = nsm.QueuePositions;

				if (iBusy)
				{
					if (nsm.PickedUp)
					{
						SetPickedUp();
					}
					else
					{
						iPickedUp = false;
					}

					iBookedJob = !nsm.RankJob;

					// A destination is needed only when the select mode is not Off, the passenger
					// is picked up, and the message asks to plot a destination.
					if (iSelectDestinationMode != SelectDestinationMode.Off)
					{
						iNeedDestination = iPickedUp && ((bool)nsm.PlotDestination);
					}

					iFareRequired = nsm.FareRequired;

					iHideDestination = nsm.HideDestination;

					// A message can only set ringback, never clear it. Clearing happens on a job
					// stage change or when the terminal leaves busy.
					if (nsm.RingbackDone)
					{
						iRingbackDone = true;
					}

					if (firstTime && iBookedJob)
					{
						TaxiDataSource.Current.RecoverJobState();
					}

					// Waiting is scheduled from the message only when the settings version is
					// above 7. A negative seconds value cancels any pending start.
					if (DeviceSecurity.Current.SystemSettings.Version > 7)
					{
						if (nsm.SecondsUntilWaitingAllowed >= 0)
						{
							ScheduleStartWaiting(nsm.SecondsUntilWaitingAllowed);
						}
						else
						{
							CancelStartWaiting();
						}
					}
				}
			}
			// Raised on every Update, even if no field changed.
			FireChangedEvent();
		}

		public void Update(short aZone, byte aPosition, bool aBusy)
		{
			UpdateCore(aZone, aPosition, aBusy);
			FireChangedEvent();
		}

		/// <summary>
		/// Off the UI thread, this posts itself with BeginInvoke and returns at once, so the state
		/// changes later. A null job leaves iBookedJob and iHideDestination as they were.
		/// </summary>
		public void MakeBusy(JobDataRow aAcceptedJob, bool aPickedUp)
		{
			if (Window.Synchroniser.InvokeRequired)
			{
				Window.Synchroniser.BeginInvoke((MdtStatus.MakeBusyDelegate)this.MakeBusy,
					new object[]{aAcceptedJob, aPickedUp});
				return;
			}

			// True only on the change from not busy to busy, so a repeated MakeBusy while busy
			// does not reschedule waiting.
			bool firstTime = !iBusy;

			iInitialised = true;
			iBusy = true;
			iPosition = 0;
			iZone = 0;
			iZoneName = string.Empty;
			iQueuePositions = null;

			if (aAcceptedJob != null)
			{
				iBookedJob = true;
				iHideDestination = aAcceptedJob.HideDestination;
			}

			if (aPickedUp)
			{
				if (firstTime)
				{
					ScheduleStartWaiting(0);
				}
				SetPickedUp();
			}

			FireChangedEvent();
		}

		/// <summary>
		/// Raises the event only on the change from working to logged off. The next UpdateCore sets
		/// iWorking back to true.
		/// </summary>
		public void LoggedOff()
		{
			if (iWorking)
			{
				iInitialised = true;
				iWorking = false;
				FireChangedEvent();
			}
		}

		/// <summary>
		/// Runs on the UI thread, posting itself there if needed. The indicator is on when
		/// emulation is on, or when the fare calculator is used and the meter is on. The event
		/// fires only when the value changes.
		/// </summary>
		public void UpdateMeterIndicator(bool aMeterEmulationOn)
		{
			if (Window.Synchroniser.InvokeRequired)
			{
				Window.Synchroniser.BeginInvoke((Action<bool>)UpdateMeterIndicator, new object[] { aMeterEmulationOn });
				return;
			}

			bool meterOn = aMeterEmulationOn || (Configuration.Current.Meter.UsingFareCalculator &&
				TaxiDataSource.Current.MeterData.MeterOn);

			if (iMeterIndicator != meterOn)
			{
				iMeterIndicator = meterOn;
				FireChangedEvent();
			}
		}

		/// <summary>
		/// Payments are summed only while busy and raise no event. The totals are zeroed by
		/// UpdateCore whenever a status arrives that is not busy.
		/// </summary>
		public void OnExternalCardPaymentTaken(ExternalCardTransaction aTransaction)
		{
			if (iBusy)
			{
				iExternalCardPaymentTaken = true;
				iExternalCardPaymentTotalFare += aTransaction.Fare;
				iExternalCardPaymentTotalGratuity += aTransaction.Gratuity;
			}
		}

		/// <summary>
		/// The amount is recorded while busy, or before any status has arrived, and the event fires
		/// only on a change.
		/// </summary>
		public void OnPaymentRequired(uint aFare)
		{
			if (iBusy || !iInitialised)
			{
				if (iPaymentRequired != aFare)
				{
					iPaymentRequired = aFare;
					FireChangedEvent();
				}
			}
		}

		public void SetRingbackDone()
		{
			if (iBusy && ! iRingbackDone)
			{
				iRingbackDone = true;
				FireChangedEvent();
			}
		}

		/// <summary>
		/// One-shot: the flag is cleared before waiting starts, and journey waiting starts only
		/// when the fare is recalculated. Comparing the tick difference with zero keeps the test
		/// right across the TickCount wrap while the gap stays under about 24.8 days.
		/// </summary>
		public void OnTick()
		{
			if (iStartWaiting)
			{
				if (Environment.TickCount - iStartWaitingTime > 0)
				{
					iStartWaiting = false;

					if ((TaxiDataSource.Current.JobHistory.IsFareRecalculated))
					{
						Odometer.Instance.StartJourneyWaiting();
					}
				}
			}
		}

		/// <summary>
		/// Nothing is scheduled unless the fare is recalculated and journey waiting has not yet
		/// begun. For example, 30 seconds sets the target to TickCount + 30000, and a later call
		/// overwrites an earlier target.
		/// </summary>
		public void ScheduleStartWaiting(int aSecondsToPickupDue)
		{
			if ((TaxiDataSource.Current.JobHistory.IsFareRecalculated) && (!Odometer.Instance.JourneyWaitingStarted))
			{
				iStartWaitingTime = Environment.TickCount + aSecondsToPickupDue * 1000;
				iStartWaiting = true;
			}
		}

		public void CancelStartWaiting()
		{
			iStartWaiting = false;
		}

		/// <summary>
		/// Every status that is not busy, not only the change from busy, clears the journey,
		/// payment and ringback state and ends the Odometer journey. It also closes the hire meter
		/// if the calculator meter is on and resets the forced tariff, then applies zone and
		/// position.
		/// </summary>
		private void UpdateCore(short aZone, byte aPosition, bool aBusy)
		{
			iInitialised = true;
			iBusy = aBusy;

			if (!aBusy)
			{
				iPickedUp = false;
				iBookedJob = false;
				iExternalCardPaymentTaken = false;
				iExternalCardPaymentTotalFare = 0;
				iExternalCardPaymentTotalGratuity = 0;
				iJourneyStartTime = DateTime.MinValue;
				iStartWaiting = false;
				Odometer.EndJourney();
				iPaymentRequired = 0;
				iRingbackDone = false;

				if (Configuration.Current.Meter.UsingFareCalculator && TaxiDataSource.Current.MeterData.MeterOn)
				{
					TaxiDataSource.Current.EndHireMeter();
				}

				TaxiDataSource.Current.MeterData.ResetForcedTariff();
			}

			UpdateCore(aZone, aPosition);
		}

		/// <summary>
		/// Marks the terminal as working, and always drops queue positions. Zone 0 gives an empty
		/// name without a lookup.
		/// </summary>
		private void UpdateCore(short aZone, byte aPosition)
		{
			iWorking = true;
			iZone = aZone;
			iZoneName = (iZone == 0) ? string.Empty : TaxiDataSource.Current.ZoneInformation.GetZoneName(aZone);
			iPosition = aPosition;
			iQueuePositions = null;
		}

		/// <summary>
		/// Acts only on the change from not picked up to picked up, so the first call keeps its
		/// journey start time and odometer start.
		/// </summary>
		private void SetPickedUp()
		{
			if (!iPickedUp)
			{
				iJourneyStartTime = OpSystem.Current.GetLocalTime();

				if (TaxiDataSource.Current.JobHistory.IsFareRecalculated)
				{
					Odometer.Instance.StartJourneyDistance();
				}

				iPickedUp = true;
			}
		}

		/// <summary>
		/// Handlers run synchronously on the calling thread.
		/// </summary>
		private void FireChangedEvent()
		{
			if (MdtStatusChanged != null)
			{
				MdtStatusChanged();
			}
		}
	}

	/// <summary>
	/// Decodes a penalty from two bytes: the low 3 bits hold the reason, bit 3 multiplies the time
	/// by 10 and bit 4 by 60. For example, data 0x19 with time 5 gives reason 1 and 5 × 10 × 60 =
	/// 3000.
	/// </summary>
	public class Penalty
	{
		private const byte kPenaltyReasonBreak = 0;
		private const byte kPenaltyReasonRejected = 1;
		private const byte kPenaltyReasonRecovered = 2;
		private const byte kPenaltyReasonMask = 0x07;
		private const byte kPenaltyTimeMultiply10 = (1 << 3);
		private const byte kPenaltyTimeMultiply60 = (1 << 4);

		private byte iReason;
		private int iTimeRemaining;
		private int iReceivedTicks;

		public Penalty(byte aData, byte aTime)
		{
			iReason = (byte)(aData & kPenaltyReasonMask);
			iTimeRemaining = aTime;

			if ((aData & kPenaltyTimeMultiply10) != 0)
				iTimeRemaining *= 10;
			if ((aData & kPenaltyTimeMultiply60) != 0)
				iTimeRemaining *= 60;

			iReceivedTicks = Environment.TickCount;
		}

		public byte Reason
		{
			get
			{
				return iReason;
			}
		}

		/// <summary>
		/// Subtracts the whole seconds elapsed since construction, so 3000 after 12.5 s gives 2988.
		/// The result can go negative.
		/// </summary>
		public int TimeRemaining
		{
			get
			{
				return iTimeRemaining - (Environment.TickCount - iReceivedTicks) / 1000;
			}
		}

		/// <summary>
		/// Formats iTimeRemaining as it was received. A reason outside 0–2 keeps the
		/// "Penalty.Unknown" key.
		/// </summary>
		public string BuildText()
		{
			string reasonKey = "Penalty.Unknown";
			string timeString = Locale.Current.ToTimeString(iTimeRemaining);

			switch (iReason)
			{
				case kPenaltyReasonBreak:	reasonKey = "Penalty.Break"; break;
				case kPenaltyReasonRejected:	reasonKey = "Penalty.Rejected"; break;
				case kPenaltyReasonRecovered:	reasonKey = "Penalty.Recovered"; break;
			}

			return Locale.Current.Translations.Format("StatusMessage.Penalty",
				Locale.Current.Translations[reasonKey], timeString);
		}
	}

	public class QueuePosition
	{
		private string iZoneName;
		private short iZone;
		private byte iPosition;
		private bool iNearestVehicle;

		public short Zone
		{
			get
			{
				return iZone;
			}
		}

		public string ZoneName
		{
			get
			{
				return iZoneName;
			}
		}

		public byte Position
		{
			get
			{
				return iPosition;
			}
		}

		public string PositionText
		{
			get
			{
				switch (iPosition)
				{
					case 0: return string.Empty;
					case MdtStatus.KMaxPosition: return "**";
					default: return iNearestVehicle ? '~' + iPosition.ToString() : iPosition.ToString();
				}
			}
		}

		public bool NearestVehicle
		{
			get
			{
				return iNearestVehicle;
			}
		}

		/// <summary>
		/// Zone is bit 0 of aMsb above aLsb, position is bits 1–6, and bit 7 marks the nearest
		/// vehicle. For example, aLsb 0x2C with aMsb 0x87 gives zone 300, position 3 and text "~3".
		/// </summary>
		public QueuePosition(byte aLsb, byte aMsb)
		{
			iZone = (short)(((aMsb & 0x01) << 8) | aLsb);
			iPosition = (byte)((aMsb & 0x7E) >> 1);
			iNearestVehicle = ((aMsb & 0x80) != 0);

			if (iPosition == 0x3F)	// 6 bits = 63 = max position
			{
				iPosition = MdtStatus.KMaxPosition;
			}

			iZoneName = TaxiDataSource.Current.ZoneInformation.GetZoneName(iZone);
		}
	}
}
