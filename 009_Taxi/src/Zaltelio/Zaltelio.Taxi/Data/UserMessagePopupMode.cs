namespace Zaltelio.Taxi.Data
{
	public enum UserMessagePopupMode
	{
		Normal = 0,
		/// <summary>
		/// Value 1 is skipped; NoTimer through UrgentMessage follow as 3 to 6.
		/// </summary>
		NoIndicator = 2,
		NoTimer,
		Passenger, // used for user messages sent by the passenger screen
		CancelJob,
		UrgentMessage
	}
}
