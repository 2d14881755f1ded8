/*
 * Whether an urgent message is shown as urgent (0) or stored as an ordinary message (1).
 */
namespace Zaltelio.Parameters
{
  public enum UrgentMessageMode : byte
  {
    ShowUrgent      = 0,
    StoreAsMessage  = 1
  }
}
