using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Messages
{
	/// <summary>
	/// Represents the logged off message.
	/// </summary>
	class LoggedOffMessage
	{
		private MessageDataRow iMessage;
		private bool iEnableMeter;
		
		/// <summary>
		/// Whether or not the meter should be enabled when logged off.
		/// </summary>
		public bool EnableMeter { get { return iEnableMeter; } }
		
		/// <summary>
		/// The message.
		/// </summary>
		public MessageDataRow Message { get { return iMessage; } }
		
		/// <summary>
		/// Construct.
		/// </summary>
		public LoggedOffMessage(byte[] aPacketData)
		{
			// Bit 0 of byte 1 enables the meter; a one-byte packet leaves it off.
			iEnableMeter = (aPacketData.Length > 1) && ((aPacketData[1] & 0x1) != 0);
			
			if (aPacketData.Length > 2)
			{
				// Text starts at byte 2. Message stays null when the packet has no text.
				string _message = Configuration.Current.Identity.LanguageEncoding.GetString(aPacketData, 2, aPacketData.Length - 2);
				
				// Replace terminator with a new line.
				_message = _message.Replace('\0', '\n');
				// Trailing terminators would otherwise leave empty lines at the end.
				_message = _message.TrimEnd('\n');
				
				// Set new message.
				iMessage = new MessageDataRow(_message, MessageDataRow.MessageType.Normal);
			}
		}
	}
}
