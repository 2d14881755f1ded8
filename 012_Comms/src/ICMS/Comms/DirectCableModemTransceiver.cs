/*
 * Drives a radio modem directly over a serial port. Start opens the port and runs a
 * highest-priority thread that reads bytes; Stop clears the running flag and joins that thread
 * before closing the port. Outgoing messages are packet-encoded with a security coder and prefixed
 * by the configured transmit sync header, if one is set. Incoming bytes are scanned for the
 * receive sync header, and once it matches (or always, when no header is configured) they go to a
 * MessageBuilder that reports progress and complete messages. Receive activity and decoded system
 * headers feed a ChannelBusyMonitor, which also gates sending of anything but acknowledgements.
 * Channel and volume calls do nothing.
 */
using System;
using System.Threading;

using Zaltelio.Parameters;
using Zaltelio.Devices;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;

using Zaltelio.Core.Ports;
using Zaltelio.Core.Threading;

namespace Comms
{
    class DirectCableModemTransceiver : RadioTransceiver 
    {
        /// <summary>
        /// The read result that ReceiveLoop treats as a timeout, so it does not trigger the
        /// back-off sleep.
        /// </summary>
        const int ReadTimeoutHResult = unchecked((int)0x80040002);

        DebugLogger iLogger = new DebugLogger();

        /// <summary>
        /// This buffer is reused by every read, and HandleRxData indexes into it.
        /// </summary>
        byte[] iRxBuffer = new Byte[1024];
        bool iRunning = true;

        MySerialPort iSerialPort;
        ZaltelioThread iReceiveThread;
        CommsSecurity iTxSecurity;
        MessageBuilder iMessageBuilder;
        ChannelBusyMonitor iChannelBusyMonitor;

        /// <summary>
        /// A header is null when its sync word is zero. A null transmit header sends bare packets,
        /// and a null receive header passes every byte to the builder.
        /// </summary>
        byte[] iRxHeader;
        byte[] iTxHeader;
        /// <summary>
        /// iRxSyncDetected is set once the full header matches and cleared when a message completes
        /// or the builder fails. iRxHeaderIndex counts the header bytes matched so far.
        /// </summary>
        bool iRxData = false;
        bool iRxSyncDetected = false;
        int iRxHeaderIndex = 0;

        public DirectCableModemTransceiver(IChannelBusyObserver aChannelBusyObserver)
        {
            iLogger.Open(@"\DirectCableModemTransceiver.log");

            iChannelBusyMonitor = new ChannelBusyMonitor(aChannelBusyObserver);

            iSerialPort = MySerialPort.Create(Configuration.Current.Radio.ComPort);
            Device.Current.RadioSerialPort = iSerialPort;
     
            iRxHeader = BuildSyncHeader(Configuration.Current.Radio.RxSyncWord, Configuration.Current.Radio.RxSyntWord);
            iTxHeader = BuildSyncHeader(Configuration.Current.Radio.TxSyncWord, Configuration.Current.Radio.TxSyntWord);

            iTxSecurity = CommsSecurity.Create(Configuration.Current.Comm.SecurityLevel);
            iMessageBuilder = new MessageBuilder(Configuration.Current.Comm.SecurityLevel);
        }

        //**********************************************************************
        // RadioTransceiver abstract method implementation
        //**********************************************************************
        public override bool Start()
		{
            // On success, pulse counting starts and the receive thread is launched. On failure,
            // nothing is started and false is returned.
            if (iSerialPort.Open(Configuration.Current.Radio.ComPortBaudRate,
                500,
                10))
            {
                iSerialPort.StartPulseCount();
                StartReceiveThread();
                return true;
            }
            iLogger.Log("Start() - Failed to open serial port");
            return false;
		}

        public override void Stop()
		{
            // The thread is joined before the port closes. It ends once the loop sees the cleared
            // flag after its current read returns.
            StopReceiveThread();
            
            if (iSerialPort != null)
            {
                iSerialPort.StopPulseCount();
                iSerialPort.Close();
            }
        }

        public override bool Send(byte[] msg, bool aIsAck)
        {
            bool result = false;

            // Acknowledgements are sent even when the channel is busy.
            if (aIsAck || !iChannelBusyMonitor.ChannelBusy)
            {
                byte[] buffer = BuildTxPacket(msg);
                iLogger.Log("TX {0} bytes", buffer.Length);
                iSerialPort.Write(buffer);
                result = true;
                iChannelBusyMonitor.ResetBusyTimeout();
            }
            return result;
        }

        public override bool ChangeRadioChannel(byte aChannel, Globals.ChannelChangeFlags aFlags)
        {
            return true;
        }

		public override void SetDefaultChannel()
		{
        }

        public override void RadioVoiceVolumeChanged(int aLevel)
		{
        }

        protected override void Dispose(bool aDisposing)
        {
            DisposeUtils.DisposeIfNotNull<ChannelBusyMonitor>(ref iChannelBusyMonitor);
        }

        //**********************************************************************
        // Private stuff
        //**********************************************************************
        byte[] BuildSyncHeader(ushort aSyncWord, ushort aSyntWord)
        {
            // The sync word goes high byte first, followed by the optional second word. Sync word
            // 0x1234 alone gives {0x12, 0x34}, and adding 0xABCD gives four bytes. A zero sync
            // word yields null even if the second word is set.
            byte[] header = null;
            if (aSyncWord != 0)
            {
                if (aSyntWord != 0)
                {
                    header = new byte[4];
                    header[2] = (byte)(aSyntWord >> 8);
                    header[3] = (byte)aSyntWord;
                }
                else
                {
                    header = new byte[2];
                }

                header[0] = (byte)(aSyncWord >> 8);
                header[1] = (byte)aSyncWord;
            }
            return header;
        }

        void StartReceiveThread()
        {
            // Setting the flag again allows a restart after Stop.
            iRunning = true;
            iReceiveThread = new ZaltelioThread("HighSpeedRadio", new ThreadStart(ReceiveLoop));
            iReceiveThread.Priority = ThreadPriority.Highest;
            iReceiveThread.Start();
        }

        void StopReceiveThread()
        {
            iRunning = false;
            if (iReceiveThread != null)
            {
                iReceiveThread.Join();
            }
        }

        byte[] BuildTxPacket(byte[] aMsg) 
        {
            // The header, when present, is copied in front of the encoded packet.
            byte[] packet = PacketCoder.Encode(aMsg, iTxSecurity);

            if (iTxHeader == null)
            {
                return packet;
            }

            byte[] buffer = new byte[iTxHeader.Length + packet.Length];
            iTxHeader.CopyTo(buffer, 0);
            packet.CopyTo(buffer, iTxHeader.Length);
            return buffer;
        }


        void ReceiveLoop()
        {
            while (iRunning)
            {
                uint read = 0;
                OpSystem.HResult r = iSerialPort.Read(iRxBuffer, out read);
                // Reading any bytes marks data active. After processing, data stays active only if
                // the builder expects more, and an empty read clears it.
                if (read > 0)
                {
                    SetRxData(true);
                    iLogger.Log(String.Format("RX {0} bytes", read));
                    HandleRxData(read);
                    SetRxData(iMessageBuilder.ExpectingMoreData);
                }
                else
                {
                    SetRxData(false);
                }
                // Errors other than a timeout cause a 100 ms sleep, so a failing port does not
                // spin the loop.
                if (r != OpSystem.HResult.Ok && ReadTimeoutHResult != (int)r)
                {
                    Thread.Sleep(100);
                }
            }
        }

        void SetRxData(bool aRxData)
        {
            // Only changes of state are logged and passed to the monitor.
            if (aRxData != iRxData)
            {
                iLogger.Log(aRxData ? "RX data active" : "RX data inactive");
                iRxData = aRxData;
                iChannelBusyMonitor.RxDataActive = aRxData;
            }
        }

        void HandleRxData(uint aBytesRead)
        {
            for (uint i = 0; i < aBytesRead; i++)
            {
                // Each byte is offered to the builder before it updates the header matcher. The
                // byte that completes the header therefore never reaches the builder, which starts
                // with the next byte.
                if (iRxSyncDetected || (iRxHeader == null))
                {
                    switch (iMessageBuilder.ProcessReceivedByte(iRxBuffer[i]))
                    {
                        case MessageBuilder.DecodeResult.OK:
                            // Checks the system header once the decoded length reaches exactly the
                            // configured header size.
                            if (iMessageBuilder.DecodedMessageLength == Configuration.Current.Comm.MessageSystemHeaderSize)
                            {
                                iChannelBusyMonitor.CheckSystemHeader(iMessageBuilder.DecodedMessage);
                            }
                            break;

                        case MessageBuilder.DecodeResult.MessageComplete:
                            OnMessageReceived(iMessageBuilder.DecodedMessage);
                            // Clearing sync means the next message must be preceded by its header
                            // again.
                            iRxSyncDetected = false;
                            break;

                        case MessageBuilder.DecodeResult.UnexpectedStx:
                            // If some noise has resulted in a sync detect then begin a new message
                            if (iRxHeader != null && iRxHeaderIndex != iRxHeader.Length)
                            {
                                iLogger.Log("RX Unexpected STX - resetting");
                                iMessageBuilder.Reset();
                                iRxSyncDetected = false;
                            }
                            break;

                        default:
                            // Any other builder result drops sync.
                            iRxSyncDetected = false;
                            break;
                    }
                }

                if (iRxHeader != null)
                {
                    // After a full match, the index wraps to 0 so the next header can be found.
                    if (iRxHeaderIndex == iRxHeader.Length)
                    {
                        iRxHeaderIndex = 0;
                    }
                    if (iRxHeader[iRxHeaderIndex] == iRxBuffer[i])
                    {
                        iRxHeaderIndex++;
                        if (iRxHeaderIndex == iRxHeader.Length)
                        {
                            // Start looking for the value
                            iRxSyncDetected = true;
                        }
                    }
                    else
                    {
                        // On a mismatch, matching restarts at 1 if the byte equals the first
                        // header byte. With header {0x12, 0x34}, the input 0x12 0x12 0x34 still
                        // matches: the second 0x12 restarts the index at 1, and 0x34 completes the
                        // header.
                        iRxHeaderIndex = (iRxHeader[0] == iRxBuffer[i]) ? 1 : 0;
                    }
                }
            }
        }

        //**********************************************************************

        uint ReadDirect()
        {
            // Does a single read and logs the error, each byte read, or that none were read. It
            // returns the byte count.
            uint bytesRead = 0;
            OpSystem.HResult result = iSerialPort.Read(iRxBuffer, out bytesRead);
            if (result != OpSystem.HResult.Ok)
            {
                iLogger.Log("ReadDirect error {0}", result);
            }
            else
            {
                if (bytesRead > 0)
                {
                    String text = "ReadDirect read ";
                    for (int i = 0; i < bytesRead; i++)
                    {
                        text += String.Format(" {0:X}", iRxBuffer[i].ToString());
                    }
                    iLogger.Log(text);
                }
                else
                {
                    iLogger.Log("ReadDirect read none");
                }
            }
            return bytesRead;
        }
    }

}
