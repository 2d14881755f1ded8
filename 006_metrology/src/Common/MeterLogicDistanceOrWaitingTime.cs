using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Metrology.Tariffs;

namespace Zaltelio.Metrology.Logic
{
	/// <summary>
	/// Charges by distance above the changeover speed and by time below it (while waiting): the increment
	/// cost for each increment distance or increment time. With waiting time as distance, each second
	/// waiting counts as the changeover speed's distance.
	/// </summary>
	public class MeterLogicDistanceOrWaitingTime : MeterLogic
	{
		public MeterLogicDistanceOrWaitingTime(MeterConfig aConfig, IMetrologyClient aMetrologyClient, Speedometer aSpeedometer, TariffTimetable aTimetable)
			: base(aConfig, aMetrologyClient, aSpeedometer, aTimetable)
		{
		}

		protected override void AddToDistance(ulong aDistance)
		{
			if (Waiting)
			{
				base.AddToDistance(aDistance);
			}
			else
			{
				ChargeDistance(aDistance);
			}
		}

		protected override void StepWaitingTime()
		{
			base.StepWaitingTime();

			if (Waiting)
			{
				if (TariffTimetable.WaitingTimeAsDistance)
				{
					ulong distance = (ulong)Tariff.ChangeoverSpeed;
					CheckFareStageDistance += distance;
					ChargeDistance(distance);
				}
				else
				{
					ChargeTime(Tariff.CurrentFareStage.IncrementTime, Tariff.CurrentFareStage.IncrementCost);
				}
			}
		}
	}
}
