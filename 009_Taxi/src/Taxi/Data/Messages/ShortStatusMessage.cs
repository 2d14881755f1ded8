/*
 * Decodes the compact status packet: mode, zone, a packed position byte and a 16-bit time word,
 * then optional extra info. The top bits of the time word may announce variable-length callsigns.
 * Parse is the only way to build one. It turns any reading error, such as a packet too short for
 * the fixed fields, into null.
 */
using System;
using System.IO;

using Comms;

using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Messages
{
	public class ShortStatusMessage : StatusMessage
	{
		private const byte StatusPositionMask = 0x1f;				// Binary = 00011111
		private const byte StatusStatusMask = 0x60;					// Binary = 01100000
		private const byte StatusHiddenMask = 0x80;					// Binary = 10000000
		
		private const byte StatusBusy = 0x40;						// Binary = 01000000


		//                                                            Binary =  ........MMMMMMMMMMM
		private const ushort DetailMinutesMask = 0x7ff;				// Binary = 000 00000000 11111111111
		
		private const ushort DetailCallsignsIncludedMask = 0x8000;	// Binary = 100 00000000 00000000000
			
		public static ShortStatusMessage Parse(byte[] aPacketData)
		{
			try
			{
				if (aPacketData.Length > 0)
				{
					return new ShortStatusMessage(aPacketData);
				}
			}
			catch (System.Exception)
			{
				// Ignore and return null.
			}
			
			return null;
		}
		
		private ShortStatusMessage(byte[] aPacketData)
		{
			using (MemoryStream _ms = new MemoryStream(aPacketData))
			{
				using (BinaryReader _reader = new BinaryReader(_ms))
				{
					iMode = _reader.ReadByte();
					
					iZone = _reader.ReadByte();
					
					if (0xb3 == iMode)
					{  // Special case for zones over 255 when GPC doesn't have other fields available - we only have 8 bits for the zone number.
						iZone += 256;
					}
					
					byte _position = _reader.ReadByte();
					// Bits 5-6 equal to 01 mean busy. For example, 0xC5 is busy, hidden and at
					// position 5.
					iBusy = ((_position & StatusStatusMask) == StatusBusy);
					
					iPosition = (byte)((_position & StatusPositionMask) >> 0);
					// All five position bits set (31) is stored as 0xff, which CreateUserMessage
					// prints as "**".
					if (StatusPositionMask == iPosition)
					{
						iPosition = 0xff;
					}
					
					iHidden = ((_position & StatusHiddenMask) != 0);
					
					ushort _time = _reader.ReadUInt16();
					// The word is little-endian, and its low 11 bits are minutes. For example,
					// 0x9AFD gives 765 minutes, which is 12:45. It also has bit 15 set and vehicle
					// code 3 in bits 11-12, so a five-character vehicle callsign follows and no
					// driver callsign.
					ushort _minutes = (ushort)(_time & DetailMinutesMask);
					iHour = (byte)(_minutes / 60);
					iMinute = (byte)(_minutes % 60);
					
					if ((_time & DetailCallsignsIncludedMask) != 0)
					{
						int _vehicleCallsignLengthCode = ((_time >> 11) & 3);
						int _driverCallsignLengthCode = ((_time >> 13) & 3);
						
						if (_vehicleCallsignLengthCode > 0)
						{
							iVehicleCallsign = ReadCallsign(_reader, _vehicleCallsignLengthCode + 2);	// 3-5 characters.
						}
						
						if (_driverCallsignLengthCode > 0)
						{
							iDriverCallsign = ReadCallsign(_reader, _driverCallsignLengthCode + 2);	// 3-5 characters.
						}
					}
					
					if (_ms.Position < _ms.Length)
					{
						ReadExtraInfo(_reader);
					}
				}
			}
		}
	}
}
