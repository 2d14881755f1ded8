/*
 * The panic button setting: no panic button, emergency, or emergency with voice.
 */
namespace Zaltelio.Parameters
{
  public enum EmergencyMode : byte
  {
    NoPanicButton   = 0,
    Emergency       = 1,
    EmergencyVoice  = 2
  }
}
