namespace Zaltelio.Taxi.Data.Jobs
{
	// Why the MDT rejected an offered job by itself (given to the user interface)
	public enum JobRejectReasonCode : byte
	{
		Unknown = 0,
		MeterOn,
		NoGps,
		NoPower,
		NoBtPia,
		ExternalCardTransactionInProgress,
		NoCardReader
	}
}
