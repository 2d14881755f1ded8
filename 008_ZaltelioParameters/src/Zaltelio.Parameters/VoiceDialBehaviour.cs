/*
 * Flag bits that may be combined: 1 enables voice dial and 2 sets DisableCustomerDirect.
 */
namespace Zaltelio.Parameters
{
  [System.Flags]
  public enum VoiceDialBehaviour : byte
  {
    EnableVoiceDial       = 1,
    DisableCustomerDirect = 2
  }
}
