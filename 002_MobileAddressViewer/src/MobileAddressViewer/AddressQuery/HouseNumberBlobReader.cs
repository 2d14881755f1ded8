/*
 * Reads house numbers from a blob in a MemoryStream whose first byte is a header. The header's low
 * four bits give the width of each stored number and its next four bits give the address
 * structure. The constructor consumes that header, and ReadHouseNumber and ReadString then read
 * onward from the same stream position, so calls must follow the blob's layout.
 */
using System;

using System.IO;
using System.Collections.Specialized;

namespace AddressQuery
{
    /// <summary>
    /// Width of each house number in the blob, taken from the header's low four bits. Null and
    /// String make ReadHouseNumber return -1 without reading.
    /// </summary>
    public enum HouseNumberBlobType
    {
        Null = 0x00,
        String = 0x01,
        Byte = 0x02,
        Short = 0x03,
        Int = 0x04,
        Long = 0x05,
    };

    /// <summary>
    /// Address structure code, taken from bits 4 to 7 of the header byte.
    /// </summary>
    public enum AddressStructureType
    {
        NotApplicable = 0x00,
        NoNumbers = 0x01,
        Even = 0x02,
        Odd = 0x03,
        Mixed = 0x04,
        IrregularStructure = 0x05,
        AlphaNumeric = 0x06,
    };

    public class HouseNumberBlobReader
    {
        private BinaryReader iBinaryReader;

        private HouseNumberBlobType iBlobType;
        public HouseNumberBlobType BlobType { get { return iBlobType; } }

        private AddressStructureType iAddressStructure;
        public AddressStructureType AddressStructure { get { return iAddressStructure; } }
        //-----------------------------------------------------------------------------
        public HouseNumberBlobReader(MemoryStream aMemStream)
        {
            iBinaryReader = new BinaryReader(aMemStream);
            // The header byte is read first, so the stream must be positioned at the start of the
            // blob.
            byte b = iBinaryReader.ReadByte();

            iBlobType = ExtractAddressHouseNumberBlobType(b);
            iAddressStructure = ExtractAddressStructureType(b);
        }
        //-----------------------------------------------------------------------------
        public string ReadString()
        {
            // BinaryReader.ReadString reads a string prefixed by its length in 7-bit encoded form.
            return iBinaryReader.ReadString();
        }
        //-----------------------------------------------------------------------------
        public long ReadHouseNumber()
        {
            // -1 is returned for Null, for String and for any header value outside the enum, with
            // nothing read from the stream.
            long retval = -1;

            switch (iBlobType)
            {
                case HouseNumberBlobType.Byte:
                    // Byte values are unsigned, 0 to 255. Short, Int and Long are signed
                    // little-endian values widened to long.
                    retval = iBinaryReader.ReadByte();
                    break;

                case HouseNumberBlobType.Short:
                    retval = iBinaryReader.ReadInt16();
                    break;

                case HouseNumberBlobType.Int:
                    retval = iBinaryReader.ReadInt32();
                    break;

                case HouseNumberBlobType.Long:
                    retval = iBinaryReader.ReadInt64();
                    break;
            }

            return retval;
        }        
        //-----------------------------------------------------------------------------
        private HouseNumberBlobType ExtractAddressHouseNumberBlobType(byte typeByte)
        {
            BitVector32 bv = new BitVector32(typeByte);

            // BitVector32.ToString gives text of the form "BitVector32{...}" holding 32 binary
            // digits, most significant first. The braces are stripped next.
            string myString = bv.ToString();

            ConvertBitVectorString(ref myString);

            // The last four digits are bits 0 to 3. Example: header 0x23 leaves "0011", which sums
            // to 3, Short.
            myString = myString.Substring(myString.Length - 4);

            // The leading zeros do not change the sum. The loop reads the digits right to left,
            // doubling the weight at each step.
            string binaryString = "0000" + myString;

            int pow = 1;
            int sum = 0;

            for (int i = binaryString.Length - 1; i >= 0; i--)
            {
                byte val = Convert.ToByte(binaryString[i].ToString());

                sum += val * pow;
                pow *= 2;
            }

            return (HouseNumberBlobType)sum;
        }
        //-----------------------------------------------------------------------------
        private AddressStructureType ExtractAddressStructureType(byte typeByte)
        {
            BitVector32 bv = new BitVector32(typeByte);

            string myString = bv.ToString();

            ConvertBitVectorString(ref myString);

            // Digits 24 to 27 of the 32 are bits 4 to 7. For header 0x23 that is "0010", giving 2,
            // Even.
            myString = myString.Substring(myString.Length - 8, 4);

            string binaryString = "0000" + myString;

            int pow = 1;
            int sum = 0;

            for (int i = binaryString.Length - 1; i >= 0; i--)
            {
                byte val = Convert.ToByte(binaryString[i].ToString());

                sum += val * pow;
                pow *= 2;
            }

            return (AddressStructureType)sum;
        }
        //-----------------------------------------------------------------------------
        private void ConvertBitVectorString(ref string bitVectorString)
        {
            // Keeps only the text between the first '{' and the next '}'. A string without them is
            // left unchanged.
            int start = bitVectorString.IndexOf('{');

            if (start >= 0)
            {
                start += 1;
                int end = bitVectorString.IndexOf('}', start);
                if (end >= 0)
                {
                    bitVectorString = bitVectorString.Substring(start, end - start);
                }
            }
        }

    } // Class HouseNumberBlobReader
} // Namespace AddressQuery
