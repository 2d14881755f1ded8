namespace Zaltelio.Parameters
{
  // Bits of the reject job mode (see JobParameters); none set: jobs are rejected only when the accept timer stops.
  [System.Flags]
  public enum RejectJobMode : byte
  {
    TimerStoppedOnly = 0
  }
}
