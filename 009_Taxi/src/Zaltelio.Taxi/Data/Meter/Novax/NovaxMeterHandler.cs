/*
 * Parses the byte stream from an external meter and turns its framed messages into
 * ExternalMeterCommand notifications. Each HandleMeter call reads the waiting bytes and feeds them
 * one at a time through a state machine. The state machine collects the payload between STX and
 * ETX, un-escapes DLE-prefixed control bytes and checks an XOR LRC. It then maps trip-start,
 * trip-end and success/failure replies to commands. A trip event is ACKed and answered with a
 * fixed response frame, which is resent on a 100 ms tick timer until the meter ACKs it or the
 * retry count runs out; while idle, an XON byte is sent every couple of seconds. All parser and
 * timer state lives in instance fields, so a partial frame carries over from one call to the next.
 */
using System;
using System.IO;
using System.Text;

namespace Zaltelio.Taxi.Data.Meter.Novax
{
    public class NovaxMeterHandler : ExternalMeterHandler
    {
        /// <summary>
        /// The LRC accumulator restarts from this value at every STX, so the check byte equals the
        /// XOR of all stored payload bytes plus any DLE and the ETX.
        /// </summary>
        private const byte LrcStartValue = 0;
        private const byte KStx = 2;
        private const byte KEtx = 3;
        private const byte KDle = 16;
        private const byte KXOn = 17;
        private const byte KXOff = 19;
        /// <summary>
        /// A frame with more payload bytes than this is abandoned and the parser goes back to
        /// waiting for STX.
        /// </summary>
        private const int KMaxMessageLength = 99;

        /// <summary>
        /// Starts at its default, WaitForSOH (0), which is handled exactly like WaitForSTX.
        /// </summary>
        private ReceiveState iReceiveState;
        private int iReceiveCount;
        private byte iF1LrcCalc;
        /// <summary>
        /// iF1LrcCalc2 and iF1LrcCalc3 serve as the current tick and the last-XON tick for the idle
        /// timer; 0 in iF1LrcCalc2 means no baseline has been taken yet.
        /// </summary>
        private byte iF1LrcCalc2;
        private byte iF1LrcCalc3;
        /// <summary>
        /// Number of event-response resends still due: set to 2 after a trip event, cleared by ACK,
        /// raised by NAK while nonzero, and lowered on each timed resend.
        /// </summary>
        private byte iF1PktIndex;
        /// <summary>
        /// iF1PktId and iF1LrcPosition hold the current tick and the last-resend tick while resends
        /// are pending; an iF1PktId of 0 means no baseline yet.
        /// </summary>
        private byte iF1PktId;
        private byte iF1LrcPosition;
        private uint iNewMsec;
        /// <summary>
        /// Port read buffer only; the payload is collected separately in iProcessData.
        /// </summary>
        private byte[] iBuffer = new byte[100];
        /// <summary>
        /// Payload of the frame in progress, one char per byte, without STX, ETX or DLE bytes.
        /// </summary>
        private string iProcessData = string.Empty;

        public NovaxMeterHandler()
        {
        }

        protected override void HandleMeter()
        {
            // One command object serves whichever message completes first. The method returns
            // right after forwarding it, so any later bytes from this read are not parsed.
            ExternalMeterCommand command = new ExternalMeterCommand(false);
            int count = MeterPortRead(iBuffer);
            for (int index = 0; index < count; index++)
            {
                byte value = iBuffer[index];
                switch (iReceiveState)
                {
                    case ReceiveState.WaitForSOH:
                    case ReceiveState.WaitForSTX:
                        switch ((CharValue)value)
                        {
                            case CharValue.STX:
                                // Starting a frame resets the count, the payload and the LRC.
                                iReceiveCount = 0;
                                iProcessData = string.Empty;
                                iF1LrcCalc = LrcStartValue;
                                iReceiveState = ReceiveState.WaitForMessageData;
                                break;
                            // An ACK from the meter stops any pending resends; a NAK adds one more
                            // resend, but only while resends are still pending.
                            case CharValue.ACK:
                                iF1PktIndex = 0;
                                break;
                            case CharValue.NAK:
                                if (iF1PktIndex != 0)
                                {
                                    iF1PktIndex++;
                                }
                                break;
                        }
                        break;

                    case ReceiveState.WaitForMessageData:
                        switch (value)
                        {
                            // Bare XON/XOFF flow-control bytes are skipped and stay out of the
                            // LRC; they reach the payload only when escaped by DLE.
                            case KXOn:
                            case KXOff:
                                break;
                            // A repeated STX restarts the frame and discards what was gathered.
                            case KStx:
                                iReceiveCount = 0;
                                iProcessData = string.Empty;
                                iF1LrcCalc = LrcStartValue;
                                break;
                            // ETX and DLE are both folded into the LRC even though neither is
                            // stored.
                            case KEtx:
                                iF1LrcCalc ^= value;
                                iReceiveState = ReceiveState.WaitForLrcByte;
                                break;
                            case KDle:
                                iF1LrcCalc ^= value;
                                iReceiveState = ReceiveState.WaitForControlByte;
                                break;
                            default:
                                if (iReceiveCount < KMaxMessageLength)
                                {
                                    iProcessData += (char)value;
                                    iReceiveCount++;
                                    iF1LrcCalc ^= value;
                                }
                                else
                                {
                                    iReceiveState = ReceiveState.WaitForSTX;
                                }
                                break;
                        }
                        break;

                    // After a DLE only one of the five control bytes is accepted, and it is stored
                    // as data; any other byte aborts the frame.
                    case ReceiveState.WaitForControlByte:
                        switch (value)
                        {
                            case KStx:
                            case KEtx:
                            case KDle:
                            case KXOn:
                            case KXOff:
                                if (iReceiveCount < KMaxMessageLength)
                                {
                                    iProcessData += (char)value;
                                    iReceiveCount++;
                                    iF1LrcCalc ^= value;
                                    iReceiveState = ReceiveState.WaitForMessageData;
                                }
                                else
                                {
                                    iReceiveState = ReceiveState.WaitForSTX;
                                }
                                break;
                            default:
                                iReceiveState = ReceiveState.WaitForSTX;
                                break;
                        }
                        break;

                    case ReceiveState.WaitForLrcByte:
                        // The state goes back to WaitForSTX before the check, so a frame that
                        // fails the LRC or is not recognised is simply dropped.
                        iReceiveState = ReceiveState.WaitForSTX;
                        if (iF1LrcCalc == value)
                        {
                            // A 'B' frame with event byte 2 reports a hire and one with 3 reports
                            // a trip end; other event values match nothing below and are ignored.
                            if (iProcessData[0] == 'B')
                            {
                                byte eventType = (byte)iProcessData[1];
                                if (eventType == 2 || eventType == 3)
                                {
                                    if (eventType == 2)
                                    {
                                        command.Id = ExternalMeterCommands.Hired;
                                        command.Fare.SetFare(0u);
                                        command.Fare.SetExtras(0u);
                                        command.Fare.SetDistance(0u);
                                    }
                                    else
                                    {
                                        command.Id = ExternalMeterCommands.EndTrip;
                                        uint fare = 0u;
                                        uint extras = 0u;
                                        // ExtractValues returns the fare with the extras already
                                        // added in.
                                        ExtractValues(out fare, out extras);
                                        command.Fare.SetFare(fare);
                                        command.Fare.SetExtras(extras);
                                        command.Fare.SetDistance(0u);
                                    }
                                    // The meter is ACKed and sent the event response, and two
                                    // further resends are scheduled before the command is
                                    // forwarded.
                                    SendAck();
                                    NovaxSendEventResponse();
                                    iF1PktIndex = 2;
                                    ReceivedMeterCommand(command);
                                    return;
                                }
                            }
                            // A '1' frame is a reply: 'Y' in the second byte maps to Failed, and
                            // anything else maps to Success.
                            if (iProcessData[0] == '1')
                            {
                                if (iProcessData[1] == 'Y')
                                {
                                    command.Id = ExternalMeterCommands.Failed;
                                }
                                else
                                {
                                    command.Id = ExternalMeterCommands.Success;
                                }
                                SendAck();
                                ReceivedMeterCommand(command);
                                return;
                            }
                        }
                        else
                        {
                            // An LRC mismatch is answered with NAK and the frame is discarded.
                            SendNak();
                        }
                        break;
                }
            }

            // The timers run once per call, after the bytes are handled. A tick is TickCount / 100
            // mod 200 plus 1, which gives 1..200 in 100 ms steps and wraps every 20 s.
            if (iF1PktIndex != 0)
            {
                // Clearing the idle baseline makes the XON timer start over once the resends
                // finish.
                iF1LrcCalc2 = 0;
                // The first pass after a trip event only records the baseline tick.
                if (iF1PktId == 0)
                {
                    iNewMsec = (uint)Environment.TickCount;
                    iF1PktId = (byte)(iNewMsec / 100u % 200u + 1u);
                    iF1LrcPosition = iF1PktId;
                    return;
                }
                iNewMsec = (uint)Environment.TickCount;
                iF1PktId = (byte)(iNewMsec / 100u % 200u + 1u);
                byte elapsed = 0;
                if (iF1PktId >= iF1LrcPosition)
                {
                    elapsed = (byte)(iF1PktId - iF1LrcPosition);
                }
                else
                {
                    // Wrap-around case: a previous tick of 195 and a current tick of 5 give 5 +
                    // (200 - 195) = 10.
                    elapsed = (byte)(iF1PktId + (200 - iF1LrcPosition));
                }
                // More than 10 ticks (over 1 s) since the last send triggers a resend; with no
                // ACK, iF1PktIndex reaches 0 after two resends.
                if (elapsed > 10)
                {
                    NovaxSendEventResponse();
                    iF1PktIndex--;
                    iF1LrcPosition = iF1PktId;
                }
            }
            else
            {
                // While idle, the resend baseline is dropped so the next trip event starts fresh.
                iF1PktId = 0;
                iF1LrcPosition = 0;
                if (iF1LrcCalc2 == 0)
                {
                    iNewMsec = (uint)Environment.TickCount;
                    iF1LrcCalc2 = (byte)(iNewMsec / 100u % 200u + 1u);
                    iF1LrcCalc3 = iF1LrcCalc2;
                    return;
                }
                iNewMsec = (uint)Environment.TickCount;
                iF1LrcCalc2 = (byte)(iNewMsec / 100u % 200u + 1u);
                byte elapsed = 0;
                if (iF1LrcCalc2 >= iF1LrcCalc3)
                {
                    elapsed = (byte)(iF1LrcCalc2 - iF1LrcCalc3);
                }
                else
                {
                    elapsed = (byte)(iF1LrcCalc2 + (200 - iF1LrcCalc3));
                }
                // More than 20 idle ticks (over 2 s) since the last XON sends another one.
                if (elapsed > 20)
                {
                    SendAsciiXOn();
                    iF1LrcCalc3 = iF1LrcCalc2;
                }
            }
        }

        /// <summary>
        /// Converts packed BCD to an integer, high nibble first, using at most the first 4 bytes;
        /// for example { 0x01, 0x23, 0x45 } gives 12345.
        /// </summary>
        private ulong BcdToUnsignedLong(byte[] aBcd)
        {
            ulong result = 0ul;
            for (int index = 0; index < aBcd.Length && index < 4; index++)
            {
                result = result * 10ul + (ulong)(aBcd[index] / 16);
                result = result * 10ul + (ulong)(aBcd[index] % 16);
            }
            return result;
        }

        /// <summary>
        /// The fare is 3 BCD bytes at payload offset 12 and the extras are 2 bytes at offset 15.
        /// Code page 28591 (ISO-8859-1) maps each char 0–255 back to the same byte value. Example:
        /// fare bytes 00 12 50 give 1250 and extras 01 00 give 100, so aFare is 1350 and aExtras is
        /// 100.
        /// </summary>
        private void ExtractValues(out uint aFare, out uint aExtras)
        {
            string fareText = iProcessData.Substring(12, 3);
            byte[] fareBytes = Encoding.GetEncoding(28591).GetBytes(fareText);
            ulong fare = BcdToUnsignedLong(fareBytes);
            string extrasText = iProcessData.Substring(15, 2);
            byte[] extrasBytes = Encoding.GetEncoding(28591).GetBytes(extrasText);
            ulong extras = BcdToUnsignedLong(extrasBytes);
            aFare = (uint)(fare + extras);
            aExtras = (uint)extras;
        }

        /// <summary>
        /// Builds the frame STX 'B' '0' '0' ETX, followed by its check byte.
        /// </summary>
        private void NovaxSendEventResponse()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(KStx);
                    writer.Write((byte)'B');
                    writer.Write((byte)'0');
                    writer.Write((byte)'0');
                    writer.Write(KEtx);
                    // 65 (0x41) is 'B' ^ '0' ^ '0' ^ ETX = 0x42 ^ 0x03, the same XOR check the
                    // receive side computes.
                    writer.Write((byte)65);
                    byte[] message = stream.ToArray();
                    MeterPortWrite(message);
                }
            }
        }

        /// <summary>
        /// Sends one raw XON byte with no framing.
        /// </summary>
        private void SendAsciiXOn()
        {
            byte[] message = new byte[1];
            message[0] = KXOn;
            MeterPortWrite(message);
        }

        private enum ReceiveState
        {
            WaitForSOH = 0,
            WaitForSTX = 1,
            WaitForPacketHeader = 2,
            WaitForControlByte = 3,
            WaitForLrcByte = 4,
            WaitForMessageData = 5,
        }
    }
}
