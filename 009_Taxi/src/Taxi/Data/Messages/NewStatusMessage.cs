/*
 * Decodes the newer status packet: a mode byte, packed time, flag, zone and position bytes, then a
 * run of tagged optional fields. The fixed part fills fields inherited from StatusMessage. From
 * byte 5, the loop reads each tag byte and checks that its payload fits. It then stores callsigns,
 * completed job stages, backup queue positions, a penalty or a wait countdown. Parsing stops at
 * the first unknown tag, or at the first payload that would run past the buffer, and keeps what
 * was read before it.
 */
using System.Collections.Generic;

using Zaltelio.Core.Data;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Messages
{
	internal class NewStatusMessage : StatusMessage
	{
		private const byte KHourMask = 0x1f;
		private const byte KFlagHidden = 32;
		private const byte KFlagHideZone = 64;
		private const byte KFlagEnableMeter = 128;
	
		private const byte KMinuteMask = 126;
	
		private const byte KBusyFlagPOB = 1;
		private const byte KBusyFlagRankJob = 2;
		private const byte KBusyFlagPlotDestination = 4;
		private const byte KBusyFlagFareNotRequired = 8;
		private const byte KBusyFlagHideDestination = 16;
		private const byte KBusyFlagRingbackDone = 32;
	
		private const byte KPositionMask = 0x3f;
		
		private const byte KCallsignsTag = 0x00;				// Binary = 0XXXXXXX
		private const byte KCallsignsLengthMask = 0x3f;			// Binary = X111111
		
		private const byte KMultiPickupStagesTag = 0x40;		// Binary = 01XXXXXX
		private const byte KMultiPickupStagesLengthMask = 0x1f;	// Binary = X11111
		
		private const byte KBackupQueuePositionsTag = 0x60;		// Binary = 011XXXXX
		private const byte KBackupQueuePositionsLengthMask = 0x1f;	// Binary = X11111
		
		private const byte KPenaltyTag = 0x80;					// Binary = 100XXXXX
		private const byte KPenaltyDataMask = 0x1f;				// Binary = X11111
		
		//	Allow values from 0 to 4095.
		private const byte KSecondsUntilWaitingAllowedTag = 0xa0;	// Binary = 101XXXXX
		private const byte KSecondsUntilWaitingAllowedDataMask = 0x0f;	// Binary = XXXX1111
		
		
		private byte iBusyFlags;
		/// <summary>
		/// -1 means no wait countdown was received.
		/// </summary>
		int iSecondsUntilWaitingAllowed = -1;
		private bool iEnableMeter;

		public List<QueuePosition> QueuePositions
		{
			get { return iQueuePositions; }
		}
		
		public int SecondsUntilWaitingAllowed
		{
			get { return iSecondsUntilWaitingAllowed; }
		}
		
		public bool EnableMeter
		{
			get { return iEnableMeter; }
		}
		
		public bool PickedUp { get { return (iBusyFlags & KBusyFlagPOB) != 0; } }
		public bool RankJob { get { return (iBusyFlags & KBusyFlagRankJob) != 0; } }
		public bool PlotDestination { get { return (iBusyFlags & KBusyFlagPlotDestination) != 0; } }
		public bool FareRequired { get { return (iBusyFlags & KBusyFlagFareNotRequired) == 0; } }
		public bool HideDestination { get { return ((iBusyFlags & KBusyFlagHideDestination) != 0); } }
		public bool RingbackDone { get { return (iBusyFlags & KBusyFlagRingbackDone) != 0; } }
		
		public NewStatusMessage(byte[] aPacketData)
		{
			iMode = aPacketData[0];
			// The busy result decides below whether byte 4 is read as flags or as a position.
			iBusy = (iMode == 75);
			
			if (aPacketData.Length > 3)
			{
				byte _flags0 = aPacketData[1];
				byte _flags1 = aPacketData[2];
				
				// Byte 1 holds the hour in its low five bits and three flags in its top bits. Byte
				// 2 holds the minute in bits 1-6 and the zone's ninth bit in bit 0. For example,
				// byte 2 = 0x5B and byte 3 = 0x2C give minute 45 and zone 256 + 44 = 300.
				iHour = (byte)((_flags0 & KHourMask) >> 0);
				iMinute = (byte)((_flags1 & KMinuteMask) >> 1);
				iZone = (short)(((_flags1& 0x1) << 8) | aPacketData[3]);
				
				iHidden = ((_flags0 & KFlagHidden) != 0);
				iHideZone = ((_flags0 & KFlagHideZone) != 0);
				iEnableMeter= ((_flags0 & KFlagEnableMeter) != 0);
			}
			
			if (aPacketData.Length > 4)
			{
				byte _position = aPacketData[4];
				
				// When busy, byte 4 is the set of job flags read by PickedUp and the other flag
				// properties. Otherwise its low six bits are the queue position.
				if (iBusy)
				{
					iBusyFlags = _position;
				}
				else
				{
    				iPosition = (byte)((_position & KPositionMask) >> 0);
	    			
		    		// All six bits set (63) is stored as 0xff, which CreateUserMessage prints as
		    		// "**".
		    		if (KPositionMask == iPosition)
			    	{
				    	iPosition = 0xff;
    				}
				}
			}
			
			int i = 5;
			while (i < aPacketData.Length)
			{
				byte _type = aPacketData[i++];
				
				// A tag with its top two bits clear carries two 3-bit lengths. For example, 0x1B
				// gives a three-character vehicle callsign and a three-character driver callsign.
				if ((_type & ~KCallsignsLengthMask) == KCallsignsTag)
				{
					int _vehicleCallsignLength = ((_type >> 3) & 0x7);
					int _driverCallsignLength = (_type & 0x7);
					
					if (_vehicleCallsignLength + _driverCallsignLength > aPacketData.Length - i)
					{
						break;
					}
					
					iVehicleCallsign = Configuration.Current.Identity.LanguageEncoding.GetString(aPacketData, i, _vehicleCallsignLength);
					i += _vehicleCallsignLength;
					
					iDriverCallsign = Configuration.Current.Identity.LanguageEncoding.GetString(aPacketData, i, _driverCallsignLength);
					i += _driverCallsignLength;
				}
				else if ((_type & ~KMultiPickupStagesLengthMask) == KMultiPickupStagesTag)
				{
					// For tags 010xxxxx, the low five bits count the stage bytes that follow; 0x45
					// means five bytes.
					int _numStages = (_type & KMultiPickupStagesLengthMask);
					
					if (_numStages > aPacketData.Length - i)
					{
						break;
					}
					
					iCompletedJobStages = GpcBuffer.Copy(aPacketData, i, _numStages);
					i += _numStages;
				}
				else if ((_type & ~KBackupQueuePositionsLengthMask) == KBackupQueuePositionsTag)
				{
					// For tags 011xxxxx, the low five bits count position and queue byte pairs, so
					// 0x63 needs six bytes.
					int _numPositions = (_type & KBackupQueuePositionsLengthMask);
					
					if (_numPositions * 2 > aPacketData.Length - i)
					{
						break;
					}
					
					iQueuePositions = new List<QueuePosition>(_numPositions);
					
					for (int j = 0; j < _numPositions; j++)
					{
						byte _position = aPacketData[i++];
						byte _queue = aPacketData[i++];
						
						iQueuePositions.Add(new QueuePosition(_position, _queue));
					}
				}
				else if ((_type & ~KPenaltyDataMask) == KPenaltyTag)
				{
					if (i >= aPacketData.Length)
					{
						break;
					}
					
					// For tags 100xxxxx, the whole tag byte and the next byte are both passed to
					// Penalty.
					iPenalty = new Penalty(_type, aPacketData[i++]);
				}
				else if ((_type & ~KSecondsUntilWaitingAllowedDataMask) == KSecondsUntilWaitingAllowedTag)
				{
					if (i >= aPacketData.Length)
					{
						break;
					}
					
					// For tags 1010xxxx, the low four bits and the next byte form a 12-bit count.
					// For example, 0xA3 then 0x10 gives (3 << 8) | 16 = 784 seconds.
					iSecondsUntilWaitingAllowed = ((_type & KSecondsUntilWaitingAllowedDataMask) << 8);
					iSecondsUntilWaitingAllowed |= aPacketData[i++];
				}
				else
				{
					// Any other tag, such as 0xB0 or 0xC0, ends parsing because the loop cannot
					// tell how many bytes it spans.
					break;
				}
			}
		}
	}
}
