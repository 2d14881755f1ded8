/*
 * Three implicit values: Completed 0, Current 1, Pending 2.
 */
namespace Zaltelio.Taxi.Data.Jobs
{
	public enum JobStageStatus
	{
		Completed,
		Current,
		Pending
	}
}
