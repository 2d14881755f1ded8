/*
 * Parses a status packet whose callsigns follow the five common status bytes in one of two
 * layouts. After ReadStatus, a byte with its top bit set gives length codes for variable-length
 * callsigns. Otherwise that byte is the first callsign character, and fixed three-character
 * callsigns are read. Any bytes left over go to ReadExtraInfo.
 */
using System;
using System.IO;

using Comms;

using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Messages
{
	public class ExtendedStatusMessage : StatusMessage
	{
		private const Byte iMinimumPacketSize = 5;
		private const Byte iStatusMessageExtendedFlag = (0x1 << 7);
		private const Byte iVehicleCallsignMask = (0x3 << 5);
		private const Byte iVehicleCallsignShift = 5;
		private const Byte iDriverCallsignMask = (0x3 << 3);
		private const Byte iDriverCallsignShift = 3;
		private const Byte iStandardVehicleCallsignLength = 3;
		private const Byte iStandardDriverCallsignLength = 3;
	
		
		public ExtendedStatusMessage(Packet aPacket)
		{
			Byte[] _data = aPacket.data;
			
			if (_data.Length > 0)
			{
				using (MemoryStream _ms = new MemoryStream (_data))
				{
					using (BinaryReader _reader = new BinaryReader(_ms))
					{
						ReadStatus(_reader);
						
						// With six bytes or fewer no callsigns are read, and a sixth byte is left
						// unread.
						if (_data.Length > 6)
						{
							Byte _extendedData = _reader.ReadByte();
							
							if ((_extendedData & iStatusMessageExtendedFlag) != 0)
							{
								// Bits 5-6 give the vehicle code and bits 3-4 the driver code. For
								// example, 0xE8 gives vehicle code 3 (five characters) and driver
								// code 1 (three characters); a code of 0 leaves that callsign
								// empty.
								Int32 _vehicleCallsignLengthCode = (_extendedData & iVehicleCallsignMask) >> iVehicleCallsignShift;
								Int32 _driverCallsignLengthCode = (_extendedData & iDriverCallsignMask) >> iDriverCallsignShift;
								
								if (_vehicleCallsignLengthCode > 0)
								{
									iVehicleCallsign = ReadCallsign(_reader, _vehicleCallsignLengthCode + 2);	// 3-5 characters.
								}
								
								if (_driverCallsignLengthCode > 0)
								{
									iDriverCallsign = ReadCallsign(_reader, _driverCallsignLengthCode + 2);	// 3-5 characters.
								}
							}
							else
							{
								// Rewinding puts the byte back so it is read as part of the
								// vehicle callsign.
								_reader.BaseStream.Position -= 1;
								
								iVehicleCallsign = ReadCallsign(_reader, iStandardVehicleCallsignLength);		// 3 characters.
								iDriverCallsign = ReadCallsign(_reader, iStandardDriverCallsignLength);		// 3 characters.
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
	}
}
