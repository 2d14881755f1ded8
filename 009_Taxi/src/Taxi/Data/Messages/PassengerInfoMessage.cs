/*
 * Reads a passenger info packet. After the type byte, a content byte says whether a coordinate, a
 * message or both follow, in that order. Absent parts keep MapPoint.Invalid and an empty string.
 */
using System.IO;

using Zaltelio.Parameters;

using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Data.Messages
{
	/// <summary>
	/// Represents a passenger location information packet.
	/// </summary>
	internal class PassengerInfoMessage
	{
		private const byte KContentFlagCoordinate = 1 << 0;			// 00000001
		private const byte KContentFlagMessage = 1 << 1;			// 00000010
		
		public string Message { get { return iMessage; } }
		public MapPoint Coordinate { get { return iCoordinate; } }
		
		private string iMessage = string.Empty;
		private MapPoint iCoordinate = MapPoint.Invalid;
		
		/// <summary>
		/// Construct.
		/// </summary>
		/// <param name="aPacket"></param>
		public PassengerInfoMessage(byte[] aPacket)
		{
			using (MemoryStream _ms = new MemoryStream(aPacket))
			{
				using (BinaryReader _reader = new BinaryReader(_ms))
				{
					// MessagePacket.MessageTypePassengerInfo
					_reader.ReadByte();
					
					
					byte _content = _reader.ReadByte();
					
					if ((_content & KContentFlagCoordinate) != 0)
					{
						// Latitude is sent before longitude, but MapPoint takes longitude first,
						// so the arguments are swapped. A packet cut short here makes the reader
						// throw out of the constructor.
						int _latitude = _reader.ReadInt32();
						int _longitude = _reader.ReadInt32();
						iCoordinate = new MapPoint(_longitude, _latitude);
					}
					
					if ((_content & KContentFlagMessage) != 0)
					{
						// The one-byte length limits the message to 255 bytes. A shorter remainder
						// yields fewer bytes rather than an error.
						byte _length = _reader.ReadByte();
						byte[] _rawData = _reader.ReadBytes(_length);
						iMessage = Configuration.Current.Identity.LanguageEncoding.GetString(_rawData, 0, _rawData.Length);
					}
				}
			}
		}
	}
}
