using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Metrology.Tariffs;

namespace Zaltelio.Metrology.Logic
{
	/// <summary>
	/// Charges by distance only: the fare stage's increment cost for each increment distance.
	/// </summary>
	public class MeterLogicDistanceOnly : MeterLogic
	{
		public MeterLogicDistanceOnly(MeterConfig aConfig, IMetrologyClient aMetrologyClient, Speedometer aSpeedometer, TariffTimetable aTimetable)
			: base(aConfig, aMetrologyClient, aSpeedometer, aTimetable)
		{
		}

		protected override void AddToDistance(ulong aDistance)
		{
			ChargeDistance(aDistance);
		}
	}
}
