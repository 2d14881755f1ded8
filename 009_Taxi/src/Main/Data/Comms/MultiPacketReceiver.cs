using System;
using System.Linq;

namespace Zaltelio.Taxi.Data.Comms
{
    /// <summary>
    /// Reassembles fragmented messages. Byte 1 holds the sequence, byte 2 the part, byte 3 the
    /// total parts, and the payload starts at byte 4. Only one message is tracked at a time, and
    /// any part 1 discards a partial one. The lock serialises validate and process calls.
    /// </summary>
    class MultiPacketReceiver
    {
        const int KSequenceNumberOffset = 1;  //sequence number of whole message (byte incremented after each message up to 255)
        const int KPartNumberOffset = 2;       //fragment number (starts at 1 from each new message)
        const int KTotalPartsOffset = 3;       //total fragments (these remain the same throughout a message)
        const int KDataOffset = 4;

        byte iSequenceNumber;
        byte iPartNumber;
        int iLength;
        /// <summary>
        /// Starts at 1000 bytes and grows to the exact size needed. It never shrinks.
        /// </summary>
        byte[] iBuffer = new byte[1000];
        private object iLock = new object();

        public MultiPacketReceiver()
        {
        }

        /// <summary>
        /// Needs the 4 header bytes. Part 1 is always accepted because it restarts the message.
        /// Otherwise the sequence must match and the part must repeat the current one or follow it.
        /// </summary>
        public bool IsValidPacket(byte[] aData)
        {
            bool lIsValid = false;

            // Sanity check the message
            if( aData.Length >= 4 )
            {
                byte lSequenceNumber = aData[KSequenceNumberOffset];
                byte lNextPartNumber = aData[KPartNumberOffset];
            
            
                lock(iLock)
                {
                    // We can return true if we are calling this method the first time,
                    // or if any fragment (except part 1) matches the outstanding fragment
                    // we are expecting - either out current part (in the case of a repeated
                    // message) or the next part
                    lIsValid = ( lNextPartNumber == 1 ) || 
                           ( ( lSequenceNumber == iSequenceNumber ) &&
                             ( ( lNextPartNumber == iPartNumber ) || ( lNextPartNumber == iPartNumber + 1) ) );
                }
            }

            return lIsValid;
        }

        /// <summary>
        /// Needs more than 4 bytes, so a header-only fragment returns null. A repeated part passes
        /// IsValidPacket but fails the copy condition, so it is not appended twice. For example,
        /// parts of 10, 10 and 5 payload bytes return a 25-byte array after part 3.
        /// </summary>
        public byte[] ProcessPacket(byte[] aData)
        {
            if (aData.Length > KDataOffset)
            {
                byte lSequenceNumber = aData[KSequenceNumberOffset];
                byte lNextPartNumber = aData[KPartNumberOffset];

                lock (iLock)
                {
                    //Is this the first part of a multi packet message?
                    if (lNextPartNumber == 1)
                    {
                        // Initialise the class for a new message
                        iSequenceNumber = lSequenceNumber;
                        iPartNumber = 0;
                        iLength = 0;
                    }

                    // Copy data from packet (if valid)
                    if ((lSequenceNumber == iSequenceNumber) && (lNextPartNumber == (iPartNumber + 1)))
                    {
                        AppendData(aData);
                        iPartNumber = lNextPartNumber;

                        //If this was the last fragment of the message
                        if (iPartNumber == aData[KTotalPartsOffset])
                        {
                            //Return the re-assembled message
                            byte[] lReAssembledMessage = new byte[iLength];
                            System.Buffer.BlockCopy(iBuffer, 0, lReAssembledMessage, 0, iLength);
                            return lReAssembledMessage;
                        }
                    }
                }
            }

            // We will only reach this point if the message is incomplete
            return null;
        }

        void AppendData(byte[] aData)
        {
            int lCount = aData.Length - KDataOffset;

            // Grows the buffer to exactly the new length, copying the bytes already held.
            if (iBuffer.Length < (iLength + lCount))
            {
                // reallocate a new buffer
                byte[] lNewBuffer = new byte[iLength + lCount];
                System.Buffer.BlockCopy(iBuffer,0, lNewBuffer,0, iLength);
                iBuffer = lNewBuffer;
            }

            System.Buffer.BlockCopy(aData,KDataOffset, iBuffer,iLength, lCount);
            iLength += lCount;
        }
    }
}
