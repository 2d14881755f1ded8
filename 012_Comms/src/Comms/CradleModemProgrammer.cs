/*
 * Programs cradle modem firmware from a Motorola S-record image over the modem's serial port.
 * DownloadImage reads the image line by line. It sends each S1 and S9 record through SendLine as a
 * binary message and waits for a one-byte bootloader reply in GetResponse before sending the next
 * record. ModemRequiresProgramming compares the modem's reported version with the version text
 * that ExtractVersion reads from high-address S1 data in the same image. iLastMessage and
 * iLastMessageTime link each send to its reply for logging and timeout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Zaltelio.Debug;

namespace Comms
{
    internal class CradleModemProgrammer
    {
        /// <summary>
        /// Milliseconds that GetResponse waits after iLastMessageTime, measured with
        /// Environment.TickCount.
        /// </summary>
        private const int ResponseTimeout = 2000;
        private const byte BOOTLOADER_PROTOCOL_RESPONSE_OK = 1;
        private const byte BOOTLOADER_PROTOCOL_RESPONSE_CHECKSUM_ERROR = 2;
        private const byte BOOTLOADER_PROTOCOL_RESPONSE_VALIDATION_ERROR = 3;
        private const byte BOOTLOADER_PROTOCOL_RESPONSE_PROTOCOL_ERROR = 4;
        /// <summary>
        /// Lowest image address whose data ExtractVersion reads as version text.
        /// </summary>
        private const UInt16 VersionAddress = 0xFA00;

        private CradleModemComPort iSerialPort;
        private DebugLogger iLogger;
        private String iLastMessage;
        private Int32 iLastMessageTime;

        private enum LineType
        {
            S0,
            S1,
            S9,
            Invalid
        }

        public CradleModemProgrammer(CradleModemComPort aComPort)
        {
            iSerialPort = aComPort;
            iLogger = new DebugLogger();
        }

        //-----------------------------------------------------------------------------
        // Methods added to encapsulate the Bootloader protocol.
        //-----------------------------------------------------------------------------
        public bool DownloadImage(string aImageFilename)
        {
            // Returns true only when the S9 record was sent and answered OK. A malformed line, a
            // non-OK reply, a timeout or any exception ends the run with false.
            bool success = false;
            try
            {
                StreamReader sr = OpenImageFile(aImageFilename);
                if (sr != null)
                {
                    iLogger.Log("CradleModemProgrammer: Started bootloader protocol");

                    while (!sr.EndOfStream)
                    {
                        String line = sr.ReadLine();
                        LineType type = GetLineType(line);
                        // Lines that are neither S1 nor S9 are skipped. The short-circuit calls
                        // GetResponse only after a successful send.
                        if (((type == LineType.S1) || (type == LineType.S9)) &&
                                (!SendLine(type, line) || !GetResponse()))
                        {
                            break;
                        }
                        if (type == LineType.S9)
                        {
                            success = true;
                            break;
                        }
                    }

                    sr.Close();
                    iLogger.Log("CradleModemProgrammer: Ending bootloader protocol");
                }
            }
            catch
            {
                iLogger.Log("CradleModemProgrammer: exception");
            }
            return success;
        }

        public Boolean ModemRequiresProgramming(string aReportedVersionString, string aImageFilename)
        {
            // Returns false only when the image version equals the reported string and contains
            // "Rev". Every other case, including an image with no version text, asks for a
            // download.
            String versionStringInImage = ExtractVersion(aImageFilename);
            if ((versionStringInImage == aReportedVersionString) &&
                (versionStringInImage.IndexOf("Rev") >= 0))
            {
                return false; // Modem firmware correct.
            }
            return true; // Modem firmware needs download.
        }

        private StreamReader OpenImageFile(String aImageFilename)
        {
            try
            {
                return new StreamReader(aImageFilename);
            }
            catch (Exception)
            {
                iLogger.Log("CradleModemProgrammer: cannot open image file");
                return null;
            }
        }

        private bool SendLine(LineType aType, String aLine)
        {
            // Builds type byte, count byte, then count bytes. For example, "S10500001234AB" has
            // count 5, needs length 14, and sends 1,5,0x00,0x00,0x12,0x34,0xAB.
            List<byte> message = new List<byte>();
            bool success = false;

            message.Add(EncodeLineType(aType));

            byte length = 0;
            if (aLine.Length >= 4)
            {
                String hexByte = aLine.Substring(2, 2);
                length = byte.Parse(hexByte, NumberStyles.HexNumber);
                message.Add(length);
            }

            int dataLength = length * 2;
            // A line whose length does not match its count is not sent and returns false, which
            // stops DownloadImage.
            if (aLine.Length == 4 + dataLength)
            {
                for (int i = 4; i < (4 + dataLength); i += 2)
                {
                    String hexByte = aLine.Substring(i, 2);
                    byte value = Byte.Parse(hexByte, NumberStyles.HexNumber);
                    message.Add(value);
                }

                iLastMessage = String.Format("S-Record: Addr {0}", aLine.Substring(4, 4));
                iSerialPort.SendDirect(message.ToArray());
                // The time is taken after SendDirect returns, so the response timeout counts from
                // the end of the send.
                iLastMessageTime = Environment.TickCount;
                success = true;
            }
            return success;
        }

        private bool GetResponse()
        {
            // Polls for one reply byte, sleeping 10 ms between empty reads, until a byte arrives
            // or ResponseTimeout passes since the send. Only the OK code returns true; every other
            // code is logged and returns false.
            bool okay = true;
            bool responseReceived = false;

            while (okay)
            {
                Byte[] responseBytes = new Byte[1];
                int responseLength = iSerialPort.ReadDirect(responseBytes);
                if (responseLength >= 1)
                {
                    switch (responseBytes[0])
                    {
                        case BOOTLOADER_PROTOCOL_RESPONSE_OK:
                            responseReceived = true;
                            break;

                        case BOOTLOADER_PROTOCOL_RESPONSE_CHECKSUM_ERROR:
                            iLogger.Log("Received checksum error in response to {0}", 
                                        iLastMessage);
                            break;

                        case BOOTLOADER_PROTOCOL_RESPONSE_VALIDATION_ERROR:
                            iLogger.Log("Received validation error in response to {0}", 
                                        iLastMessage);
                            break;

                        case BOOTLOADER_PROTOCOL_RESPONSE_PROTOCOL_ERROR:
                            iLogger.Log("Received protocol error in response to {0}", 
                                        iLastMessage);
                            break;

                        default:
                            iLogger.Log("Received unexpected response to {0}", 
                                        iLastMessage);
                            break;
                    }
                    okay = false;
                }
                else
                {
                    Thread.Sleep(10);
                }

                // Timeout
                int currentTime = Environment.TickCount;
                if (currentTime > (iLastMessageTime + ResponseTimeout))
                {
                    iLogger.Log("Bootloader protocol timeout", iLastMessage);
                    okay = false;
                }
            }

            return responseReceived;
        }

        private LineType GetLineType(String aLine)
        {
            // Only S1 and S9 are recognised; S0 and every other record type come back Invalid.
            if (aLine.StartsWith("S1"))
            {
                return LineType.S1;
            }
            if (aLine.StartsWith("S9"))
            {
                return LineType.S9;
            }
            return LineType.Invalid;
        }

        private byte EncodeLineType(LineType aType)
        {
            // First byte of each message: 1 for S1, 9 for S9.
            switch (aType)
            {
                case LineType.S1:
                    return 1;
                case LineType.S9:
                    return 9;
                default:
                    return 0x00;
            }
        }

        private String ExtractVersion(String aImageFilename)
        {
            // Collects S1 data bytes at addresses from VersionAddress upward, across records,
            // until a zero byte. The loop bound leaves out each line's final two hex digits. For
            // example, data 41 42 00 at 0xFA00 gives "AB".
            List<Byte> versionBytes = new List<Byte>();
            Boolean versionBytesFound = false;

            StreamReader sr = OpenImageFile(aImageFilename);
            if (sr != null)
            {
                while ((!sr.EndOfStream) && (!versionBytesFound))
                {
                    String line = sr.ReadLine();
                    LineType type = GetLineType(line);
                    if (type == LineType.S1)
                    {
                        if (line.Length >= 8)
                        {
                            String hexAddress = line.Substring(4, 4);
                            // Address of the line's first data byte. It is incremented per byte,
                            // so bytes below VersionAddress in a record that crosses it are
                            // skipped.
                            UInt16 address = 
                                UInt16.Parse(hexAddress, NumberStyles.HexNumber);
                            for (int i = 8; i < (line.Length - 2); i += 2)
                            {
                                if (address >= VersionAddress)
                                {
                                    hexAddress = line.Substring(i, 2);
                                    Byte value = 
                                        Byte.Parse(hexAddress, NumberStyles.HexNumber);
                                    if (value == 0x00)
                                    {
                                        versionBytesFound = true;
                                        break;
                                    }
                                    versionBytes.Add(value);
                                }
                                address++;
                            }
                        }
                    }
                }
                sr.Close();
            }
            return Encoding.ASCII.GetString(versionBytes.ToArray(), 
                                            0, 
                                            versionBytes.Count);
        }
    }
}
