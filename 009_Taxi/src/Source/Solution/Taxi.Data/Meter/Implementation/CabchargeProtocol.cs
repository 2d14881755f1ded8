using System;
using System.Collections.Generic;

namespace Zaltelio.Taxi.Data.Meter.Implementation
{
	/// <summary>
	/// Cabcharge protocol control characters.
	/// </summary>
	class CabchargeProtocol
	{
    protected const Byte STX = 0x02;
    protected const Byte ETX = 0x03;
    protected const Byte ACK = 0x06;
    protected const Byte DLE = 0x10;
    protected const Byte NAK = 0x15;
    protected const Byte XON = 0x11;
    protected const Byte XOFF = 0x13;
 	}

  /// <summary>
  /// A frame is STX, command, DLE-stuffed data, ETX, then an LRC. The LRC XORs every byte after STX
  /// up to and including ETX.
  /// </summary>
  class CabchargeMessage : CabchargeProtocol
  {
    private List<Byte> iFrame;
    private Byte iLrc;

    /// <summary>
    /// Initialise with command
    /// </summary>
    public CabchargeMessage(char aCommand)
    {
      // STX is added directly, which leaves it out of the LRC.
      iFrame = new List<Byte>() { STX };
      iLrc = 0x00;

      Add((Byte)aCommand);
    }

    #region Add methods

    /// <summary>
    /// Add a byte to the message.
    /// </summary>
    /// <param name="aByte">Byte to add.</param>
    public void Add(Byte aByte)
    {
      // STX, ETX and DLE in data get a DLE prefix, and both bytes go into the LRC.
      if ((aByte == STX) || (aByte == ETX) || (aByte == DLE))
      {
        AddRawByte(DLE);
      }
      AddRawByte(aByte); 
    }

    /// <summary>
    /// Add a word to the message.
    /// </summary>
    /// <param name="aValue">Value to add.</param>
    public void Add(UInt16 aValue)
    {
      // Big-endian: 0x1234 is sent as 12, then 34.
      Add((Byte)(aValue >> 8));
      Add((Byte)aValue);
    }

    /// <summary>
    /// Add a character to the message.
    /// </summary>
    /// <param name="aChar">Character to add.</param>
    public void Add(char aChar)
    {
      // Only the low byte of the character is sent.
      Add((Byte)aChar);
		}

		/// <summary>
		/// Add a string to the message.
		/// </summary>
		/// <param name="aText">String to add.</param>
    public void Add(string aText)
    {
      foreach (char c in aText)
      {
        Add(c);
      }
    }

		/// <summary>
		/// Add BCD coded value.
		/// </summary>
		/// <param name="aValue">Value.</param>
		/// <param name="aBytes">The number of bytes to use.</param>
		public void AddBcd(uint aValue, int aBytes)
		{
			// Most significant byte first: AddBcd(1234, 3) gives 00 12 34, and AddBcd(12345, 2)
			// gives 23 45, losing the top digit. Digit pairs 02, 03 and 10 are stuffed like any
			// data.
			if (aBytes > 1)
			{
				AddBcd(aValue / 100, aBytes - 1);
			}

			uint lByte1 = (aValue % 100) / 10;
			uint lByte2 = aValue % 10;

			Add((Byte)((lByte1 << 4)| lByte2));
    }
    #endregion Add methods

		/// <summary>
		/// Complete the message from field collected so far.
		/// </summary>
		public Byte[] GetFrame()
		{
			// Call once per message, since each call appends another ETX and LRC.
			AddRawByte(ETX);
			iFrame.Add(iLrc);

      return iFrame.ToArray();
		}

		#region Private methods
		/// <summary>
		/// Add a byte to the message.
		/// </summary>
		/// <param name="aByte">Byte to add.</param>
		private void AddRawByte(Byte aByte)
		{
			iFrame.Add(aByte);
			iLrc ^= aByte;
    }
    #endregion Private methods
  }
}
