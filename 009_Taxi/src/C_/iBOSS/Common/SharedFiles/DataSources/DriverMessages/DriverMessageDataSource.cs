using System;
using System.IO;

using Comms;
using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Configuration;

namespace Zaltelio.Taxi.Data.DriverMessages
{
	/// <summary>
	/// Driver messages
	/// </summary>
	public class DriverMessageDataSource : TableDataSource
	{
		#region Construction
		/// <summary>
		/// No parameters constructor
		/// </summary>
		public DriverMessageDataSource()
		{

		}
		#endregion

		/// <summary>
		/// Send a driver message to the base
		/// </summary>
		/// <param name="aMessageNumber">Message number to send</param>
		/// <param name="aSource">Message source</param>
		public	void	SendMessage(short	aMessageNumber, MessageSource aSource)
		{
			// Layout: an Int16 message number, then an Int16 zero in place of any text. It goes
			// out with the same message type as DriverMessageDataRow.Send.
			using (MemoryStream stream = new MemoryStream())
			{
				using (BinaryWriter writer = new BinaryWriter(stream))
				{
					// Write message details
					writer.Write(aMessageNumber);
					// No message
					short unused = 0;
					writer.Write(unused);

					// Transmit the messages - send via the low priority channel
					TaxiDataSource.Current.TransmitMessage(Zaltelio.Parameters.Globals.MobileToBaseMessage.DriverMsgResp, 
						true, false, stream.ToArray(), Zaltelio.Parameters.Configuration.Current.Command.CommandRetries, aSource);
				}
			}
		}

		/// <summary>
		/// Get a driver message from a message number
		/// </summary>
		/// <param name="messageNumber">Message number</param>
		/// <returns>Driver messages, or null if no message is found</returns>
		public DriverMessageDataRow	GetDriverMessage(short	messageNumber)
		{
			int index = GetDriverMessageListPosition(messageNumber);
			
			if (index >= 0)
			{
				return this[index];
			}

			return null;
		}

		/// <summary>
		/// Add a new driver message
		/// </summary>
		/// <param name="aMessageNumber">Number</param>
		/// <param name="aMessage">Text</param>
		/// <param name="aMaximumResponseLength">max response length</param>
		/// <returns>Driver message</returns>
		public DriverMessageDataRow UpdateDriverMessage(short aMessageNumber, string aMessage, byte aMaximumResponseLength)
		{
			// Create new object
			DriverMessageDataRow driverMessage = new DriverMessageDataRow(aMessageNumber, aMessage, aMaximumResponseLength);

			return UpdateDriverMessage(driverMessage);
		}

		/// <summary>
		/// Add a new driver message from a comms packet
		/// </summary>
		/// <param name="aPacket">Packet</param>
		/// <returns>Driver message</returns>
		public DriverMessageDataRow UpdateDriverMessage(Packet aPacket)
		{
			// Null when the packet carries no data, and nothing is added in that case.
			DriverMessageDataRow driverMessage = DriverMessageDataRow.ParseMessage(aPacket);

			if (driverMessage == null)
			{
				return null;
			}

			return UpdateDriverMessage(driverMessage);
		}

		/// <summary>
		/// Delete a driver message
		/// </summary>
		/// <param name="aData">Driver message data to delete</param>
		/// <returns>Message number deleted</returns>
		public	short DeleteDriverMessage(byte[] aData)
		{
			// Packet layout: a command byte, then an Int16 message number. The number is returned
			// even when no such message exists.
			using (MemoryStream stream = new MemoryStream(aData))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					// Skip command
					reader.ReadByte();

					// Read message number
					short messageNumber = reader.ReadInt16();

					// Find message number
					int index = GetDriverMessageListPosition(messageNumber);

					// Remove from list
					if (index >= 0 && RemoveAt(index))
					{
						// Force scroll checks
						this.CheckScrollOffsets();
						// The list is refreshed only when a row was actually removed.
						this.Update();
					}
					return messageNumber;
				}
			}
		}

		/// <summary>
		/// Select driver message
		/// </summary>
		/// <param name="aMessageNumber">Message number</param>
		/// <returns>Driver message selected or null</returns>
		public	DriverMessageDataRow	SelectDriverMessage(short	aMessageNumber)
		{
			// Clear previous selections
			DeselectAll();

			// Stops at the first match. Returns null, with nothing newly selected, if no row
			// matches.
			for (int i = 0; i < Count; i++)
			{
				DriverMessageDataRow item = this[i];

				if (item != null)
				{
					if (item.MessageNumber == aMessageNumber)
					{
						item.Selected = true;
						
						return item;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// New version of At that will return type DriverMessagesDataRow
		/// </summary>
		/// <param name="aIndex">Index</param>
		/// <returns>Driver message</returns>
		public	DriverMessageDataRow	At(int	aIndex)
		{
			return this[aIndex];
		}

		/// <summary>
		/// Update a driver message. If the message is new, just
		/// add it to the list.
		/// </summary>
		/// <param name="aUpdateRow">Driver message</param>
		/// <returns>Driver message in the list or null</returns>
		public	DriverMessageDataRow	UpdateDriverMessage(DriverMessageDataRow aUpdateRow)
		{
			// Find message number
			int index = GetDriverMessageListPosition(aUpdateRow.MessageNumber);

			// For an existing number, the text and response length are replaced in place, so the
			// row object and its position are kept.
			if (index >= 0)
			{
				DriverMessageDataRow existingRow = this[index];

				if (existingRow != null)
				{
					// Update message info
					existingRow.Message = aUpdateRow.Message;
					existingRow.MaxResponseLength = aUpdateRow.MaxResponseLength;

					Update(index, existingRow);
					return existingRow;
				}
			}
			else
			{
				// Add new driver message
				Add(aUpdateRow);

				// Sort the list
				Sort();
				// A new row is appended and then the list is sorted. Rows compare by message
				// number.
				Update();
				return aUpdateRow;
			}

			// Problem if it gets here
			return null;
		}

		/// <summary>
		/// Get driver message list pos
		/// </summary>
		/// <param name="messageNumber">Message number</param>
		/// <returns>List position or -1</returns>
		private int GetDriverMessageListPosition(short messageNumber)
		{
			// Linear search in which the first row with the number wins.
			for (int i = 0; i < Count; i++)
			{
				DriverMessageDataRow message = this[i];

				if (message != null)
				{
					if (message.MessageNumber == messageNumber)
					{
						return i;
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// The casts assume every row is a DriverMessageDataRow.
		/// </summary>
		public new DriverMessageDataRow this[int pos]
		{
			get { return (DriverMessageDataRow)base[pos]; }
		}

		public new DriverMessageDataRow SelectedItem
		{
			get { return (DriverMessageDataRow)base.SelectedItem; }
		}

		public new DriverMessageDataRow MoveSelectedTop()
		{
			return (DriverMessageDataRow)base.MoveSelectedTop();
		}

		public new DriverMessageDataRow MoveSelectedUp()
		{
			return (DriverMessageDataRow)base.MoveSelectedUp();
		}

		public new DriverMessageDataRow MoveSelectedDown()
		{
			return (DriverMessageDataRow)base.MoveSelectedDown();
		}

		public new DriverMessageDataRow MoveSelectedBottom()
		{
			return (DriverMessageDataRow)base.MoveSelectedBottom();
		}
	}
}
