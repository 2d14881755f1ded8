/*
 * Each flag has its own bit, from 0x01 to 0x10, so flags combine; None is 0.
 */
using System;

namespace Zaltelio.Taxi.Data
{
	[Flags]
	public enum UserWarning
	{
		None = 0,
		PowerDisconnected = 0x01,
		NoRadioSignal = 0x02,
		NoDataInAir = 0x04,
		OfflineTransactions = 0x08,
		BtPiaNotConnected = 0x10,
	}
}
