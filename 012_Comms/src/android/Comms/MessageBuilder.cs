using System.Collections.Generic;
using Zaltelio.Core.Protocol;

namespace Comms
{
    /// <summary>
    /// The message builder class is used to breakdown an incoming telegram into a discrete message 
    /// </summary>
    public class MessageBuilder
    {
        #region Attributes
        /// <summary>
        /// Frame: STX, data with DLE escapes, ETX, then a 16-bit CRC sent high byte first.
        /// </summary>
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte EOT = 0x04;
        private const byte DLE = 0xEF;
        private const int RxBufferLength = 300;
        private CommsSecurity iSecurity;
        private enum State
        {
            WaitingForStx,
            ProcessingData,
            ProcessingDle,
            ProcessingCrcHiByte,
            ProcessingCrcLoByte
        }
        private ushort iRxCalculatedCrc;
        private ushort iRxReceivedCrc;
        /// <summary>
        /// new State() is the first member, WaitingForStx.
        /// </summary>
        private State iRxState = new State();
        private List<byte> iRxBuffer = new List<byte>(RxBufferLength);
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aSecurityLevel">The amount of security to use when building messages</param>
        public MessageBuilder(byte aSecurityLevel)
        {
            iSecurity = CommsSecurity.Create(aSecurityLevel);
        }

        /// <summary>
        /// Cause the ReceiveProcessor to ignore anything up to the next STX
        /// </summary>
        public void Reset()
        {
            // Only the state changes; the buffered bytes stay until the next STX clears them.
            iRxState = State.WaitingForStx;
        }

        /// <summary>
        /// Process a byte of a message that is being received.
        /// </summary>
        /// <param name="receivedByte">The data byte to be processed</param>
        /// <returns>Whether or not the message has been successfully received</returns>
        public DecodeResult ProcessReceivedByte(byte receivedByte)
        {
            DecodeResult result = DecodeResult.OK;
            switch (iRxState)
            {
                case State.WaitingForStx:
                    if (receivedByte == STX)
                    {
                        HandleReceivedStx();
                    }
                    break;
                case State.ProcessingData:
                    // The CRC covers every frame byte from STX through ETX, including DLE bytes,
                    // but not the two CRC bytes.
                    iRxCalculatedCrc = CRC.CalculateCrc16(iRxCalculatedCrc, receivedByte);
                    switch (receivedByte)
                    {
                        case STX:
                            //bad things happened - handle what is effectively a restart
                            HandleReceivedStx();
                            result = DecodeResult.UnexpectedStx;
                            break;
                        case ETX:
                            //next 2 bytes make up CRC
                            iRxState = State.ProcessingCrcHiByte;
                            break;
                        case DLE:
                            iRxState = State.ProcessingDle;
                            break;
                        default:
                            // Data bytes are stored after security decoding, which is restarted at
                            // each STX.
                            iRxBuffer.Add(iSecurity.Decode(receivedByte));
                            break;
                    }
                    break;
                case State.ProcessingDle:
                    // Only STX, DLE, EOT or ETX may follow a DLE; the escaped byte is stored as
                    // data.
                    if (receivedByte == STX || receivedByte == DLE || receivedByte == EOT || receivedByte == ETX)
                    {
                        iRxCalculatedCrc = CRC.CalculateCrc16(iRxCalculatedCrc, receivedByte);
                        iRxBuffer.Add(iSecurity.Decode(receivedByte));
                        iRxState = State.ProcessingData;
                        if (iRxBuffer.Count >= RxBufferLength)
                        {
                            iRxState = State.WaitingForStx;
                            result = DecodeResult.BufferOverflow;
                        }
                    }
                    else
                    {
                        //bad dle sequence
                        iRxState = State.WaitingForStx;
                        result = DecodeResult.Corrupt;
                    }
                    break;
                case State.ProcessingCrcHiByte:
                    iRxState = State.ProcessingCrcLoByte;
                    iRxReceivedCrc = receivedByte;
                    iRxReceivedCrc *= 256;
                    break;
                case State.ProcessingCrcLoByte:
                    iRxState = State.WaitingForStx;
                    iRxReceivedCrc |= receivedByte;
                    // The buffer is left intact so the caller can read DecodedMessage; it is
                    // cleared at the next STX.
                    if (iRxCalculatedCrc == iRxReceivedCrc)
                    {
                        result = DecodeResult.MessageComplete;
                    }
                    else
                    {
                        result = DecodeResult.BadCrc;
                    }
                    break;
            }
            return result;
        }

        /// <summary>
        /// Copy of the message contents decoded so far
        /// </summary>
        public byte[] DecodedMessage
        {
            get
            {
                // Returns a new array on each call.
                return iRxBuffer.ToArray();
            }
        }

        /// <summary>
        /// Get method for: the length of the message being received.
        /// </summary>
        public int DecodedMessageLength
        {
            get
            {
                return iRxBuffer.Count;
            }
        }

        /// <summary>
        /// Have we seen a STX since the last complete message
        /// </summary>
        public bool ExpectingMoreData
        {
            // True from an STX until the CRC low byte or an error returns the state to
            // WaitingForStx.
            get { return iRxState != State.WaitingForStx; }
        }
        #endregion

        #region Private Methods
        private void HandleReceivedStx()
        {
            iRxBuffer.Clear();
            iRxState = State.ProcessingData;
            iRxCalculatedCrc = CRC.CalculateCrc16(0, STX);
            iSecurity.Reset();
        }

        /// <summary>
        /// Decode result value, used to return state information to the caller following a data-byte processing cycle.
        /// </summary>
        public enum DecodeResult
        {
            /// <summary>
            /// Nothing of interest
            /// </summary>
            OK = 0,

            /// <summary>
            /// A complete message has been decoded
            /// </summary>
            MessageComplete,

            /// <summary>
            /// An STX character has been received unexpectedly
            /// </summary>
            UnexpectedStx,
            
            /// <summary>
            /// Bad character sequence
            /// </summary>
            Corrupt,

            /// <summary>
            /// Messaged received with bad CRC
            /// </summary>
            BadCrc,

            /// <summary>
            /// The message buffer overflowed before a complete message was decoded
            /// </summary>
            BufferOverflow
        }
        #endregion
    }
}
