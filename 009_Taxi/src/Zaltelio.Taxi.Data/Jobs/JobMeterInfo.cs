using System;
using System.IO;

namespace Zaltelio.Taxi.Data.Jobs
{
	/// <summary>
	/// Struct to hold job meter information.
	/// It is currently encoded in a single byte.
	/// </summary>
	internal class JobMeterInfo
	{
		/// <summary>
		/// Bitmask constants used to allow for more fields to be added if required later.
		/// </summary>
		[Flags]
		private enum MeterTariffField : byte
		{
			/// <summary>
			/// Represents the SurgePercentage property in the message encoding.
			/// </summary>
			SurgePercentage = 1,

			/// <summary>
			/// Represents the RoundUpTo property in the message encoding.
			/// </summary>
			RoundUpTo       = 2,

			/// <summary>
			/// NOT IMPLEMENTED YET
			/// Represents the GhostTariffId property in the message encoding.
			/// </summary>
			GhostTariffId   = 4,
			
			/// <summary>
			/// NOT IMPLEMENTED YET
			/// Represents the SetFare property in the message encoding.
			/// </summary>
			FixedPrice      = 8
		}

		/// <summary>
		/// Both stay zero when their flag bit is clear.
		/// </summary>
		private float iSurgePercentage;
		private int iRoundUpTo;

		/// <summary>
		/// The byte array contains data regarding the meter and tariff to use for a booked job.
		/// 
		/// 1 bit flag for whether 4 byte SurgePercentgage float is present.
		/// 1 bit flag for whether 2 byte RoundUpTo is present.
		///
		/// Two unused flag bits to allow
		/// for expansion at a later date.  New optional fields
		/// should require a 4 or 8 bit flag.  The order
		/// of presence in this field should match the
		/// order of the definition in this object, required
		/// or not.
		/// </summary>
		/// <param name="aData">Byte array to decode.</param>
		public JobMeterInfo(byte[] aData)
		{
			using (MemoryStream lStream = new MemoryStream(aData))
			{
				using (BinaryReader lReader = new BinaryReader(lStream))
				{
					// The flags byte comes first, then each present field in bit order: surge,
					// then round-up. BinaryReader reads little-endian and throws
					// EndOfStreamException on short data.
					MeterTariffField lFields = (MeterTariffField)lReader.ReadByte();

					if ((lFields & MeterTariffField.SurgePercentage) > 0)
					{
						iSurgePercentage = lReader.ReadSingle();
					}

					if ((lFields & MeterTariffField.RoundUpTo) > 0)
					{
						UInt16 lRoundUpData = lReader.ReadUInt16();

						// Least significant 2 bits of a value of 0, 1, 2 or 3 indicate
						// the number of zeros to add on when producing final value, so e.g.
						// value of 0 = 5p round up, value of 1 = 50p round up, 2 = £5 round
						// up and value of 3 = £50 round up.
						int lNumZeroFactor = lRoundUpData & 3;

						// Combine the remaining 14 valid_bits to generate the value to round up
						// to in pence.
						iRoundUpTo = lRoundUpData >> 2;

						for (int lLoop = 0; lLoop < lNumZeroFactor; lLoop++)
						{
							iRoundUpTo *= 10;
						}
					}
				}
			}
		}

		public float SurgePercentage
		{
			get { return iSurgePercentage; }
		}

		public int RoundUpTo
		{
			get { return iRoundUpTo; }
		}
	}
}
