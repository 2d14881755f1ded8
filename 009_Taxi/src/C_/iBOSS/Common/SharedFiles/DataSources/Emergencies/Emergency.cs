using System;
using System.Text;
using System.IO;

using Comms;
using Zaltelio.Core.Gps;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Configuration;
using Zaltelio.Taxi.Data.Voice;

namespace Zaltelio.Taxi.Data.Emergencies
{
	/// <summary>
	/// An Emergency is a complex data structure consisting of of fixed fields and
	/// optional fields and the actual amount of data present depends on the control byte.
	/// </summary>
	public class Emergency
	{
		/// <summary>
		/// Emergency control byte
		/// </summary>
		public struct EmergencyControlByte
		{
			/// <summary>
			/// Bit 0 is MdtId through bit 6 UserTextMessage, and bit 7 is not read. Example: 0x60
			/// sets RadioChannelSelection and UserTextMessage.
			/// </summary>
			private byte iControlFlags;

			/// <summary>
			/// True if full ID information is included
			/// </summary>
			public bool MdtId
			{
				get { return (iControlFlags & (1 << 0)) != 0; }
			}

			/// <summary>
			/// True if accident location is given
			/// </summary>
			public bool IncidentLocation
			{
				get { return (iControlFlags & (1 << 1)) != 0; }
			}
			
			/// <summary>
			/// True if responder range is specified
			/// </summary>
			public bool ResponseRange
			{
				get { return (iControlFlags & (1 << 2)) != 0; }
			}

			/// <summary>
			/// True if a map symbol position is specified
			/// </summary>
			public bool MapSymbolPosition
			{
				get { return (iControlFlags & (1 << 3)) != 0; }
			}

			/// <summary>
			/// True if map symbol type is specified
			/// </summary>
			public bool MapSymbolType
			{
				get { return (iControlFlags & (1 << 4)) != 0; }
			}

			/// <summary>
			/// True if radio channel selection is specified
			/// </summary>
			public bool RadioChannelSelection
			{
				get { return (iControlFlags & (1 << 5)) != 0; }
			}

			/// <summary>
			/// True if user message is specified
			/// </summary>
			public bool UserTextMessage
			{
				get { return (iControlFlags & (1 << 6)) != 0; }
			}

			public EmergencyControlByte(byte aValue)
			{
				iControlFlags = aValue;
			}
		}

		#region Data

		private byte iLevel;

		private short iMdtId;

		private short iResponseRange;

		private MapPoint iMapPoint;

		private byte iMapSymbolType;

		private byte iMapSymbolValue;

		private EmergencyControlByte iControlFlags;

		private string iUserMessage;

		private VoiceRequestMessage iVoiceRequestMessage;
		
		#endregion

		#region Properties

		public MapPoint MapPoint
		{
			get	{ return iMapPoint;	}
		}

		public byte Level
		{
			get	{ return iLevel;	}
		}

		public short	MdtId
		{
			get	{ return iMdtId; }
		}

		public short ResponseRange
		{
			get { return iResponseRange; }
		}

		public byte MapSymbolType
		{
			get { return iMapSymbolType; }
		}

		public byte MapSymbolValue
		{
			get { return iMapSymbolValue; }
		}

		public EmergencyControlByte ControlFlags
		{
			get { return iControlFlags; }
		}

		public string UserMessage
		{
			get { return iUserMessage; }
		}

		public VoiceRequestMessage VoiceMessage
		{
			get { return iVoiceRequestMessage; }
		}
		#endregion

		#region Construction

		public Emergency()
		{
			iLevel = 0;
			iMdtId = 0;
			iResponseRange = 0;
			iMapPoint = MapPoint.Invalid;
			iMapSymbolType = 0;
			iMapSymbolValue = 0;
			iUserMessage = string.Empty;
			iVoiceRequestMessage = null;
		}

		/// <summary>
		/// Construct an Emergency from message data
		/// </summary>
		/// <param name="aData">The emergency packet</param>
		public Emergency(byte[] aData)
		{
			// Fixed part: spare byte, level, control byte, spare byte, Int16 MDT id, Int32
			// longitude, Int32 latitude, Int16 range, two Int32 time stamps, and the symbol type
			// and value bytes. That is 26 bytes before the optional fields.
			using (MemoryStream stream = new MemoryStream(aData))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					// Read unused byte
					reader.ReadByte();

					iLevel = reader.ReadByte();
					// Read control byte
					byte control = reader.ReadByte();

					// Skip unused byte
					reader.ReadByte();
					iControlFlags = new EmergencyControlByte(control);

					// Always the same size fields
					iMdtId = reader.ReadInt16();
					// These fields are read even when their flag is clear, so the later offsets
					// stay correct.
					int longitude = reader.ReadInt32();
					int latitude = reader.ReadInt32();
					iResponseRange = reader.ReadInt16();
					long timeStampDelivery = (long)reader.ReadInt32();
					long timeStampResponse = (long)reader.ReadInt32();
					iMapSymbolType = reader.ReadByte();
					iMapSymbolValue = reader.ReadByte();

					// The coordinates count only when MapSymbolPosition is set. Otherwise the
					// point is MapPoint.Invalid.
					iMapPoint = iControlFlags.MapSymbolPosition ? 
						new MapPoint(longitude, latitude) : 
						MapPoint.Invalid;

					// Optional radio channel fields
					if (iControlFlags.RadioChannelSelection)
					{
						// The five channel bytes are present either way. They become a voice
						// request only when the flag is set.
						byte channelMode = reader.ReadByte();
						byte channelNo = reader.ReadByte();
						byte ctcssChannelNo = reader.ReadByte();
						byte receiveTimeout = reader.ReadByte();
						byte transmitTimeout = reader.ReadByte();

						iVoiceRequestMessage = new VoiceRequestMessage(channelMode, channelNo,
							ctcssChannelNo, receiveTimeout, transmitTimeout);
					}
					else
					{
						// Read arbitrary 5 bytes of data if not present
						reader.ReadBytes(5);
					}

					// The text comes last. Without the flag, or with a length of 0, UserMessage is
					// null here, not empty as in the parameterless constructor.
					if (iControlFlags.UserTextMessage)
					{
						byte messageLength = reader.ReadByte();

						if (messageLength > 0)
						{
							byte[] characters = reader.ReadBytes(messageLength);

							// Truncate to the precise length
							string message = String.Empty;
							// Some drivers seem to append \0 not \n
							message = Zaltelio.Parameters.Configuration.Current.Identity.LanguageEncoding.GetString(characters, 0, messageLength);
							message = message.Replace('\0', '\n');

							// Remove trailing \n
							message = message.TrimEnd('\n');

							iUserMessage = message;
						}
					}
				}
			}
		}

		/// <summary>
		/// Parse a packet
		/// </summary>
		/// <param name="aPacket">Packet</param>
		/// <returns>Emergency</returns>
		public static Emergency ParseMessage(Packet aPacket)
		{
			// User data
			byte[] data = aPacket.data;

			// Empty packet data yields null.
			if (data.Length > 0)
			{
				return new Emergency(data);
			}

			return null;
		}
		#endregion
	}
}
