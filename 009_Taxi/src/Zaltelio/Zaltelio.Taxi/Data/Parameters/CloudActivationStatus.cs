/*
 * Holds activation result codes from Success 0 to WrongCustomer 8, plus a one-method observer for
 * finished downloads.
 */
namespace Zaltelio.Taxi.Data.Parameters
{
	public enum CloudActivationStatus
	{
		Success = 0,
		UnknownCustomer = 1,
		InvalidCode,
		UnknownCode,
		LimitExceeded,
		CodeInUse,
		NoGroup,
		Failed,
		WrongCustomer
	}
	
	public interface ISoftwareUpdaterObserver
	{
		void OnDownloadFinished(bool aTemporaryFailure);
	}
}
