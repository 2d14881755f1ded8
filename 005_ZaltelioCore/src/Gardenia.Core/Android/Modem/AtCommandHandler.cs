/*
 * Drives a modem over a serial port with AT commands. Every public operation opens the port afresh
 * through OpenSerialPort, does its work and closes the port again, so no port state is kept
 * between calls. All command overloads funnel into one private method that retries up to four
 * times, and WaitForResponse sorts each received line into an AtCommandResult. Other helpers send
 * the escape sequence, wait for the modem to stop answering, or poll the system's port list.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;

using Zaltelio.Core.Ports;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Devices.Modem
{
	public class AtCommandHandler
	{
		public enum AtCommandResult
		{
			FailedToOpenSerialPort,
			Fail,
			Timeout,
			NoCarrier,
			Success
		}
		
		private const int KDefaultResponseTimeout	= 5000;		// in ms
		private const int KShutdownTimeout			= 15000;	// in ms
		private const int KCommandRetries			= 4;
		private const string KNewLine				= "\r\n";
		
		private string iPort;
		private int iBaudRate;
		private DebugLogger iLogger;
		
		public AtCommandHandler(string aPort, int aBaudRate, DebugLogger aLogger)
		{
			iPort = aPort;
			iBaudRate = aBaudRate;
			iLogger = aLogger;
		}
		
		/// <summary>
		/// Creates its own DebugLogger and opens it at aLogPath.
		/// </summary>
		public AtCommandHandler(string aPort, int aBaudRate, string aLogPath) : this(aPort, aBaudRate, new DebugLogger())
		{
			iLogger.Open(aLogPath);
		}
		
		/// <summary>
		/// Takes effect at the next operation, because each operation opens the port anew.
		/// </summary>
		public void SetPort(string aPort, int aBaudRate)
		{
			iPort = aPort;
			iBaudRate = aBaudRate;
		}
		
		/// <summary>
		/// Writes the optional packet, then keeps the line silent for aGuardTime ms on both sides
		/// of the three plus signs, as the Hayes escape requires. The result reflects only the +++
		/// write, and a port that cannot be opened gives false.
		/// </summary>
		public bool SendEscapeSequence(byte[] aTerminatePacket, int aGuardTime)
		{
			MySerialPort serialPort = OpenSerialPort();
			
			bool ok = false;
			
			if (serialPort != null)
			{
				if (aTerminatePacket != null)
				{
					serialPort.Write(aTerminatePacket);
				}
				
				Thread.Sleep(aGuardTime);
				ok = serialPort.Write(Encoding.ASCII.GetBytes("+++")) == OpSystem.HResult.Success;		// This will write 3 '+' chars
				Thread.Sleep(aGuardTime);
				
				serialPort.Close();
			}
			
			return ok;
		}
		
		/// <summary>
		/// This overload uses a 5000 ms timeout, normal send speed and the 3 s retry delay.
		/// </summary>
		public AtCommandResult SendAtCommandAndWaitForResponse(string aAtCommand, string aExpectedResponse, out string aActualResponse)
		{
			return SendAtCommandAndWaitForResponse(aAtCommand, KDefaultResponseTimeout, aExpectedResponse, out aActualResponse, false, true);
		}
		
		public AtCommandResult SendAtCommandAndWaitForResponse(string aAtCommand, string aExpectedResponse, out string aActualResponse, bool aUseRetryDelay)
		{
			return SendAtCommandAndWaitForResponse(aAtCommand, KDefaultResponseTimeout, aExpectedResponse, out aActualResponse, false, aUseRetryDelay);
		}
		
		public AtCommandResult SendAtCommandAndWaitForResponse(string aAtCommand, int aResponseTimeout, string aExpectedResponse, out string aActualResponse)
		{
			return SendAtCommandAndWaitForResponse(aAtCommand, aResponseTimeout, aExpectedResponse, out aActualResponse, false, true);
		}
		
		public AtCommandResult SendSlowAtCommandAndWaitForResponse(string aAtCommand, string aExpectedResponse, out string aActualResponse)
		{
			return SendAtCommandAndWaitForResponse(aAtCommand, KDefaultResponseTimeout, aExpectedResponse, out aActualResponse, true, true);
		}
		
		/// <summary>
		/// Stops at the first command that does not end in Success; an empty list returns true.
		/// </summary>
		public bool SendAtCommandList(IEnumerable<string> aCommandList)
		{
			string actualResponse;
			
			foreach (string command in aCommandList)
			{
				if (SendAtCommandAndWaitForResponse(command, "OK", out actualResponse) != AtCommandResult.Success)
				{
					return false;
				}
			}
			
			return true;
		}
		
		/// <summary>
		/// Polls every 250 ms for up to 15 s. It succeeds once an AT is written but no OK follows
		/// within 500 ms, so ERROR, NO CARRIER and silence all count. A port that cannot be opened
		/// is taken as success.
		/// </summary>
		public bool WaitForNoResponse()
		{
			iLogger.Log("WaitForNoResponse");
			
			int timeStarted = Environment.TickCount;
			
			MySerialPort serialPort = OpenSerialPort();
			
			if (serialPort == null)
			{
				return true;
			}
			
			bool ok = false;
			
			while (Environment.TickCount - timeStarted < KShutdownTimeout && !ok)
			{
				Thread.Sleep(250);
				
				string actualResponse;
				
				if (SendAtCommand(serialPort, "AT", false) && WaitForResponse(serialPort, 500, "OK", out actualResponse) != AtCommandResult.Success)
				{
					ok = true;
				}
			}
			
			serialPort.Close();
			
			return ok;
		}
		
		public bool WaitForPortToNotExist()
		{
			// Make timeout this long as powering off can sometimes take a while
			return WaitForPort(false, KShutdownTimeout);
		}
		
		public bool WaitForPort(bool aToExist, int aTimeout)
		{
			int timeStarted = Environment.TickCount;
			
			bool found = false;
			
			string portToCheck = iPort;
			
			// Names that begin with a backslash before $device lose that first character so they
			// can match the system list. A timeout of zero or less never checks the list and
			// returns false.
			if (portToCheck.StartsWith(@"\$device"))
			{
				portToCheck = portToCheck.Substring(1);
			}
			
			while (Environment.TickCount - timeStarted < aTimeout && !found)
			{
				string[] serialPorts = OpSystem.Current.GetSerialPortNames();
				
				bool exists = Array.IndexOf<string>(serialPorts, portToCheck) >= 0;
				
				if (exists == aToExist)
				{
					found = true;
				}
				
				Thread.Sleep(250);
			}
			
			return found;
		}
		
		/// <summary>
		/// If the port will not open, it is closed and null is returned. On success, RTS and DTR
		/// are both set to 1.
		/// </summary>
		private MySerialPort OpenSerialPort()
		{
			MySerialPort serialPort = MySerialPort.Create(iPort);
			
			if (!serialPort.Open(iBaudRate, 0, -1))
			{
				serialPort.Close();
				return null;
			}
			
			serialPort.SetRts(1);
			serialPort.SetDtr(1);
			
			return serialPort;
		}
		
		private AtCommandResult SendAtCommandAndWaitForResponse(string aAtCommand, int aResponseTimeout, string aExpectedResponse, out string aActualResponse, bool aSendSlowly, bool aUseRetryDelay)
		{
			aActualResponse = string.Empty;
			
			MySerialPort serialPort = OpenSerialPort();
			
			if (serialPort == null)
			{
				return AtCommandResult.FailedToOpenSerialPort;
			}
			
			Thread.Sleep(50);
			
			AtCommandResult ret = AtCommandResult.Fail;
			
			bool retryDelay = false;

			// Makes at most four attempts and stops at Success. The 3 s pause before a retry is
			// skipped after a Timeout, which has already waited, and when aUseRetryDelay is false.
			// A failed write changes neither ret nor the delay flag. For example, ERROR followed
			// by OK returns Success after one 3 s pause.
			for (int i = 0; i < KCommandRetries && ret != AtCommandResult.Success; ++i)
			{
				if (retryDelay)
				{
					// Give it a bit of time before we retry
					Thread.Sleep(3000);
				}
				
				if (SendAtCommand(serialPort, aAtCommand, aSendSlowly))
				{
					ret = WaitForResponse(serialPort, aResponseTimeout, aExpectedResponse, out aActualResponse);
					retryDelay = aUseRetryDelay && ret != AtCommandResult.Timeout;
				}
			}
			
			serialPort.Close();
			
			return ret;
		}
		
		private bool SendAtCommand(MySerialPort aSerialPort, string aCommand, bool aSendSlowly)
		{
			iLogger.Log("TX: " + aCommand);
			
			if (!aCommand.EndsWith(KNewLine))
			{
				aCommand += KNewLine;
			}
			
			byte[] asciiCommand = Encoding.ASCII.GetBytes(aCommand);
			
			// Slow mode writes one byte at a time with a 10 ms gap and gives up on any non-zero
			// write result.
			if (aSendSlowly)
			{
				foreach (byte character in asciiCommand)
				{
					byte[] buffer = { character };
					
					if (aSerialPort.Write(buffer) != 0)
					{
						return false;
					}
					
					// Give the modem a chance to send the data before we attempt to write again
					Thread.Sleep(10);
				}
				
				return true;
			}
			else
			{
				return aSerialPort.Write(asciiCommand) == OpSystem.HResult.Success;
			}
		}
		
		private AtCommandResult WaitForResponse(MySerialPort aSerialPort, int aResponseTimeout, string aExpectedResponse, out string aActualResponse)
		{
			int timeStarted = Environment.TickCount;
			
			string inputLine = string.Empty;
			string lastValidResponse = string.Empty;
			
			byte[] buffer = new byte[128];
			aActualResponse = string.Empty;
			
			while (Environment.TickCount - timeStarted < aResponseTimeout)
			{
				Thread.Sleep(25);
				
				uint length;
				
				if (aSerialPort.Read(buffer, out length) == OpSystem.HResult.Success && length > 0)
				{
					string data = Encoding.ASCII.GetString(buffer, 0, (int)length);
					inputLine += data;
				}
				
				// Replies end in CR LF but lines are split at the CR, so the LF left at the front
				// of the next line is dropped here, at most one per poll.
				if (inputLine.Length > 0 && inputLine[0] == '\n')
				{
					// Make sure all responses except for the first begin in CR LF sequence so we ignore them instead of parsing them
					inputLine = inputLine.Substring(1);
				}
				
				int cr = inputLine.IndexOf("\r");
				
				// Only one line is consumed per 25 ms poll, and any further buffered lines wait
				// for later iterations. Empty lines are skipped.
				if (cr != -1)
				{
					// We have a line
					string line = inputLine.Substring(0, cr);
					
					inputLine = inputLine.Substring(cr + 1);
					
					if (line.Length > 0)
					{
						iLogger.Log("RX: " + line);
						
						switch (line)
						{
							case "OK":
							case "0":
								// The final OK, or its numeric form 0, hands back the last
								// unmatched line seen, e.g. +CSQ: 20,99 followed by OK.
								aActualResponse = lastValidResponse;
								return AtCommandResult.Success;

							case "ERROR":
							case "4":
								return AtCommandResult.Fail;

							case "NO CARRIER":
							case "3":
								return AtCommandResult.NoCarrier;

							default:
								// Any other line is searched for aExpectedResponse, and the text
								// after the match is returned: expected +CSQ: followed by a space,
								// in +CSQ: 20,99, gives 20,99. An empty expected string matches at
								// index 0 and returns the whole line.
								int index = line.IndexOf(aExpectedResponse);
								
								if (index != -1)
								{
									aActualResponse = line.Substring(index + aExpectedResponse.Length);
									return AtCommandResult.Success;
								}
								else
								{
									if (line.StartsWith("+CME ERROR:"))
									{
										// "+CME ERROR:" is a standard for failures in AT commands
										return AtCommandResult.Fail;
									}
								}
								break;
						}

						// Response doesn't match, so ignore it and store it
						lastValidResponse = line;
					}
				}
			}
			
			if (inputLine.Length > 0)
			{
				iLogger.Log("RX: " + inputLine);
			}
			
			return AtCommandResult.Timeout;
		}
	}
}
