namespace Zaltelio.Taxi.Data.Meter
{
	//	Special individual character values
	internal enum CharValue : byte
	{
		/// <summary>
		/// ASCII control codes; the byte values must not be changed.
		/// </summary>
		SOH = 0x01,
		STX = 0x02,
		ETX = 0x03,
		EOT = 0x04,
		ACK = 0x06,
		NAK = 0x15
	}

}
