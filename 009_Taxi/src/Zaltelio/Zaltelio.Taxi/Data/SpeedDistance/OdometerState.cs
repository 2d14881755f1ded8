namespace Zaltelio.Taxi.Data.SpeedDistance
{
	//	The states that the odometer can be in
	public enum OdometerState
	{
		/// <summary>
		/// Off = 0 is the default; later states are numbered implicitly from 1.
		/// </summary>
		Off = 0,
		Active,
		Waiting,
		Stopped,
		ActiveNoWaiting
	}
}
