using Zaltelio.Parameters;

namespace Zaltelio.UI.Application
{
	/// <summary>
	/// Shows a text message received from the base; it closes when tapped or after the message display time.
	/// </summary>
	internal class ReceivedMessageScreen : BaseReceivedMessageScreen
	{
		public ReceivedMessageScreen()
			: base("ReceivedMessageScreen", "ReceivedMessageScreen.Title")
		{
			this.CreateTimer(Configuration.Current.Message.MessageDisplayTime);
		}
	}
}
