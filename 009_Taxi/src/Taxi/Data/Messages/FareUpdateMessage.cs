/*
 * Decodes a fare update packet. Byte 0 is skipped and byte 1 is a flag set. The fare and gratuity
 * follow as 32-bit little-endian values, fare first, each only when its flag is set.
 */
using System;
using System.IO;

using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Messages
{
	public class FareUpdateMessage
	{
		private enum Flags : byte
		{
			None			= 0x0,
			IncludeFare		= 0x1,
			IncludeGratuity	= 0x2,
			FareIsCost		= 0x4,
			FareFixed		= 0x8
		}
		
		private Flags iFlags;
		private UInt32 iFare;
		private UInt32 iGratuity;
		
		/// <summary>
		/// These flag properties read iFlags, so they stay false until the constructor has parsed a
		/// flag byte.
		/// </summary>
		public Boolean HaveFare { get { return ((Byte)(iFlags & Flags.IncludeFare) != 0); } }
		public Boolean HaveGratuity { get { return ((Byte)(iFlags & Flags.IncludeGratuity) != 0); } }
		public Boolean FareIsCost { get { return ((Byte)(iFlags & Flags.FareIsCost) != 0); } }
		public Boolean FareFixed { get { return ((Byte)(iFlags & Flags.FareFixed) != 0); } }
		public UInt32 Fare { get { return iFare; } }
		public UInt32 Gratuity { get { return iGratuity; } }
		
		public FareUpdateMessage(Byte[] aPacketData)
		{
			// One byte or less leaves every flag false and both amounts at 0.
			if (aPacketData.Length > 1)
			{
				using (MemoryStream _ms = new MemoryStream(aPacketData))
				{
					using (BinaryReader _reader = new BinaryReader(_ms))
					{
						// Get rid of fare update byte.
						_reader.ReadByte();
						iFlags = (Flags)_reader.ReadByte();
						
						// With flags 0x03 the packet is ten bytes: type, flags, fare and gratuity.
						// FareIsCost and FareFixed add no data.
						if (HaveFare)
						{
							iFare = _reader.ReadUInt32();
						}
						
						if (HaveGratuity)
						{
							iGratuity = _reader.ReadUInt32();
						}
					}
				}
			}
		}
	}
}
