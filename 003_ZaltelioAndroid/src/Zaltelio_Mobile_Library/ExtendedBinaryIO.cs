/*
 * Holds the byte-width limits and checks used when integers are written in one to four bytes. Each
 * table is indexed by byte count with a placeholder at index 0, so a width that passed
 * CheckIntegerLength can index it directly. The GetNumberOfBytesRequiredFor overloads pick the
 * smallest width whose limit covers a value or range. The Check methods throw the nested exception
 * types when a value exceeds its width.
 */
using System;
using System.Diagnostics;

namespace Zaltelio.Core.IO
{
	class ExtendedBinaryIO
	{
		static readonly uint[] MaxValuesForNumberOfBytes = new uint[] {0x0, 0xFF, 0xFFFF, 0xFFFFFF, 0xFFFFFFFF};
		/// <summary>
		/// The signed limits are symmetric, ±(2^(8n−1) − 1), because the top bit of the first byte
		/// is a sign flag rather than two's complement; they stop at three bytes.
		/// </summary>
		static readonly int[] MaxSignedValuesForNumberOfBytes = new int[] {0x0, 0x7F, 0x7FFF, 0x7FFFFF};
		static readonly int[] MinSignedValuesForNumberOfBytes = new int[] {0x0,-0x7F, -32767, -8388607};

        public const byte SignBit = 0x80;
        public const byte NonSignBitsMask = (SignBit - 1);

        /// <summary>
        /// The sign bit of a 12-bit value, matching the layout of each coordinate in a 24-bit
        /// point.
        /// </summary>
        public const ushort SignBitFor12BitNumber = 0x800;
        public const ushort NonSignBitsMaskFor12BitNumber = (SignBitFor12BitNumber - 1);

        // Static Functions

        public static int GetNumberOfBytesRequiredFor(uint aValue)
        {
            // Returns the first width whose maximum reaches aValue: 0 gives 1 and 70000 gives 3.
            for (int i = 1; i < MaxValuesForNumberOfBytes.Length; i++)
            {
                if (aValue <= MaxValuesForNumberOfBytes[i])
                    return i;
            }

            return 4;
        }

		public static int GetNumberOfBytesRequiredFor(int aValue)
		{
            // Only the magnitude is compared, against the unsigned limits: -200 becomes 200 and
            // gives 1.
            if (aValue < 0)
                aValue = -aValue;

			for (int i = 1; i < MaxValuesForNumberOfBytes.Length; i++)
			{
                if (aValue <= MaxValuesForNumberOfBytes[i])
                    return i;
            }

			return 4;
		}

		/// <summary>
		/// Calculates the number of bytes taken to store the range of values possible in this field.
		/// </summary>
		/// <param name="aMinValue">The smallest possible value for this data field.</param>
		/// <param name="aMaxValue">The largest possible value for this data field.</param>
		/// <returns>The number of bytes required to store the data.</returns>
		public static int GetNumberOfBytesRequiredFor(int aMinValue, int aMaxValue)
		{
			Trace.Assert(aMinValue <= aMaxValue);

			// Returns the first width whose signed range holds both bounds, otherwise 4. For
			// -100..200, one byte fails because 200 > 127, so 2 is returned.
			for (int i = 1; i < MinSignedValuesForNumberOfBytes.Length; i++)
			{
				if ((MinSignedValuesForNumberOfBytes[i] <= aMinValue) &&
					(MaxSignedValuesForNumberOfBytes[i] >= aMaxValue))
				{
					return i;
				}
			}
			
			return 4;
		}

		public static void CheckIntegerLength(int aNumberOfBytes)
		{
			// Widths outside 1 to 4 are rejected here, which keeps the later table lookups inside
			// the five-entry arrays.
			if (aNumberOfBytes <= 0)
				throw new ArgumentException(String.Format("Integer cannot be {0} bytes long", aNumberOfBytes));

			// Check it fits in an integer itself
			if (aNumberOfBytes > 4)
				throw new ArgumentException(String.Format("Integers with {0} bytes are not supported", aNumberOfBytes));
		}

		public static void CheckUnsignedIntegerLength(int aNumberOfBytes, uint aValue)
		{
			CheckIntegerLength(aNumberOfBytes);

			// Example: 256 in 1 byte exceeds 0xFF and throws with the message "Cannot store 256 in
			// 1 byte".
			if (aValue > MaxValuesForNumberOfBytes[aNumberOfBytes])
				throw new UnsignedIntegerSizeException(aNumberOfBytes, aValue);
		}

		public static void CheckSignedIntegerLength(int aNumberOfBytes, int aValue)
		{
			CheckIntegerLength(aNumberOfBytes);
			if (aValue > MaxValuesForNumberOfBytes[aNumberOfBytes])
				throw new SignedIntegerSizeException(aNumberOfBytes, aValue);
		}

		#region Nested Classes

		public class IntegerSizeException : Exception
		{
			protected readonly int NumberOfBytes;

			protected IntegerSizeException(int aNumberOfBytes)
			{
				this.NumberOfBytes = aNumberOfBytes;
			}
		}

		public class SignedIntegerSizeException : IntegerSizeException
		{
			protected readonly int Value;

			internal SignedIntegerSizeException(int aNumberOfBytes, int aValue)
				: base(aNumberOfBytes)
			{
				this.Value = aValue;
			}

			public override string Message
			{
				get
				{
					// The plural suffix is dropped only when the width is exactly one byte.
					String lPlurality = (this.NumberOfBytes == 1) ? String.Empty : "s";
					return string.Format("Cannot store {0} in {1} byte{2}", this.Value, this.NumberOfBytes, lPlurality);
				}
			}
		}

		public class UnsignedIntegerSizeException : IntegerSizeException
		{
			protected readonly uint Value;

			internal UnsignedIntegerSizeException(int aNumberOfBytes, uint aValue)
				: base(aNumberOfBytes)
			{
				this.Value = aValue;
			}

			public override string Message
			{
				get
				{
					String lPlurality = (this.NumberOfBytes == 1) ? String.Empty : "s";
					return string.Format("Cannot store {0} in {1} byte{2}", this.Value, this.NumberOfBytes, lPlurality);
				}
			}
		}
		#endregion
	}
}
