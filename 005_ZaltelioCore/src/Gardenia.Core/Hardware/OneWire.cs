/*
 * Talks to a 1-Wire device, and to a PIC controller reached over the same link, through a
 * subclass's Transaction. Each public method takes one lock, and the private PicTransaction
 * helpers rely on it being held. A PIC command is a fixed preamble plus a command byte. The stored
 * PIC version, zero until ReadPicVersion succeeds, decides whether reads check a checksum and
 * whether writes append one.
 */
using System;

using Zaltelio.Debug;

namespace Zaltelio.Devices
{
	public abstract class OneWire
	{
		private const int KAttempts = 10;
		private const int KScratchpadSize = 8;
		private const byte KReadRom = 0x33;
		private const byte KMatchRom = 0x55;
		private const byte KSkipRom = 0xcc;
		private const byte KReadMemory = 0xf0;
		private const byte KWriteScratchpad = 0x0f;
		private const byte KReadScratchpad = 0xaa;
		private const byte KCopyScratchpad = 0x55;
		
		private static readonly byte[] KPicCommandPreamble = { 0x55, 0x56, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77 };
		
		private byte iPicVersion;
		private byte iOutputs;
		
		/// <summary>
		/// Writes aOutBuffer, reads into aInBuffer and reports success; every caller in this class
		/// passes a delay of 0.
		/// </summary>
		protected abstract bool Transaction(byte[] aOutBuffer, byte[] aInBuffer, uint aDelayBetweenWriteAndRead);
		
		private object iLock = new object();
		
		/// <summary>
		/// Reads the 8 ROM bytes, trying up to ten times. The first byte read becomes the most
		/// significant. A CRC-8 run over all eight bytes, including the trailing CRC byte, comes to
		/// 0 only when they are intact.
		/// </summary>
		public virtual bool GetRomRegistrationNumber(ref ulong aRomValue)
		{
			lock (iLock)
			{
				byte[] inBuffer = new byte[KScratchpadSize];
				byte[] outBuffer = new byte[] { KReadRom };
				
				for (int attempt = 0; attempt < KAttempts; ++attempt)
				{
					if (Transaction(outBuffer, inBuffer, 0))
					{
						byte calculatedCrc = 0;
						ulong romValue = 0;
						
						for (int i = 0; i < inBuffer.Length; ++i)
						{
							calculatedCrc = CalculateCrc8(calculatedCrc, inBuffer[i]);
							romValue = (romValue << 8) | inBuffer[i];
						}
						
						if (calculatedCrc == 0)
						{
							aRomValue = romValue;
							return true;
						}
					}
				}
				
				return false;
			}
		}
		
		public byte[] ReadMemory(byte aAddress, int aLength)
		{
			lock (iLock)
			{
				byte[] inBuffer = new byte[aLength];
				byte[] outBuffer = new byte[] { KSkipRom, KReadMemory, aAddress, 0 };
				
				for (int attempt = 0; attempt < KAttempts; ++attempt)
				{
					if (Transaction(outBuffer, inBuffer, 0))
					{
						return inBuffer;
					}
				}
				
				return null;
			}
		}
		
		public bool ReadPicVersion(ref byte aVersion)
		{
			lock (iLock)
			{
				bool ret = PicTransaction(0x03, KAttempts, ref iPicVersion);
				aVersion = iPicVersion;
				return ret;
			}
		}
		
		public bool ReadInputs(ref byte aInputs)
		{
			lock (iLock)
			{
				return PicTransaction(0x02, 1, ref aInputs);
			}
		}
		
		public bool WriteOutput(byte aOutput, bool aSet)
		{
			lock (iLock)
			{
				if (aSet)
				{
					// iOutputs holds the whole output mask, so each write sends every bit: with
					// 0x01 already set, WriteOutput(0x04, true) sends 0x05.
					iOutputs |= aOutput;
				}
				else
				{
					iOutputs &= (byte)~aOutput;
				}
				
				return PicTransaction(0x00, iOutputs, KAttempts);
			}
		}
		
		public bool ModemInit(byte aOutputs)
		{
			lock (iLock)
			{
				return PicTransaction(0x04, aOutputs, KAttempts);
			}
		}
		
		public bool ModemPowerOn()
		{
			lock (iLock)
			{
				return PicTransaction(0x01, 50, KAttempts);
			}
		}
		
		/// <summary>
		/// The first completed transaction ends the loop. From version 3 on, the second reply byte
		/// must equal command XOR result, e.g. command 0x02 with result 0x5A needs 0x58. A mismatch
		/// returns false without retrying.
		/// </summary>
		private bool PicTransaction(byte aReadCommand, int aAttempts, ref byte aResult)
		{
			byte[] inBuffer = new byte[2];
			byte[] outBuffer = new byte[KPicCommandPreamble.Length + 1];
			Buffer.BlockCopy(KPicCommandPreamble, 0, outBuffer, 0, KPicCommandPreamble.Length);
			outBuffer[KPicCommandPreamble.Length] = aReadCommand;
			
			for (int attempt = 0; attempt < aAttempts; ++attempt)
			{
				if (Transaction(outBuffer, inBuffer, 0))
				{
					aResult = inBuffer[0];
					
					byte checksum = (byte)(aReadCommand ^ aResult);
					
					return iPicVersion < 3 || inBuffer[1] == checksum;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Version 3 or later appends command XOR argument; for example, command 0x04 with argument
		/// 0x03 adds 0x07. The reply is not inspected.
		/// </summary>
		private bool PicTransaction(byte aWriteCommand, byte aArg, int aAttempts)
		{
			int argSize = (iPicVersion < 3) ? 2 : 3;
			byte[] inBuffer = new byte[2];
			byte[] outBuffer = new byte[KPicCommandPreamble.Length + argSize];
			Buffer.BlockCopy(KPicCommandPreamble, 0, outBuffer, 0, KPicCommandPreamble.Length);
			outBuffer[KPicCommandPreamble.Length] = aWriteCommand;
			outBuffer[KPicCommandPreamble.Length + 1] = aArg;
			if (argSize > 2)
			{
				outBuffer[KPicCommandPreamble.Length + 2] = (byte)(aWriteCommand ^ aArg);
			}
			
			for (int attempt = 0; attempt < aAttempts; ++attempt)
			{
				if (Transaction(outBuffer, inBuffer, 0))
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Folds one byte into a bitwise, LSB-first CRC-8. After the data is XORed in, each of the
		/// 8 right shifts XORs in 0x8c when the bit shifted out was 1.
		/// </summary>
		private static byte CalculateCrc8(byte aCrc, byte aData)
		{
			aCrc ^= aData;
			
			for (int i = 0; i < 8; ++i)
			{
				bool lsb = ((aCrc & 0x01) != 0);
				aCrc >>= 1;
				
				if (lsb)
				{
					aCrc ^= 0x8c;
				}
			}
			
			return aCrc;
		}
	}
}
