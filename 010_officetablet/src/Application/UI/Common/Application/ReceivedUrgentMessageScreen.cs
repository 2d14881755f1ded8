namespace Zaltelio.UI.Application
{
	/// <summary>
	/// Shows an urgent message; it stays until tapped.
	/// </summary>
	internal class ReceivedUrgentMessageScreen : BaseReceivedMessageScreen
	{
		public ReceivedUrgentMessageScreen()
			: base("ReceivedUrgentMessageScreen", "ReceivedUrgentMessageScreen.Title")
		{
		}
	}
}
