/*
 * Receives parameter programming lines over a serial port on a background thread and answers them
 * with framed, CRC-checked replies. Start launches the thread. The thread pauses a cradle modem or
 * external meter sharing the port, reserves the port and feeds every received byte into a
 * five-state receiver. A frame is STX, SOH, payload, ETX and a two-byte CRC-16 taken over
 * everything from STX to ETX; a matching CRC passes the decoded payload to the base class, and a
 * mismatch sends NAK. When the read loop stops, the port is released, the paused services restart
 * and failure is reported unless programming completed.
 */
using System;

using System.Threading;
using Zaltelio.Core.Ports;
using Zaltelio.Comms.Cradle;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using Zaltelio.Core.Protocol;

namespace Zaltelio.Taxi.Data.Parameters
{
	public class SerialProgrammer : Programmer
	{
		/// <summary>
		/// Receiver states in frame order; a completed or rejected frame returns to WaitingSTX,
		/// while a stray STX restarts the frame at WaitingSOH.
		/// </summary>
		private enum State { WaitingSTX, WaitingSOH, WaitingMessageData, WaitingCrcHiByte, WaitingCrcLoByte }
		const byte Soh = 0x01;
		const byte Stx = 0x02;
		const byte Etx = 0x03;
        const byte Eot = 0x04;
        const byte Eod = 0xed;
        const byte Dle = 0xef;

		const int MaxProgramLineLength = 100;

		string iComPort;
		int iBaudRate;
		Thread iProgramThread;
		MySerialPort iSerialPort;
		State iRxState;
		ushort iRxCount;
		/// <summary>
		/// One byte longer than the line limit, and replaced with a fresh buffer for every byte
		/// seen while waiting for STX.
		/// </summary>
		byte[] iRxData = new Byte[MaxProgramLineLength + 1];
		ushort iCrcCalc;
		ushort iCrcRecv;
		/// <summary>
		/// Set when the Eod byte appears in the current payload; only then does a later EOT finish
		/// programming.
		/// </summary>
		bool iEndOfData;

		public SerialProgrammer(string aComPort, int aBaudRate)
		{
			iComPort = aComPort;
			iBaudRate = aBaudRate;
		}

		private void HandleByteRead(byte aByte)
		{
			// A payload that reaches the line limit is abandoned with NAK. Because the state is
			// now WaitingSTX, the current byte is then tested as the start of a new frame and the
			// count resets.
			if (iRxCount >= MaxProgramLineLength)
			{
				iRxState = State.WaitingSTX;
				SendNAK();
			}
			switch (iRxState)
			{
				case State.WaitingSTX: HandleByteRead_WaitingSTX(aByte); break;
				case State.WaitingSOH: HandleByteRead_WaitingSOH(aByte); break;
				case State.WaitingMessageData: HandleByteRead_WaitingMessageData(aByte); break;
				case State.WaitingCrcHiByte: HandleByteRead_WaitingCrcHiByte(aByte); break;
				case State.WaitingCrcLoByte: HandleByteRead_WaitingCrcLoByte(aByte); break;
			}
		}

		private void HandleByteRead_WaitingSTX(byte aByte)
		{
			// Every byte seen here resets the count, flag and buffer, so bytes between frames are
			// discarded and each non-STX byte is answered with NAK.
			iRxCount = 0;
			iEndOfData = false;
			iRxData = new Byte[MaxProgramLineLength + 1];
			switch (aByte)
			{
				case Stx:
					iRxState = State.WaitingSOH;
					// The CRC starts from zero and includes the STX byte itself.
					iCrcCalc = CRC.CalculateCrc16(0, aByte);
					break;
				default:
					SendNAK();
					break;
			}
		}

		private void HandleByteRead_WaitingSOH(byte aByte)
		{
			switch (aByte)
			{
				case Soh:
					iCrcCalc = CRC.CalculateCrc16(iCrcCalc, aByte);
					iRxState = State.WaitingMessageData;
					break;
				// Any of these letters after STX drops the frame silently, with no NAK.
				case (byte)'C':
				case (byte)'L':
				case (byte)'M':
				case (byte)'P':
				case (byte)'S':
				case (byte)'Z':
					iRxState = State.WaitingSTX;
					break;
				// A repeated STX restarts the CRC and keeps waiting for SOH.
				case Stx:
					iRxState = State.WaitingSOH;
					iCrcCalc = CRC.CalculateCrc16(0, aByte);
					break;
				default:
					iRxState = State.WaitingSTX;
					break;
			}

		}

		private void HandleByteRead_WaitingMessageData(byte aByte)
		{
			// The byte enters the CRC before its type is checked, so ETX is included in the
			// checked range; an STX then restarts the CRC from zero.
			iCrcCalc = CRC.CalculateCrc16(iCrcCalc, aByte);
			switch (aByte)
			{
				case Stx:
					iRxState = State.WaitingSOH;
					iCrcCalc = CRC.CalculateCrc16(0, aByte);
					break;
				case Soh:
					iRxState = State.WaitingSTX;
					break;
				case Etx:
					iRxState = State.WaitingCrcHiByte;
					break;
				// EOT carries no CRC. Programming finishes only if the Eod byte arrived earlier in
				// this same frame; otherwise reception simply resumes.
				case Eot:
					iRxState = State.WaitingSTX;
					if (iEndOfData)
						FinishedProgramming();
					break;
				case Eod:
					iEndOfData = true;
					iRxData[iRxCount] = aByte;
					iRxCount++;
					break;
				default:
					iRxData[iRxCount] = aByte;
					iRxCount++;
					break;
			}
		}

		private void HandleByteRead_WaitingCrcHiByte(byte aByte)
		{
			iRxState = State.WaitingCrcLoByte;
			// The high byte comes first, e.g. bytes 0x12 then 0x34 give 0x1234.
			iCrcRecv = (ushort)(aByte << 8);
		}

		private void HandleByteRead_WaitingCrcLoByte(byte aByte)
		{
			iCrcRecv |= aByte;
			if (iCrcCalc == iCrcRecv)
			{
				// Only the payload is decoded, without STX, SOH or ETX, using the inherited
				// Encoding.
				string str = Encoding.GetString(iRxData, 0, iRxCount);
				HandleProgramStringReceived(str);
			}
			else
			{
				SendNAK();
			}
			iRxState = State.WaitingSTX;
		}

		/// <summary>
		/// Mirrors the receive framing: STX, payload, ETX, then CRC high and low. Payload bytes
		/// equal to STX, ETX, EOT or DLE are preceded by a DLE, and that DLE is counted in the CRC
		/// as well.
		/// </summary>
		private void SendMdtResponse(byte[] aResponse)
		{
			ushort crcCalc = 0;
			uint i = 0;
			
			WriteByteToComPort(Stx);
            crcCalc = CRC.CalculateCrc16(crcCalc, Stx);

            for (; i < aResponse.Length; i++)
            {
                byte b = aResponse[i];
                switch (b)
                {
                    case Stx:
                    case Etx:
                    case Eot:
                    case Dle:
                        WriteByteToComPort(Dle);
                        crcCalc = CRC.CalculateCrc16(crcCalc, Dle);
                        break;
                }
                WriteByteToComPort(b);
                crcCalc = CRC.CalculateCrc16(crcCalc, b);
			}

			WriteByteToComPort(Etx);
			crcCalc = CRC.CalculateCrc16(crcCalc, Etx);

			byte crcHi = (byte)(crcCalc >> 8);
			byte crcLo = (byte)(crcCalc & 0xff);
			WriteByteToComPort(crcHi);
			WriteByteToComPort(crcLo);
		}

		/// <summary>
		/// Each byte is written as its own one-byte array.
		/// </summary>
		private void WriteByteToComPort(byte aByte)
		{
			byte[] bytes = new byte[1];
			bytes[0] = aByte;
			iSerialPort.Write(bytes);
		}

		public override void Start()
		{
			base.Start();
			iProgramThread = new Thread(ProgramThreadProc);
			iProgramThread.Start();
		}

		protected override void SendACK()
		{
			WriteByteToComPort(Ascii.ACK);
		}

		protected override void SendNAK()
		{
			WriteByteToComPort(Ascii.NAK);
		}

        protected override void SendMdtResponse(String aResponse)
		{
			byte[] bytes = Encoding.GetBytes(aResponse);
			SendMdtResponse(bytes);
		}

		private void ProgramThreadProc()
		{
            // Services using the same port are stopped before reserving it.
            if (Device.Current.CradleRadioModemComPort == iComPort)
                CradleController.Stop(false);

            if (Configuration.Current.Meter.ComPort == iComPort)
                TaxiDataSource.Current.StopExternalMeter(true);

            // If reservation returns null, nothing is read, and the code falls through to restart
            // the services and report failure.
            iSerialPort = MySerialPort.Reserve(iComPort, iBaudRate, MaxProgramLineLength, 10, 1000, 0);
			if (iSerialPort != null)
			{
				byte[] buffer = new Byte[MaxProgramLineLength];
				// iStop is inherited from Programmer and ends the loop; each Read fills the buffer
				// and reports how many bytes arrived in length.
				while (!iStop)
				{
                    uint length;
					iSerialPort.Read(buffer, out length);
					for (uint i=0; i < length; i++)
					{
						HandleByteRead(buffer[i]);
					}
				}
				iSerialPort.Release();
				iSerialPort = null;
			}

            // Restart daemons AFTER releasing com port
            if (Device.Current.CradleRadioModemComPort == iComPort)
                CradleController.Start();

            if (Configuration.Current.Meter.ComPort == iComPort)
                TaxiDataSource.Current.StartExternalMeter();

			// Covers both a failed reservation and a loop stopped before FinishedProgramming ran.
			if (!iProgramComplete)
			{
				OnProgramFailed();
			}
		}
	}
}
