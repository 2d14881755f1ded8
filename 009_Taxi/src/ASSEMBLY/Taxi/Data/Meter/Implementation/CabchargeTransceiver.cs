using System;
using System.Collections.Generic;
using System.Text;
using Zaltelio.Debug;
using Zaltelio.Taxi.Data.Jobs;

namespace Zaltelio.Taxi.Data.Meter.Implementation
{
    internal interface ICabchargeHandler
    {
        void ProcessRxMessage();

        void ProcessRxFailed();

        void Send(byte[] aTxMessage);
    }

    // The IEF Cabcharge protocol specification is "as best guess",
    // but with 'driver wholeprice' protocol it should stick to the following:
    // - KAckTimeout increased from 500ms to 5s.
    // - Unsolicited driver wholeprice RTD sent after job information terminates.
    // - BOS issued after RTD, no requirement for ACKs for this final BOS.
    // - TMR sent at each heartbeat, no requirement for ACK as it is forgotten
    //   by receiver so timeouts trigger an immediate protocol reset.
    // - In finished state (driver wholeprice) will accept a job offer.
    //   Protocol failure trigger 'is busy' state for addition to rank.

    internal class CabchargeTransceiver : CabchargeProtocol
    {
        /// <summary>
        /// Idle waits for a frame start. Normal collects data bytes. Escape takes the next byte
        /// literally. End expects the LRC byte.
        /// </summary>
        private enum State : byte { Idle, Normal, Escape, End };

        public CabchargeTransceiver(ICabchargeHandler aHandler, DebugLogger aLogger)
        {
            iHandler = aHandler;
            iLogger = aLogger;
            // Starting the transmit clock here gives OnIdle a defined return value before anything
            // has been sent.
            iTxTime = Environment.TickCount;
        }

        public bool Receiving { get { return iState != State.Idle; } }

        public byte[] Buffer { get { return iRxBuffer; } }

        public int Length { get { return iRxLength; } }

        /// <summary>
        /// Two decimal digits per byte, most significant first, e.g. 0x12 0x34 gives 1234. Counts
        /// above 4 bytes can overflow int.
        /// </summary>
        public int ReadBcd(int aOffset, int aCount)
        {
            int r = 0;
            for (int i = 0; i < aCount; ++i)
            {
                byte bcd = iRxBuffer[aOffset + i];
                int high = (bcd >> 4) * 10;
                int low = (bcd & 0x0F);
                r = (r * 100 + high) + low;
            }
            return r;
        }

        /// <summary>
        /// Big-endian, e.g. 0x01 0x02 gives 258. More than four bytes shifts the earliest ones out.
        /// </summary>
        public int ReadHex(int aOffset, int aCount)
        {
            int r = 0;
            for (int i = aOffset; i < aOffset + aCount; ++i)
            {
                byte b = iRxBuffer[i];
                r = (r << 8) | b;
            }
            return r;
        }

        public string ReadString(int aOffset, int aCount)
        {
            return Encoding.ASCII.GetString(iRxBuffer, aOffset, aCount);
        }

        /// <summary>
        /// Only queued here. OnIdle transmits one message at a time, in order.
        /// </summary>
        public void Send(CabchargeMessage aMessage)
        {
            iTxQueue.Enqueue(aMessage);
        }

        /// <summary>
        /// In Idle, only start, ACK and NAK bytes matter; everything else is ignored. The LRC is
        /// the XOR of stored data bytes, ETX and any DLE. It is checked against the byte after ETX.
        /// A start byte inside a frame discards the partial frame and starts again.
        /// </summary>
        public void ProcessRxData(byte[] aData, int aLength)
        {
            int i = 0;
            while (i < aLength)
            {
                byte ch = aData[i++];
                if (iState == State.Idle)
                {
                    switch (ch)
                    {
                        case 0x02:
                            BeginRx();
                            iLogger.Log("RX begin");
                            iRxTime = Environment.TickCount;
                            break;
                        case ACK:                        	
                            iLogger.Log("Received ACK");
                            // The specification says that the receiver should not accept
                            // an out-of-sequence ACK, but surely the most common case is
                            // two successful retries...
                            iTxMessage = null;
                            break;
                        case NAK:
                            iLogger.Log("Received NAK");
                            if (iTxMessage != null)
                            {
                                // The specification says that the receiver should not accept
                                // an out-of-sequence NAK, but surely the most common case is
                                // resending because of an early NAK + received ACK...
                                Resend();
                            }
                            break;
                    }
                }
                else if (iState == State.Escape)
                {
                    AddRxByte(ch);
                    iState = State.Normal;
                }
                else if (iState == State.End)
                {
                    // The handler must read Buffer and Length during this call. The next frame
                    // start resets Length.
                    if (ch == iRxLrc)
                    {
                        iLogger.Log("RX success");
                        iHandler.ProcessRxMessage();
                    }
                    else
                    {
                        iLogger.Log("RX failed");
                        iHandler.ProcessRxFailed();
                    }
                    iState = State.Idle;
                }
                else
                {
                    switch (ch)
                    {
                        case 0x02:
                            BeginRx();
                            break;
                        case ETX:
                            iState = State.End;
                            iRxLrc ^= ch;
                            break;
                        case DLE:
                            iState = State.Escape;
                            iRxLrc ^= ch;
                            break;
                        default:
                            AddRxByte(ch);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Priority order is receive timeout, then retry of the pending message, then the next
        /// queued message. Returns the last transmit time. Tick differences stay correct across
        /// TickCount wraparound because the int subtraction wraps too.
        /// </summary>
        public int OnIdle()
        {
            if (Receiving)
            {
                // A partial frame is abandoned after the timeout, and the handler is not called.
                if (Environment.TickCount - iRxTime >= KAckTimeout)
                {
                    iState = State.Idle;
                }
            }
            else if (iTxMessage != null)
            {
                if (Environment.TickCount - iTxTime >= KAckTimeout)
                {
                    Resend();
                }
            }
            else if (iTxQueue.Count > 0)
            {
                // Messages are dequeued only when none is pending, so at most one awaits an ACK.
                CabchargeMessage message = iTxQueue.Dequeue();
                iTxMessage = message.GetFrame();
                iTxCount = 0;
                Resend();
            }
            return iTxTime;
        }

        private void BeginRx()
        {
            iRxLength = 0;
            iRxLrc = 0;
            iState = State.Normal;
        }

        private void AddRxByte(byte aByte)
        {
            if (iRxLength < iRxBuffer.Length)
            {
                iRxBuffer[iRxLength++] = aByte;
                iRxLrc ^= aByte;
            }
        }

        /// <summary>
        /// At most three attempts. The next call drops the message silently, and the handler is not
        /// told.
        /// </summary>
        private void Resend()
        {
            if (iTxCount < 3)
            {
                iTxCount++;
                iLogger.Log("TX attempt " + iTxCount.ToString());
                iHandler.Send(iTxMessage);
                iTxTime = Environment.TickCount;
            }
            else
            {
                iLogger.Log("TX failed");
                iTxMessage = null;
            }
        }

        private Queue<CabchargeMessage> iTxQueue = new Queue<CabchargeMessage>();
        /// <summary>
        /// Frame data beyond 200 bytes is dropped, and those bytes are also left out of the LRC.
        /// </summary>
        private byte[] iRxBuffer = new byte[200];
        private const int KAckTimeout = 5000;

        private ICabchargeHandler iHandler;
        private DebugLogger iLogger;
        private byte[] iTxMessage;
        private int iRxLength;
        private int iRxTime;
        private int iTxTime;
        private int iTxCount;
        private State iState;
        private byte iRxLrc;
    }
}
