/*
 * ModemHandler variant whose Setup ignores the APN and credentials entirely.
 */
namespace Zaltelio.Devices.Modem
{
	public class NoModemHandler : ModemHandler
	{
		public override void Setup(string aApn, string aUsername, string aPassword)
		{
		}
	}
}
