/*
 * Runs the fare for one hire. Create picks a subclass by the timetable's charging method.
 * Speedometer events feed distance into the fare, and OnTick moves the meter forward one second at
 * a time. Changes are collected as MeterChangeFlags and sent out through
 * IMetrologyClient.OnMeterDisplayChanged, while the Totaliser singleton collects totals across
 * hires. Tariff must be set before StartFare, and Close unsubscribes from the speedometer.
 */
using System;
using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Metrology.Tariffs;
using Zaltelio.Metrology.Totals;

namespace Zaltelio.Metrology.Logic
{
	public class MeterLogic
	{
		private MeterConfig iConfig;
		private IMetrologyClient iMetrologyClient;
		private Speedometer iSpeedometer;
		private TariffTimetable iTariffTimetable;
		private Tariff iTariff;

		private ulong iTotalDistance;
		private ulong iCheckFareStageDistance;			// Distance used to decide which fare stage we are on. Usually totalDistance but reset when fare stage changes.
		/// <summary>
		/// Threshold that iCheckFareStageDistance must reach before MoveToNextFareStage advances
		/// the tariff; it is reloaded from the new stage after each advance.
		/// </summary>
		private ulong iNextFareStageDistance;
		private ulong iFare;
		private ulong iExtras;
		private ulong iDistance;
		/// <summary>
		/// Tenths of a second counted toward the next time increment; ChargeTime adds 10 per second
		/// and removes one increment whenever it charges.
		/// </summary>
		private ulong iWaitingTimeTenths;
		private ulong iTotalWaitingTime;
		private int iLastTickCount;			// To synchronize times
		private bool iMeterOn;
		private bool iWaiting;
		private bool iMeterCharging;
		/// <summary>
		/// Change bits are ORed in by setters and handlers, and FireChangeEvents sends and clears
		/// them all together.
		/// </summary>
		private MeterChangeFlags iChangeFlags;

		/// <summary>
		/// Tick count of the last display notification the client accepted; FireChangeEvents uses
		/// it to force a Time update after 30 seconds.
		/// </summary>
		private int iLastChangeTime;
		private ulong iLastFare;

		internal TariffTimetable TariffTimetable
		{
			get { return iTariffTimetable; }
		}

		public Tariff Tariff
		{
			get { return iTariff; }
			set { iTariff = value; }
		}

		public ulong TotalDistance
		{
			get { return iTotalDistance; }
		}

		public string TariffName
		{
			get { return iTariff.Name; }
		}

		public ulong DisplayFare
		{
			// The minimum fare is shown only while hired and charging; when paused or off, the raw
			// fare is shown.
			get { return GetAdjustedFare(MeterOn && !MeterCharging); }
		}

		public ulong DisplayTotal
		{
			get { return GetAdjustedFare(MeterOn && !MeterCharging) + iExtras; }
		}

		public bool MeterOn
		{
			get { return iMeterOn; }
		}

		public bool MeterCharging
		{
			get { return iMeterCharging; }
		}

		public bool Waiting
		{
			get { return iWaiting; }
		}

		public ulong Extras
		{
			get { return iExtras; }
			set { iExtras = value; }
		}

		public ulong LastFare
		{
			get { return iLastFare; }
		}

		public ulong TotalWaitingTime
		{
			get { return iTotalWaitingTime; }
		}

		/// <summary>
		/// Only a real change raises the Fare flag; direct writes to iFare in Initialise and
		/// ChangeTariffWhileHired raise no flag.
		/// </summary>
		protected ulong Fare
		{
			get { return iFare; }
			set
			{
				if (iFare != value)
				{
					iFare = value;
					iChangeFlags |= MeterChangeFlags.Fare;
				}
			}
		}

		protected ulong Distance
		{
			get { return iDistance; }
			set { iDistance = value; }
		}

		protected ulong WaitingTimeTenths
		{
			get { return iWaitingTimeTenths; }
			set { iWaitingTimeTenths = value; }
		}

		protected ulong CheckFareStageDistance
		{
			get { return iCheckFareStageDistance; }
			set { iCheckFareStageDistance = value; }
		}

		/// <summary>
		/// Zeroes all counters and subscribes to both speedometer events; the subscriptions stay in
		/// place until Close removes them.
		/// </summary>
		protected MeterLogic(MeterConfig aConfig, IMetrologyClient aMetrologyClient, Speedometer aSpeedometer, TariffTimetable aTimetable)
		{
			iConfig = aConfig;
			iMetrologyClient = aMetrologyClient;
			iSpeedometer = aSpeedometer;
			iTariffTimetable = aTimetable;

			iTariff = null;

			iTotalDistance = 0;
			iCheckFareStageDistance = 0;
			iNextFareStageDistance = 0;
			iFare = 0;
			iDistance = 0;
			iWaitingTimeTenths = 0;
			iTotalWaitingTime = 0;
			iMeterCharging = false;
			iMeterOn = false;

			if (iSpeedometer != null)
			{
				iSpeedometer.DistanceTravelled += Speedometer_DistanceTravelled;
				iSpeedometer.EstimatedDistanceTravelled += Speedometer_EstimatedDistanceTravelled;
			}
		}

		/// <summary>
		/// A null timetable gives the base class, which advances fare stages and counts waiting
		/// seconds but charges nothing itself; a charging method not listed returns null.
		/// </summary>
		public static MeterLogic Create(TariffTimetable aTimetable, MeterConfig aConfig, IMetrologyClient aMetrologyClient, Speedometer aSpeedometer)
		{
			if (aTimetable == null)
			{
				return new MeterLogic(aConfig, aMetrologyClient, aSpeedometer, aTimetable);
			}

			switch (aTimetable.ChargingMethod)
			{
				case TariffTimetable.ChargingMethods.DistanceOnly:
					return new MeterLogicDistanceOnly(aConfig, aMetrologyClient, aSpeedometer, aTimetable);
				case TariffTimetable.ChargingMethods.DistanceAndTime:
					return new MeterLogicDistanceAndTime(aConfig, aMetrologyClient, aSpeedometer, aTimetable);
				case TariffTimetable.ChargingMethods.DistanceOrWaitingTime:
					return new MeterLogicDistanceOrWaitingTime(aConfig, aMetrologyClient, aSpeedometer, aTimetable);
				case TariffTimetable.ChargingMethods.TimeOnly:
					return new MeterLogicTimeOnly(aConfig, aMetrologyClient, aSpeedometer, aTimetable);
			}

			return null;
		}

		public void Close()
		{
			if (iSpeedometer != null)
			{
				iSpeedometer.DistanceTravelled -= Speedometer_DistanceTravelled;
				iSpeedometer.EstimatedDistanceTravelled -= Speedometer_EstimatedDistanceTravelled;
			}
		}

		/// <summary>
		/// Initialise calls iTariff.Restart, so a Tariff must already be assigned; the display is
		/// told about the reset before the hiring is counted.
		/// </summary>
		public void StartFare()
		{
			iMetrologyClient.Log("Start Fare");

			Initialise();
			iMeterOn = true;
			FireChangeEvents();

			Totaliser.Instance.AddHiring();
		}

		/// <summary>
		/// Only logs and sets the flag; no change event fires until the next tick or distance
		/// report.
		/// </summary>
		public void SetCharging(bool aCharging)
		{
			if (aCharging)
			{
				iMetrologyClient.Log("Meter resumed");
			}
			else
			{
				iMetrologyClient.Log("Meter paused");
			}

			iMeterCharging = aCharging;
		}

		/// <summary>
		/// The fare passed to the totals includes the minimum fare; iCheckFareStageDistance and the
		/// time counters are left as they are until the next StartFare calls Initialise.
		/// </summary>
		public void EndFare()
		{
			iMetrologyClient.Log(string.Format("End Fare: Total Distance = {0}, Fare Distance = {1}, Fare = {2}, Extras = {3}", iTotalDistance, iCheckFareStageDistance, iFare, iExtras));

			ulong totalFare = GetAdjustedFare(true);

			Totaliser.Instance.AddFare(totalFare);
			Totaliser.Instance.AddExtras(iExtras);
			Totaliser.Instance.Save();

			iMeterOn = false;
			iLastFare = totalFare;
			iTotalDistance = 0;
			iChangeFlags |= MeterChangeFlags.Distance;
			iExtras = 0;
			// If the fare is already 0 the property raises no Fare flag, and only the Distance
			// flag is sent.
			Fare = 0;   // Cause changed to be fired.

			FireChangeEvents();
		}

		public void EnableWaitingTime()
		{
			// Manual entry into waiting needs the vehicle below the changeover speed; leaving
			// waiting happens only in OnTick once speed reaches changeover.
			if (MeterOn && iMeterCharging && !iWaiting && (iSpeedometer.Speed < iTariff.ChangeoverSpeed))
			{
				ChangeWaitingState(true);
				FireChangeEvents();
			}
		}

		/// <summary>
		/// Example: minimum 300, accrued fare 250 gives 300 with aApplyMinimum true and 250 without
		/// it.
		/// </summary>
		public ulong GetAdjustedFare(bool aApplyMinimum)
		{
			if (aApplyMinimum)
			{
				ulong minimumFare = iTariff.GetMinimumFare();
				if (minimumFare > iFare)
				{
					return minimumFare;
				}
			}

			return iFare;
		}

		/// <summary>
		/// Returns false and keeps the current tariff unless the timetable is progressive or the
		/// new tariff is fixed price, and SyncFareStage accepts the old tariff; a fixed-price
		/// tariff restarts and its first stage cost replaces the fare.
		/// </summary>
		public bool ChangeTariffWhileHired(Tariff aTariff)
		{
			if (iTariffTimetable != null && aTariff != null)
			{
				if (iTariffTimetable.ProgressiveTariffing || aTariff.IsFixedPrice)
				{
					if (aTariff.SyncFareStage(iTariff))
					{
						iTariff = aTariff;

						if (iTariff.IsFixedPrice)
						{
							iTariff.Restart();
							iFare = iTariff.CurrentFareStage.IncrementCost;
						}

						// Swap to correct tariff for entire hire.
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Catch-up loop: 3500 ms since the last tick gives three one-second steps, moves
		/// iLastTickCount on by 3000 and carries 500 ms; change events fire once after the loop.
		/// </summary>
		public void OnTick()
		{
			// It could be some lag between calls, so we ensure that we regain our 1 second between each loop.
			while (Environment.TickCount - iLastTickCount > 1000)
			{
				iLastTickCount += 1000;
				if (MeterOn && iMeterCharging)
				{
					// Don't update the display TOO often, so we control when it's actually done inside the meter.
					if (iSpeedometer.Speed < iTariff.ChangeoverSpeed)
					{
						// Automatic entry into waiting is blocked when either the config or the
						// tariff asks for manual waiting time, but leaving waiting below is never
						// blocked.
						if (!iWaiting && !iConfig.ManualWaitingTime && !iTariff.ManualWaitingTime)
						{
							ChangeWaitingState(true);
						}
					}
					else
					{
						if (iWaiting)
						{
							ChangeWaitingState(false);
						}
					}

					StepTime();
				}

			}

			FireChangeEvents();
		}

		/// <summary>
		/// Replays charging seconds without changing the waiting state or firing events; from 0 to
		/// 2500 it takes two steps and returns 2000, so the caller keeps the 500 ms left over.
		/// </summary>
		public int RecoverTime(int aOldTime, int aNewTime)
		{
			int oldTime = aOldTime;
			while (aNewTime - oldTime > 1000)
			{
				oldTime += 1000;

				if (MeterOn && iMeterCharging)
				{
					StepTime();
				}
			}

			return oldTime;
		}

		/// <summary>
		/// The gap is fed through the normal distance handler; a lower value throws, and an equal
		/// value adds nothing because zero is ignored.
		/// </summary>
		public void RecoverDistance(ulong aDistance)
		{
			if (aDistance < iTotalDistance)
			{
				throw new Exception("Invalid distance");
			}

			Speedometer_DistanceTravelled(aDistance - iTotalDistance);
		}

		public void RecoverWaiting(bool aWaiting)
		{
			ChangeWaitingState(aWaiting);
		}

		/// <summary>
		/// The base class only counts seconds; subclasses override this to charge for waiting.
		/// </summary>
		protected virtual void StepWaitingTime()
		{
			iTotalWaitingTime++;
		}

		/// <summary>
		/// Seconds count while waiting, or at all times when the timetable uses elapsed time.
		/// </summary>
		protected virtual void StepTime()
		{
			if (iWaiting || iTariffTimetable.UseElapsedTime)
			{
				StepWaitingTime();
			}
		}

		/// <summary>
		/// The base class only checks for a fare-stage change; subclasses override this to charge
		/// distance.
		/// </summary>
		protected virtual void AddToDistance(ulong aDistance)
		{
			MoveToNextFareStage();
		}

		protected virtual void AddToBreakDistance(ulong aDistance)
		{
			iCheckFareStageDistance += aDistance;
		}

		/// <summary>
		/// Advances at most one stage per call, and the next threshold comes from the stage just
		/// entered.
		/// </summary>
		protected void MoveToNextFareStage()
		{
			if (iCheckFareStageDistance >= iNextFareStageDistance)
			{
				iMetrologyClient.Log("Changed fare stage. Fare distance = " + iCheckFareStageDistance);

				iTariff.MoveToNextFareStage();
				iNextFareStageDistance = Tariff.CurrentFareStage.NextStageDistance;
			}
		}

		/// <summary>
		/// Charge the fare stage's increment cost for each increment distance used up, passing fare stages on the way.
		/// </summary>
		protected void ChargeDistance(ulong aDistance)
		{
			Distance += aDistance;
			// The IncrementDist > 0 test stops an endless loop. Example: increment 200, carried
			// 50, add 400: the remainder becomes 450, two increments are charged at the stage cost
			// in force after each stage check, and 50 is carried.
			while (Tariff.CurrentFareStage.IncrementDist > 0 && Distance >= Tariff.CurrentFareStage.IncrementDist)
			{
				Distance -= Tariff.CurrentFareStage.IncrementDist;
				MoveToNextFareStage();
				Fare += Tariff.CurrentFareStage.IncrementCost;
			}
		}

		/// <summary>
		/// Count one second and charge aCost for each aIncrementTime (in tariff time units) used up.
		/// </summary>
		protected void ChargeTime(uint aIncrementTime, uint aCost)
		{
			// Example: if TariffTimeToTenths returns 250, the cost is charged on the 25th call and
			// the count drops back to 0; at most one aCost is charged per call.
			WaitingTimeTenths += 10;
			ulong incrementTenths = Tariff.TariffTimeToTenths(aIncrementTime);
			if (incrementTenths > 0 && WaitingTimeTenths >= incrementTenths)
			{
				WaitingTimeTenths -= incrementTenths;
				Fare += aCost;
			}
		}

		/// <summary>
		/// Extras are not cleared here because EndFare clears them; the fare starts at the first
		/// stage's increment cost.
		/// </summary>
		private void Initialise()
		{
			// Erase the figures so we are ready
			iDistance = 0;
			iTotalDistance = 0;
			iCheckFareStageDistance = 0;
			iWaitingTimeTenths = 0;
			iTotalWaitingTime = 0;
			iTariff.Restart();

			iChangeFlags |= MeterChangeFlags.Distance;
			iNextFareStageDistance = Tariff.CurrentFareStage.NextStageDistance;
			iFare = iTariff.CurrentFareStage.IncrementCost;
			iMeterCharging = true;
			iWaiting = false;

			// Resetting the tick baseline stops OnTick from charging the time the meter sat idle
			// before the hire.
			iLastTickCount = Environment.TickCount;
			iLastChangeTime = iLastTickCount;
		}

		private void ChangeWaitingState(bool aWaiting)
		{
			iWaiting = aWaiting;
			iChangeFlags |= MeterChangeFlags.WaitingState;
		}

		private void FireChangeEvents()
		{
			int time = Environment.TickCount;
			// Adds the Time flag once 30 s have passed since the last accepted notification; the
			// baseline moves only when the client returns true, so a refused update is retried,
			// though the flags are cleared either way.
			if (time - iLastChangeTime > 30 * 1000)
			{
				iChangeFlags |= MeterChangeFlags.Time;
			}

			if (iChangeFlags != MeterChangeFlags.None)
			{
				if (iMetrologyClient.OnMeterDisplayChanged(iChangeFlags))
				{
					iLastChangeTime = time;
				}

				iChangeFlags = MeterChangeFlags.None;
			}
		}

		/// <summary>
		/// Zero is ignored. With the meter off, the distance counts as not hired. With it on, total
		/// and stage distance always grow, but the fare grows only when charging or when the config
		/// charges distance while stopped.
		/// </summary>
		private void Speedometer_DistanceTravelled(ulong aDistance)
		{
			if (aDistance > 0)
			{
				if (MeterOn)
				{
					iTotalDistance += aDistance;
					AddToBreakDistance(aDistance);

					iChangeFlags |= MeterChangeFlags.Distance;

					if (iMeterCharging || iConfig.ChargeDistanceWhenStopped)
					{
						Totaliser.Instance.AddHiredDistance(aDistance);
						AddToDistance(aDistance);
					}
					else
					{
						Totaliser.Instance.AddNotHiredDistance(aDistance);
					}

					FireChangeEvents();
				}
				else
				{
					Totaliser.Instance.AddNotHiredDistance(aDistance);
				}
			}
		}

		/// <summary>
		/// Estimated distance is used only while hired and when the timetable's InvalidGpsDistance
		/// flag is set; otherwise it is dropped and does not reach the totaliser.
		/// </summary>
		private void Speedometer_EstimatedDistanceTravelled(ulong aDistance)
		{
			if (aDistance > 0 && MeterOn && iTariffTimetable.InvalidGpsDistance)
			{
				Speedometer_DistanceTravelled(aDistance);
			}
		}
	}
}
