using System;
using System.Text;
using Zaltelio.Core.Text;
using Zaltelio.Taxi.Data.Fare;

namespace Zaltelio.Taxi.Data.Meter.F1
{
	// Helper class to organise some of the Fare related parameters.
	internal class FareBuffer
	{
		private byte[] iFare;
		private byte[] iExtras;
		private byte[] iDistance;

		/// <summary>
		/// Buffers hold fixed-width ASCII digit text: 9 bytes for fare and extras, 6 for distance.
		/// They are filled in place through the properties. The values reparse the current contents
		/// on every read.
		/// </summary>
		public FareBuffer()
		{
            iFare = new byte[9];
            iExtras = new byte[9];
			iDistance = new byte[6];
		}

        public byte[] Fare { get { return iFare; } }
        public byte[] Extras { get { return iExtras; } }
        public byte[] Distance { get { return iDistance; } }

        public UInt32 FareValue { get { return ConvertBytesTextToInteger(iFare); } }
        public UInt32 DistanceValue { get { return ConvertBytesTextToInteger(iDistance); } }
        public UInt32 ExtrasValue { get { return ConvertBytesTextToInteger(iExtras); } }

		// Convert a structure of data from the F1 meter to an integer value.
		// This method is used for fares, distances and extras.
		// e.g. Fare 00000756 = 756 Pence. Fare = £7.56.
        private UInt32 ConvertBytesTextToInteger(byte[] aBytes)
		{
            string bytes = Encoding.ASCII.GetString(aBytes, 0, aBytes.Length);
            return StringParser.ToUInt32(bytes);
        }
	}// end of FareBuffer class

}
