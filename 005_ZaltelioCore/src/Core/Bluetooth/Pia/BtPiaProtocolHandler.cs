using System;

using Zaltelio.Debug;

namespace Zaltelio.Core.Bluetooth.Pia
{
    /// <summary>
    /// Defines byte-stuffing protocol used on BT link to 380.  In particular this class
    /// converts bytes to be sent in messages into data bytes that can only contain
    /// printable characters and CR and LF, and also reversibly converts incoming
    /// data into protocol bytes on reception.
    /// 
    /// It is not involved in the normal exchange of messages that the 380 understands, and so
    /// does not have knowledge about the valid messages and responses to messages
    /// that are defined by the 380.  In particular no account is taken of the fact that the
    /// first byte of a message defines the message type and if the first byte has bit 7 (MSB) set
    /// the reader of that message should check whether it is an ACK or NAK message and
    /// respond accordingly.
    /// </summary>
    /// <remarks>
    /// Although there are two abstract methods to be implemented if this class is sub-classed
    /// the only one that interests it is the SendData method that the subclass must
    /// use to transmit okay formatted data to the 380.  The OnMessageReceived 
    /// method is actually called by the instance internally of the subclass.  The OnError
    /// method is yet to be given any purpose.
    /// </remarks>
    public abstract class BtPiaProtocolHandler
    {
        #region Constants relating to byte stuffing protocol.
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const byte EOT = 0x04;
        /// <summary>
        /// PADDING escapes any data byte from STX to PADDING (0x02 to 0x05). The escaped byte
        /// follows unchanged.
        /// </summary>
        private const byte PADDING = 0x05;
        #endregion
        #region Private methods
        private void AddRxByte(byte aByte)
        {
            // Bytes past the 400-byte buffer are dropped and left out of the checksum.
            if (iRxLength < iRxBuffer.Length)
            {
                iRxBuffer[iRxLength++] = aByte;
                iRxChecksum += aByte;
            }
        }
        private void AddTxByte(byte aByte)
        {
            if (iTxLength < iTxBuffer.Length)
            {
                iTxBuffer[iTxLength++] = aByte;
                iTxChecksum += aByte;
            }
        }
        /// <summary>
        /// Uppercase hex digit: 10 gives 'A' (0x41) and 3 gives '3'.
        /// </summary>
        private byte NybbleToAscii(int aNybble)
        {
            return (byte)(aNybble > 9 ? (0x41 + aNybble - 0x0A) : (0x30 + aNybble));
        }
        /// <summary>
        /// Expects only '0' to '9' and 'A' to 'F', as NybbleToAscii produces.
        /// </summary>
        private int AsciiToNybble(byte aChar)
        {
            return (aChar < 0x41 ? (int)(aChar - 0x30) : (int)(aChar - 0x41 + 10));
        }
        /// <summary>
        /// Two's complement of the byte sum: a sum of 0x3C gives 0xC4, and a sum of 0 gives 0.
        /// </summary>
        private byte InvertChecksum(int aValue)
        {
            return (byte)(256 - aValue);
        }
        #endregion
        #region Constructor
        protected BtPiaProtocolHandler()
        {
            iLogger.Open(@"\BtPiaProtocolHandler.log");
        }
        #endregion
        #region Virtual interface presented to instances of implementing classes
        /// <summary>
        /// Used by subclass to notify this class of bytes received
        /// from the 380 BT link.
        /// </summary>
        protected void OnDataReceived(byte[] aData, int aLength)
        {
            for (int loop = 0; loop < aLength; loop++)
            {
                byte received = aData[loop];
                switch (iRxState)
                {
                    case RxState.Init:
                        //
                        // Look for start of a new message
                        // end of valid discarded data has been indicated by an EOT.
                        //
                        if (EOT == received)
                        {
                            iRxState = RxState.ExpectEot;
                        }
                        break;

                    case RxState.ExpectEot:
                        iRxState = ((EOT == received) ? RxState.Command : RxState.Init);
                        break;

                    case RxState.Command:
                        // Look for <STX>
                        iRxLength = 0;
                        iRxChecksum = 0;
                        AddRxByte(received);
                        iRxState = RxState.ExpectStx;
                        break;

                    case RxState.ExpectStx:
                        // STX is summed but not stored.
                        iRxChecksum += received;
                        iRxState = (STX == received ? RxState.Data : RxState.Init);
                        break;

                    case RxState.Data:
                        if (PADDING == received)
                        {
                            // The escape byte is summed but not stored, matching SendMessage,
                            // which sums it too.
                            iRxChecksum += received;
                            iRxState = RxState.Escape;
                        }
                        else if (ETX == received)
                        {
                            iRxChecksum += received;
                            iRxState = RxState.ChecksumHi;
                        }
                        else
                        {
                            AddRxByte(received);
                        }
                        break;

                    case RxState.Escape:
                        // Only a byte from STX to PADDING may follow an escape; anything else
                        // drops the frame.
                        if (STX <= received && received <= PADDING)
                        {
                            AddRxByte(received);
                            iRxState = RxState.Data;
                        }
                        else
                        {
                            OnError(@"Invalid padding");
                            iRxState = RxState.Init;
                        }
                        break;

                    case RxState.ChecksumHi:
                        //
                        // Part of checksum consists of ETX so would have been added to iRxChecksum
                        // By incoming code
                        iRxChecksumHi = received;
                        iRxState = RxState.ChecksumLo;
                        break;

                    case RxState.ChecksumLo:
                        byte receivedChecksum = (byte)((AsciiToNybble(iRxChecksumHi) << 4) | (AsciiToNybble(received)));
                        // The checksum covers the command, STX, data, escapes and ETX, but not the
                        // EOTs or the hex digits.
                        if (receivedChecksum == InvertChecksum(iRxChecksum))
                        {
                            iLogger.Log("RX msg 0x{0:X2} len {1}", iRxBuffer[0], iRxLength);
                            // Receivers get the internal buffer, which the next frame overwrites.
                            // Index 0 is the command byte.
                            OnMessageReceived(iRxBuffer, iRxLength);
                        }
                        else
                        {
                            OnError(@"Bad checksum");
                        }
                        // Returns to Init after every frame, good or bad, so each frame must start
                        // with its own EOT EOT.
                        iRxState = RxState.Init;
                        break;
                    default:
                        iRxState = RxState.Init;
                        break;
                }
            }
        }
        /// <summary>
        /// Abstract method to handle invalid messages.
        /// </summary>
        protected abstract void OnError(String aError);
        /// <summary>
        /// Called by this class when a valid message has been received.
        /// </summary>
        protected abstract void OnMessageReceived(byte[] aMessage, int aLength);
        /// <summary>
        /// Abstract method must be implemented by subclass to transmit data
        /// over BT link.
        /// </summary>
        /// <param name="aData">Data to transmit</param>
        /// <param name="aLength">Number of bytes of Data to transmit</param>
        protected abstract void SendData(byte[] aData, int aLength);
        /// <summary>
        /// Called by implementing class to transmit a message to 380 as defined by the
        /// supplied argument aMessage.
        /// </summary>
        /// <remarks>This application layer protocol is such that the implementing layer
        /// needs to have knowledge of the BT messages that the 380 understands and how the
        /// 380 defines responses to messages.  That information is internal to the implementing
        /// layer.
        /// 
        /// The implementing layer also somehow needs to know the format of the modified response to
        /// a message that is defined such that if the first byte of the message is modified to have bit 7
        /// set it follows that the reader of the message is expected to check whether it needs to send an
        /// ACK or NAK and to send that back.
        /// </remarks>
        protected void SendMessage(byte[] aMessage, int aLength)
        {
            iLogger.Log("TX msg 0x{0:X2} len {1}", aMessage[0], aLength);
            iTxLength = 0;
            AddTxByte(EOT);
            AddTxByte(EOT);
            // The checksum is reset after the EOTs so they stay out of it.
            iTxChecksum = 0;
            AddTxByte(aMessage[0]);
            AddTxByte(STX);
            for (int loop = 1; loop < aLength; loop++)
            {
                byte msgByte = aMessage[loop];
                if (STX <= msgByte && msgByte <= PADDING)
                {
                    AddTxByte(PADDING);
                }
                AddTxByte(msgByte);
            }
            AddTxByte(ETX);
            byte checksum = InvertChecksum(iTxChecksum);
            AddTxByte(NybbleToAscii((checksum >> 4)));
            AddTxByte(NybbleToAscii((checksum & 0x0F)));
            SendData(iTxBuffer, iTxLength);
        }
        #endregion
        #region Private types
        private enum RxState
        {
            Init = 0,
            ExpectEot,
            Command,
            ExpectStx,
            Data,
            Escape,
            ChecksumHi,
            ChecksumLo
        }
        #endregion

        #region Private items
        private byte[] iRxBuffer = new byte[400];
        private byte[] iTxBuffer = new byte[400];
        private RxState iRxState;
        private int iRxLength;
        private int iTxLength;
        private byte iRxChecksum;
        private byte iRxChecksumHi;
        private byte iTxChecksum;
        protected DebugLogger iLogger = new DebugLogger();
        #endregion
    }
}
