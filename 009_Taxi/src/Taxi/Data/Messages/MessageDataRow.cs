/*
 * Holds one text message as a table row and converts it to and from bytes. Incoming packets go
 * through ParseMessage, while stored rows are rebuilt by Parse from the byte form that ToBytes
 * writes. Both decode text through ReadMessage with the current locale encoding. GetTableData
 * supplies the single message column that the table shows.
 */
using System;
using System.IO;

using Comms;

using Zaltelio.Core.Text;
using Zaltelio.Locales;
using Zaltelio.Data;

namespace Zaltelio.Taxi.Data.Messages
{
	public class MessageDataRow : TableDataRow
	{
		public enum MessageType
		{
			None = 0,
			Normal,
			Urgent,
			Global,
			Status,
			Sent
		}
		
		private DateTime iDate;
		private String iMessage;
		private MessageType iType;

		public DateTime Date { get { return iDate; } set { iDate = value; } }
		public String Message { get { return iMessage; } set { iMessage = value; } }
		public MessageType Type { get { return iType; } set { iType = value; } }
		
		/// <summary>
		/// The empty row has DateTime.MinValue as its date, and Parse keeps that when no date is
		/// stored.
		/// </summary>
		public MessageDataRow()
		{
			iMessage = String.Empty;
			iType = MessageType.None;
			iDate = DateTime.MinValue;
		}
		
		/// <summary>
		/// Rows built from text are stamped with the local time of creation.
		/// </summary>
		public MessageDataRow(String aMessage, MessageType aType)
		{
			iMessage = aMessage;
			iType = aType;
			iDate = DateTime.Now;
		}
		
		public static MessageDataRow Parse(Byte[] aData, Boolean aHasDate)
		{
			using (MemoryStream _ms = new MemoryStream(aData))
			{
				using (BinaryReader _reader = new BinaryReader(_ms))
				{
					MessageDataRow _message = new MessageDataRow();
					
					// The date is an 8-byte FILETIME, matching what ToBytes writes, so bytes from
					// ToBytes must be parsed with aHasDate true.
					if (aHasDate)
					{
						_message.Date = DateTime.FromFileTime(_reader.ReadInt64());
					}
					
					_message.Type = (MessageType)_reader.ReadByte();
					
					// ReadBytes returns only what remains in the stream, so this takes the rest of
					// the buffer as text.
					Byte[] _buffer = _reader.ReadBytes(aData.Length - 1);
					_message.Message = ReadMessage(_buffer, 0, _buffer.Length);
					
					return _message;
				}
			}
		}
		
		public static MessageDataRow ParseMessage(Packet aPacket)
		{
			Byte[] _data = aPacket.data;
			// Broadcast takes precedence, so a broadcast that also needs an ack is still Global.
			MessageType _type = aPacket.IsBroadcast() ? MessageType.Global : (aPacket.IsAckRequired ? MessageType.Urgent : MessageType.Normal);
			
			if (_data.Length > 0)
			{
				// Byte 0 is skipped, and the text starts at byte 1.
				String _message = ReadMessage(_data, 1, _data.Length - 1);
				return new MessageDataRow(_message, _type);
			}
			
			return null;
		}
		
		// Converts an already parsed message back to bytes.
		public Byte[] ToBytes()
		{
			using (MemoryStream _ms = new MemoryStream())
			{
				using (BinaryWriter _writer = new BinaryWriter(_ms))
				{
					// The date is always written, whatever the type, so the layout is date, then
					// type byte, then text.
					_writer.Write(iDate.ToFileTime());
					
					Byte _type = (Byte)iType;
					_writer.Write(_type);
				
					// Write message text retaining control characters.
					Byte[] _encoding = Zaltelio.Locales.Locale.Current.Encoding.GetBytes(iMessage);
					_writer.Write(_encoding);
				
					return _ms.ToArray();
				}
			}
		}
		
		// Checks just the message text..
		public Boolean IsIdenticalTo (MessageDataRow message)
		{
			// Only the text is compared; date and type are ignored, and CompareTo compares by
			// culture.
			if (iMessage.CompareTo (message.Message) != 0) {
				return false;
			}
			
			return true;
		}
		
		public override TableDataRowColumnCollection GetTableData()
		{
			TableDataRowColumnCollection _columns = new TableDataRowColumnCollection();
			_columns.Add(new TableDataRowColumn(Utility.JoinLines(iMessage), TableDataRowColumn.TableDataType.Message));
			return _columns;
		}
		
		private static String ReadMessage(Byte[] aData, Int32 aIndex, Int32 aLength)
		{
			String _message = Zaltelio.Locales.Locale.Current.Encoding.GetString(aData, aIndex, aLength);
			
			// Replace terminator with a new line.
			_message = _message.Replace('\0', '\n');
			// For example, "A\0B\0" becomes "A\nB": inner terminators become line breaks and
			// trailing ones are dropped.
			_message = _message.TrimEnd('\n');
			
			return _message;
		}
	}
}
