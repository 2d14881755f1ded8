using Zaltelio.Parameters;

namespace Zaltelio.UI.Application
{
	/// <summary>
	/// Shows a message sent from the passenger's screen; it closes when tapped or after the message display time.
	/// </summary>
	internal class ReceivedPassengerMessageScreen : BaseReceivedMessageScreen
	{
		public ReceivedPassengerMessageScreen()
			: base("ReceivedPassengerMessageScreen", "ReceivedPassengerMessageScreen.Title")
		{
			this.CreateTimer(Configuration.Current.Message.MessageDisplayTime);
		}
	}
}
