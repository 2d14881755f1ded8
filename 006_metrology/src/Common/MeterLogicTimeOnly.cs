using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Metrology.Tariffs;

namespace Zaltelio.Metrology.Logic
{
	/// <summary>
	/// Charges by elapsed time only: the increment cost for each increment time while charging.
	/// </summary>
	public class MeterLogicTimeOnly : MeterLogic
	{
		public MeterLogicTimeOnly(MeterConfig aConfig, IMetrologyClient aMetrologyClient, Speedometer aSpeedometer, TariffTimetable aTimetable)
			: base(aConfig, aMetrologyClient, aSpeedometer, aTimetable)
		{
		}

		protected override void StepTime()
		{
			base.StepTime();
			ChargeTime(Tariff.CurrentFareStage.IncrementTime, Tariff.CurrentFareStage.IncrementCost);
		}
	}
}
