using System;
using System.IO;
using System.Text;

using Zaltelio.Data;
using Zaltelio.Core.Protocol;
using Zaltelio.Locales;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.DriverMessages
{
	/// <summary>
	/// Hold driver messages
	/// </summary>
	public class DriverMessageDataRow : TableDataRow, IComparable
	{
		public static string MessageResponseIndicator	= "{0}";

		/// <summary>
		/// Data
		/// </summary>
		private short iMessageNumber;
		private string iMessage;
		private byte iMaxResponseLength;

		/// <summary>
		/// Get and set messageNumber
		/// </summary>
		public short MessageNumber
		{
			get { return iMessageNumber; }
			set { iMessageNumber = value; }
		}

		/// <summary>
		/// Get and set message
		/// </summary>
		public string Message
		{
			get { return iMessage; }
			set { iMessage = value; }
		}

		/// <summary>
		/// Get and set response length
		/// </summary>
		public byte MaxResponseLength
		{
			get { return iMaxResponseLength; }
			set { iMaxResponseLength = value; }
		}

		/// <summary>
		/// See if a response text is required
		/// </summary>
		public bool RequiresResponseText
		{
			get
			{
				// Zero means no reply text is expected.
				if (iMaxResponseLength > 0)
				{
					return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Create an empty object
		/// </summary>
		public DriverMessageDataRow()
		{
			iMessageNumber = 0;
			iMessage = string.Empty;
			iMaxResponseLength = 0;
		}

		/// <summary>
		/// Create driver message from individual parameters
		/// </summary>
		/// <param name="messageNumber">Message number</param>
		/// <param name="message">Message text</param>
		/// <param name="maxResponseLength">reply length limit</param>
		public DriverMessageDataRow(short messageNumber, string message, byte maxResponseLength)
		{
			iMessageNumber = messageNumber;
			iMessage = message;
			iMaxResponseLength = maxResponseLength;
		}

		/// <summary>
		/// Parse a driver message requirest packet
		/// </summary>
		/// <param name="aData">Data</param>
		/// <returns>DriverMessage</returns>
		public	static	DriverMessageDataRow	Parse(byte[]	aData)
		{
			// Packet layout: a command byte, an Int16 message number, a response length byte, a
			// text length byte, then that many text bytes in the configured language encoding.
			using (MemoryStream stream = new MemoryStream(aData))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					DriverMessageDataRow driverMessage = new DriverMessageDataRow();

					// Skip command
					reader.ReadByte();

					// Read fields
					driverMessage.MessageNumber = reader.ReadInt16();
					driverMessage.MaxResponseLength = reader.ReadByte();

					byte length = reader.ReadByte();
					byte[] characters = new byte[length];
					// ReadBytes can return fewer bytes than requested at the end of the stream, so
					// decoding uses characters.Length.
					characters = reader.ReadBytes(length);
					string message = String.Empty;
					message = Zaltelio.Parameters.Configuration.Current.Identity.LanguageEncoding.GetString(characters, 0, characters.Length);

					// CF return as \0 instead of \n
					message = message.Replace('\0', '\n');

					// Remove trailing \n
					message = message.TrimEnd('\n');

					// Example: "Go\0Now\0\0" becomes "Go\nNow".
					driverMessage.Message = message;

					return driverMessage;
				}
			}
		}

		/// <summary>
		/// Parse a packet
		/// </summary>
		/// <param name="aPacket">Packet</param>
		/// <returns>Driver message</returns>
		public static DriverMessageDataRow ParseMessage(global::Comms.Packet aPacket)
		{
			// User data
			byte[] data=aPacket.data;

			// Empty user data yields null, so callers must check the result.
			if (data.Length > 0)
			{
				return Parse(data);
			}

			return null;
		}

		/// <summary>
		/// Send driver message response
		/// </summary>
		/// <param name="aResponse">Response text</param>
		/// <param name="aSource">Message source</param>
		public	void	Send(string	aResponse, MessageSource aSource)
		{
			// Reply layout: an Int16 message number, a UInt16 CRC-16 of the original message text
			// in the language encoding, then a length byte and the reply bytes.
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					Encoding encoding = Zaltelio.Parameters.Configuration.Current.Identity.LanguageEncoding;

					// Response
					writer.Write(iMessageNumber);

					// Calculate crc for 'from' message
					ushort messageCrc = CRC.CalculateCrc16(encoding.GetBytes(iMessage));
					writer.Write(messageCrc);

					// Do we have a response to add
					if (String.IsNullOrEmpty(aResponse))
					{
						// Zero length string
						writer.Write((byte)0);
					}
					else
					{
						// The length prefix is one byte, so the reply must encode to at most 255
						// bytes.
						byte[] characters = encoding.GetBytes(aResponse);
						writer.Write((byte)characters.Length);
						writer.Write(characters);
					}

					// Transmit the messages - send via the low priority channel
					TaxiDataSource.Current.TransmitMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.DriverMsgResp, 
						true, false, stream.ToArray(), Zaltelio.Parameters.Configuration.Current.Command.CommandRetries, aSource);						
				}
			}
		}

		/// <summary>
		/// Read a message
		/// </summary>
		/// <param name="aReader">Reader</param>
		/// <returns>Driver message</returns>
		public	static	DriverMessageDataRow	Read(BinaryReader aReader)
		{
			// Reads the layout written by Write: an Int16 number, a length-prefixed string, then
			// the response length byte. The order must match Write.
			short messageNumber = aReader.ReadInt16();
			string message = aReader.ReadString();
			byte maxResponse = aReader.ReadByte();

			DriverMessageDataRow driverMessage = new DriverMessageDataRow(messageNumber, message, maxResponse);
			return driverMessage;
		}

		/// <summary>
		/// Write a message row
		/// </summary>
		/// <param name="aWriter">Writer</param>
		public	void	Write(BinaryWriter	aWriter)
		{
			// The field order must stay in step with Read.
			aWriter.Write(iMessageNumber);
			aWriter.Write(iMessage);
			aWriter.Write(iMaxResponseLength);
		}

		/// <summary>
		/// Check if this is the same row as another
		/// </summary>
		/// <param name="driverMessage">Other message</param>
		/// <returns>Same</returns>
		public	bool	IsIdenticalTo(DriverMessageDataRow	driverMessage)
		{
			// Check values
			if (iMessageNumber.CompareTo(driverMessage.MessageNumber) != 0)
			{
				return false;
			}

			// String.CompareTo compares by the current culture, not byte for byte.
			if (iMessage.CompareTo(driverMessage.Message) != 0)
			{
				return false;
			}

			if (iMaxResponseLength.CompareTo(driverMessage.MaxResponseLength) != 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Get table columns for the stats
		/// </summary>
		/// <returns>Columns</returns>
		public override TableDataRowColumnCollection GetTableData()
		{
			var columns = new TableDataRowColumnCollection();

			columns.Add(new TableDataRowColumn(iMessageNumber.ToString(), TableDataRowColumn.TableDataType.String));

			// Set the preview message
			columns.Add(new TableDataRowColumn(iMessage, TableDataRowColumn.TableDataType.String));
				
			return columns;
		}

		/// <summary>
		/// Rows are ordered by message number alone. A null argument compares equal, and an object
		/// of any other type throws on the cast.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj != null)
			{
				DriverMessageDataRow rhs = (DriverMessageDataRow)obj;

				return this.iMessageNumber.CompareTo(rhs.MessageNumber);
			}
			return 0;
		}
	}
}
