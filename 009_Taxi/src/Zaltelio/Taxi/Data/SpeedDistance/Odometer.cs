/*
 * Accumulates total GPS distance and total waiting seconds in a lazily created singleton driven by
 * a 500 ms UI timer. Each tick runs the speedometer's OnTick, then counts one waiting second for
 * each elapsed second while waiting and not stopped. It raises OdometerChanged when anything
 * changed. Journey figures are differences from snapshots taken by StartJourneyDistance and
 * StartJourneyWaiting, and EndJourney clears their started flags. The class also answers the
 * speedometer's estimated-distance queries.
 */
using System;
using Zaltelio.Core.Threading;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Meter;

namespace Zaltelio.Taxi.Data.SpeedDistance
{
	public class Odometer : IDisposable, IGpsEstimatedDistance
	{
		public event SimpleAction OdometerChanged = null;

		private const int KTickPeriod = 500;
		private const int KTicksPerSecond = 1000;
		/// <summary>
		/// Each second, a speed at or above this clears waiting. EnableWaitingTime sets waiting
		/// only when the speed is below it.
		/// </summary>
		private const int KSpeedWaitingThreshold = 139;

		private static Odometer iInstance = null;
		private GpsSpeedometer iSpeedometer = null;
		private ZaltelioTimer iTimer = null;
		/// <summary>
		/// Guards the two totals, which both speedometer events and timer ticks update.
		/// </summary>
		private object iLock = new object();

		private int iLastTickCount = 0;
		private ulong iTotalDistance = 0;
		private int iTotalWaitingTime = 0;
		private ulong iJourneyStartDistance = 0;
		private int iJourneyStartWaitingTime = 0;
		private bool iJourneyDistanceStarted = false;
		private bool iJourneyWaitingStarted = false;
		private bool iStopped = false;
		private bool iWaiting = false;
		private bool iChanged = false;

		public static Odometer Instance
		{
			get
			{
				if (iInstance == null)
				{
					iInstance = new Odometer();
				}
				return iInstance;
			}
		}

		/// <summary>
		/// Real and estimated distance events go to the same handler, so the total includes
		/// estimated distance.
		/// </summary>
		private Odometer()
		{
			MetrologyClient metrologyClient = new MetrologyClient(null);
			iSpeedometer = new GpsSpeedometer(metrologyClient, this);
			iSpeedometer.DistanceTravelled += OnSpeedometerDistanceTravelled;
			iSpeedometer.EstimatedDistanceTravelled += OnSpeedometerDistanceTravelled;
			iLastTickCount = Environment.TickCount;
			iTimer = OpSystem.Current.CreateUiTimer(this.OnTimerTick, KTickPeriod);
			iTimer.Enabled = true;
		}

		public ulong TotalDistance
		{
			get
			{
				lock (iLock)
				{
					return iTotalDistance;
				}
			}
		}

		public int TotalWaitingTime
		{
			get
			{
				lock (iLock)
				{
					return iTotalWaitingTime;
				}
			}
		}

		public bool JourneyWaitingStarted
		{
			get
			{
				return iJourneyWaitingStarted;
			}
		}

		public bool Waiting
		{
			get
			{
				return iWaiting;
			}
		}

		public bool Stopped
		{
			get
			{
				return iStopped;
			}
		}

		public static void Release()
		{
			DisposeUtils.DisposeIfNotNull(ref iInstance);
		}

		/// <summary>
		/// Does nothing if no instance exists. Totals and the waiting and stopped flags are left as
		/// they are.
		/// </summary>
		public static void EndJourney()
		{
			if (iInstance != null)
			{
				iInstance.iJourneyDistanceStarted = false;
				iInstance.iJourneyWaitingStarted = false;
			}
		}

		/// <summary>
		/// Waiting time and distance are measured from the journey snapshots. For example, a
		/// waiting total of 55 against a start of 40 gives 15. Stopped takes precedence over
		/// Waiting, and distance is 0 unless distance was started.
		/// </summary>
		public ulong GetJourneyDistance(out int aWaitingTime, out OdometerState aState)
		{
			if (iJourneyWaitingStarted)
			{
				aWaitingTime = TotalWaitingTime - iJourneyStartWaitingTime;
				if (iStopped)
				{
					aState = OdometerState.Stopped;
				}
				else
				{
					aState = (iWaiting) ? OdometerState.Waiting : OdometerState.Active;
				}
			}
			else
			{
				aWaitingTime = 0;
				aState = (iJourneyDistanceStarted) ? OdometerState.ActiveNoWaiting : OdometerState.Off;
			}

			return (iJourneyDistanceStarted) ? TotalDistance - iJourneyStartDistance : 0;
		}

		public void StartJourneyWaiting()
		{
			if (!iJourneyWaitingStarted)
			{
				iJourneyStartWaitingTime = TotalWaitingTime;
				iJourneyWaitingStarted = true;
				iStopped = false;
				iWaiting = false;
				iChanged = true;
			}
		}

		public void StartJourneyDistance()
		{
			if (!iJourneyDistanceStarted)
			{
				iJourneyStartDistance = TotalDistance;
				iJourneyDistanceStarted = true;
				iChanged = true;
			}
		}

		public void SetStopped(bool aStopped)
		{
			if (iStopped != aStopped)
			{
				iStopped = aStopped;
				iChanged = true;
			}
		}

		public void EnableWaitingTime()
		{
			if (iSpeedometer.Speed < KSpeedWaitingThreshold)
			{
				SetWaiting(true);
			}
		}

		private void OnSpeedometerDistanceTravelled(ulong aDistance)
		{
			lock (iLock)
			{
				iTotalDistance += aDistance;
				iChanged = true;
			}
		}

		private void OnTimerTick(object aSender, EventArgs aArgs)
		{
			iSpeedometer.OnTick();

			// Catches up whole seconds missed by late ticks, advancing by a fixed 1000 so that
			// counting does not drift. For example, 2.3 s elapsed gives two iterations.
			while (Environment.TickCount - iLastTickCount > KTicksPerSecond)
			{
				iLastTickCount += KTicksPerSecond;

				if (iSpeedometer.Speed >= KSpeedWaitingThreshold)
				{
					SetWaiting(false);
				}

				if (iWaiting && !iStopped)
				{
					lock (iLock)
					{
						iTotalWaitingTime++;
						iChanged = true;
					}
				}
			}

			// The flag is cleared before the event is raised, so changes made by handlers are
			// reported on the next tick.
			if (iChanged && OdometerChanged != null)
			{
				iChanged = false;
				OdometerChanged();
			}
		}

		private void SetWaiting(bool aWaiting)
		{
			if (iWaiting != aWaiting)
			{
				iWaiting = aWaiting;
				iChanged = true;
			}
		}

		#region IDisposable Members

		void IDisposable.Dispose()
		{
			if (iSpeedometer != null)
			{
				iSpeedometer.DistanceTravelled -= OnSpeedometerDistanceTravelled;
				iSpeedometer.EstimatedDistanceTravelled -= OnSpeedometerDistanceTravelled;
				iSpeedometer = null;
			}
			DisposeUtils.DisposeIfNotNull(ref iTimer);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region IGpsEstimatedDistance Members

		/// <summary>
		/// Estimated distance is enabled exactly while MdtStatus reports the passenger as picked
		/// up.
		/// </summary>
		bool IGpsEstimatedDistance.IsEnabled()
		{
			return (MdtStatus.Instance.PickedUp);
		}

		ushort IGpsEstimatedDistance.NoGpsSpeed()
		{
			DeviceSecurity ds = Zaltelio.Parameters.DeviceSecurity.Current;
			return ds.SystemSettings.NoGpsSpeed;
		}

		#endregion
	}
}
