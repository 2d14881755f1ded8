using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Metrology.Tariffs;

namespace Zaltelio.Metrology.Logic
{
	/// <summary>
	/// Charges distance and waiting time together: the increment cost for each increment distance,
	/// and the waiting cost for each waiting time on top.
	/// </summary>
	public class MeterLogicDistanceAndTime : MeterLogic
	{
		public MeterLogicDistanceAndTime(MeterConfig aConfig, IMetrologyClient aMetrologyClient, Speedometer aSpeedometer, TariffTimetable aTimetable)
			: base(aConfig, aMetrologyClient, aSpeedometer, aTimetable)
		{
		}

		protected override void AddToDistance(ulong aDistance)
		{
			ChargeDistance(aDistance);
		}

		protected override void StepWaitingTime()
		{
			base.StepWaitingTime();
			ChargeTime(Tariff.CurrentFareStage.WaitingTime, Tariff.CurrentFareStage.WaitingCost);
		}
	}
}
