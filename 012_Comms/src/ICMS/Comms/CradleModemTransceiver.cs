/*
 * Connects the radio transceiver abstraction to a cradle, reaching it through the shared
 * CradleController singleton. Outgoing messages are encoded by a security coder and wrapped in a
 * transmit-radio-data packet. Incoming cradle messages arrive through the ICradleClient callbacks:
 * numbered data blocks are decoded into a 512-byte buffer and handed on only when a CRC-valid
 * report confirms the message number and block count. A channel change first sets the cradle
 * outputs, then a timer-driven changer steps from a before-select delay (sending the channel) to
 * an after-select delay (setting the remaining outputs) to ready. The cradle's output-state report
 * releases PTT and triggers a retry if the reported channel differs. Busy and carrier inputs feed
 * a ChannelBusyMonitor that gates sending.
 */
using System;
using System.Threading;
using Zaltelio.Parameters;
using Zaltelio.Devices;
using Zaltelio.Comms.Cradle;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;

namespace Comms
{
    class CradleModemTranceiver : RadioTransceiver, ICradleClient
    {
        /// <summary>
        /// The first two types are sent to the cradle; the rest are types of messages received from
        /// it and matched in OnMessageFromCradle.
        /// </summary>
        const byte MessageTypeTransmitRadioData     = 0x40;
        const byte MessageTypeRadioChannelChange    = 0x61;

        const byte MessageTypeReceivedRadioData     = 0xC0;
        const byte MessageTypeReceivedCrcValid      = 0xC1;
        const byte MessageTypeRadioDataRxSyncDetected = 0xC8;
        const byte MessageTypeRadioDataLastByteTransmitted = 0xCF;

        const byte MessageTypeRadioChannelChangedReport = 0xE1;
        const byte MessageTypeRadioOutputStateReport = 0xE2;

        /// <summary>
        /// Byte offsets within cradle packets. Byte 0 is never written by this class.
        /// </summary>
        const int MessageOffsetMessageType = 1;
        const int TransmitRadioDataOffsetMessageNumber = 2;
        const int TransmitRadioDataOffsetDataLen = 3;
        const int TransmitRadioDataOffsetData = 4;
        const int ReceivedRadioDataOffsetMessageNumber = 2;
        const int ReceivedRadioDataOffsetDataBlockNumber = 3;
        const int ReceivedRadioDataOffsetDataBlockLen = 4;
        const int ReceivedRadioDataOffsetData = 5;
        const int ReceivedCrcValidOffsetMessageNumber = 2;
        const int ReceivedCrcValidOffsetTotalDataBlocks = 3;

        /// <summary>
        /// Bits of the mask and state passed to OnCradleInputChange.
        /// </summary>
        const byte RadioControlInputMaskChannelBusy = 0x01;
        const byte RadioControlInputMaskCarrierActive = 0x02;

        /// <summary>
        /// Bits of the 16-bit output-state report. Bit 2 flags a channel change in progress, and
        /// bits 5 to 7 carry the channel, so a report of 0x0060 reads back channel 3 with no change
        /// pending.
        /// </summary>
        const ushort OutputSignalChangingChannel = 0x0004;
        const int OutputSignalChannelShift = 5;
        const int OutputSignalChannelMask = 0x07;


        /// <summary>
        /// iRxMessageNumber is the number of the message being assembled, iRxMessageBlocks is the
        /// next expected block index, and iMessageSize is the count of bytes decoded so far into
        /// iMessageBuffer.
        /// </summary>
        byte iRxMessageNumber;
        byte iTxMessageNumber;
        byte iRxMessageBlocks;
        int iMessageSize;
        byte[] iMessageBuffer = new byte[512];
        /// <summary>
        /// There is one coder per direction, and each is reset at the start of every message so
        /// that encoding and decoding restart per message.
        /// </summary>
        CommsSecurity iTxSecurity;
        CommsSecurity iRxSecurity;

        ChannelBusyMonitor iChannelBusyMonitor;
        CradleModemChannelChanger iChannelChanger;
        Globals.ChannelChangeFlags iChannelChangeFlags;

        /// <summary>
        /// iLastDataChannel holds the data channel that SetDefaultChannel returns to when voice
        /// mode ends.
        /// </summary>
        byte iCurrentChannel;
        byte iLastDataChannel;
        bool iVoice;

        DebugLogger iLogger = new DebugLogger();

        /// <summary>
        /// Registers with the cradle controller to receive ICradleClient callbacks. Both security
        /// coders use the configured security level.
        /// </summary>
        public CradleModemTranceiver(byte aInitialChannel, IChannelBusyObserver aChannelBusyObserver)
        {
            iLogger.Open(@"\CradleModemTranceiver.log"); 

            CradleController.Instance.AddClient(this);

            iChannelBusyMonitor = new ChannelBusyMonitor(aChannelBusyObserver);
            iChannelChanger = new CradleModemChannelChanger(new TimerCallback(ChannelChangeTimerCallback));

            iCurrentChannel = aInitialChannel;
            iLastDataChannel = aInitialChannel;
            iVoice = false;

            iTxSecurity = CommsSecurity.Create(Configuration.Current.Comm.SecurityLevel);
            iRxSecurity = CommsSecurity.Create(Configuration.Current.Comm.SecurityLevel);
        }

        //**********************************************************************
        // RadioTransceiver abstract method implementation
        //**********************************************************************
        public override bool Start()
		{
            // There is nothing to open, because the cradle link exists from the constructor's
            // AddClient until Dispose.
            return true;
		}

        public override void Stop()
		{
		}

        public override bool Send(byte[] msg, bool aIsAck)
        {
            // Sends only while the main app runs, the channel is free (acknowledgements skip the
            // busy check), voice mode is off, and the changer grants data PTT. Otherwise it
            // returns false without using a message number.
            if (CradleController.Instance.RunningMainApp
                &&  (aIsAck || !iChannelBusyMonitor.ChannelBusy)
                && !iVoice
                && iChannelChanger.DataPttOn())
            {
                // Send the message header
                byte[] packet = new byte[ msg.Length + TransmitRadioDataOffsetData ];
                // The header holds the type, message number and length, and the encoded payload
                // starts at offset 4, so a 10-byte message yields a 14-byte packet.
                packet[MessageOffsetMessageType] = MessageTypeTransmitRadioData;
                packet[TransmitRadioDataOffsetMessageNumber] = iTxMessageNumber;
                packet[TransmitRadioDataOffsetDataLen] = (byte)msg.Length;
                
                // Copy and encode the message to the packet
                iTxSecurity.Reset();
                iTxSecurity.Encode(msg, 0, packet, TransmitRadioDataOffsetData, msg.Length);

                iLogger.Log("Send");
                CradleController.Instance.Send(packet);
                // The number advances only after a send, and NextSequenceNumber wraps 255 to 1.
                iTxMessageNumber = NextSequenceNumber(iTxMessageNumber);

                iChannelBusyMonitor.ResetBusyTimeout();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the main app is not running. A request that changes nothing
        /// still returns true.
        /// </summary>
        public override bool ChangeRadioChannel(byte aChannel, Globals.ChannelChangeFlags aFlags)
        {
            if (!CradleController.Instance.RunningMainApp)
                return false;

            bool voice = (aFlags & Globals.ChannelChangeFlags.ModeVoice) != 0;

            // A different channel or a switch between voice and data starts the change sequence.
            // The same channel in the same mode does nothing.
            if ((iCurrentChannel != aChannel) || (iVoice != voice))
            {
                // Save the last data channel if the radio has switched to Voice
                if (voice && !iVoice)
                    iLastDataChannel = iCurrentChannel;

                // Set the state of the output signals (other than the channel) before the MCU changes channel
                CradleController.Instance.SetOutputsBeforeChannelSelect(aFlags);

                // These values are read later by ChannelChangeTimerCallback, which applies the
                // flags after the channel select.
                iChannelChangeFlags = aFlags;
                iCurrentChannel = aChannel;
                iVoice = voice;

                // Use a timer to implement the changeover sequence
                iChannelChanger.Begin();
            }
            return true;
        }

        /// <summary>
        /// Passing flags 0 clears ModeVoice, so the radio returns to data mode on the saved
        /// channel.
        /// </summary>
        public override void SetDefaultChannel()
		{
            // When Data/PTT is released
            if (iVoice)
                ChangeRadioChannel(iLastDataChannel, 0);
		}

        public override void RadioVoiceVolumeChanged(int aLevel)
		{
            // Volume is set by knob
        }

        /// <summary>
        /// Unregisters from the controller before disposing the monitor and the changer.
        /// </summary>
        protected override void Dispose(bool aDisposing)
        {
            CradleController.Instance.RemoveClient(this);

            DisposeUtils.DisposeIfNotNull<ChannelBusyMonitor>(ref iChannelBusyMonitor);

            DisposeUtils.DisposeIfNotNull<CradleModemChannelChanger>(ref iChannelChanger);
        }

        //**********************************************************************
        // ICradleClient implementation
        //**********************************************************************

        bool ICradleClient.OnMessageFromCradle(byte[] aMsg)
        {
            bool messageHandled = true;
            // Dispatches on byte 1. Known types return true even when malformed and ignored;
            // unknown types return false.
            switch (aMsg[MessageOffsetMessageType])
            {
                case MessageTypeReceivedRadioData:      // Radio data received
                    // A block packet must be exactly 5 header bytes plus its stated length; for
                    // example, a length of 20 needs 25 bytes.
                    if ((aMsg.Length < 5) || ((aMsg[ReceivedRadioDataOffsetDataBlockLen] + ReceivedRadioDataOffsetData) != aMsg.Length))
                        return true;
                    byte msgn  = aMsg[ReceivedRadioDataOffsetMessageNumber];
                    byte block = aMsg[ReceivedRadioDataOffsetDataBlockNumber];
                    byte len   = aMsg[ReceivedRadioDataOffsetDataBlockLen];
                    // A block carrying a new message number discards any partial message and
                    // restarts assembly at block 0.
                    if (iRxMessageNumber != msgn)
                    {
                        iLogger.Log("Unexpected message number {0}", msgn);
                        iMessageSize = 0;
                        iRxMessageBlocks = 0;
                        iRxMessageNumber = msgn;
                        iRxSecurity.Reset();
                    }
                    iLogger.Log("ReceivedRadioData msg {0} block {1} length {2}", msgn, block, len);
                    // Blocks that would overflow the buffer are dropped, and so are blocks out of
                    // order. A later CRC-valid report then carries a block count that does not
                    // match, and nothing is delivered.
                    if (len + iMessageSize <= iMessageBuffer.Length)
                    {
                        if (iRxMessageBlocks == block)
                        {
                            iRxSecurity.Decode(aMsg, ReceivedRadioDataOffsetData, iMessageBuffer, iMessageSize, len);
                            // Fires on the one block that carries the decoded size past the system
                            // header size. With a header size of 8, a block taking the size from 0
                            // to 10 triggers it, and one taking 10 to 20 does not.
                            if (iMessageSize < Configuration.Current.Comm.MessageSystemHeaderSize
                                    && Configuration.Current.Comm.MessageSystemHeaderSize <= iMessageSize + len)
                            {
                                iChannelBusyMonitor.CheckSystemHeader(iMessageBuffer);
                            }

                            iMessageSize += len;
                            iRxMessageBlocks++;
                        }
                    }
                    break;

                case MessageTypeReceivedCrcValid: // CRC checked
                    // Delivers only when the message number and total block count match what was
                    // assembled; otherwise the partial data is kept.
                    if ((aMsg.Length <= 3) || (iRxMessageNumber != aMsg[ReceivedCrcValidOffsetMessageNumber])
                        || iRxMessageBlocks != aMsg[ReceivedCrcValidOffsetTotalDataBlocks])
                    {
                        return true;
                    }

                    iLogger.Log("ReceivedCrcValid msg {0} blocks {1}", iRxMessageNumber, iRxMessageBlocks);
                    // The message is copied out because iMessageBuffer is reused for the next
                    // message.
                    byte[] message = new byte[iMessageSize];
                    Array.Copy(iMessageBuffer, message, iMessageSize);
                    OnMessageReceived(message);

                    iMessageSize = 0;
                    iRxMessageBlocks = 0;
                    iRxMessageNumber = NextSequenceNumber(iRxMessageNumber);
                    iRxSecurity.Reset();
                    break;
                case MessageTypeRadioDataRxSyncDetected:
                    iLogger.Log("RxSyncDetected");
                    // Data stays marked active until the carrier input drops in
                    // OnCradleInputChange.
                    iChannelBusyMonitor.RxDataActive = true;
                    break;

                case MessageTypeRadioDataLastByteTransmitted:
                    iLogger.Log("LastByteTransmitted");
                    iChannelChanger.DataPttOff();
                    break;

                case MessageTypeRadioChannelChangedReport:
                    iLogger.Log("ChannelChangedReport");
                    break;

                case MessageTypeRadioOutputStateReport:
                    if (aMsg.Length > 3)
                    {
                        // The two state bytes form a big-endian 16-bit value; byte 2 is read
                        // through the message-number offset constant.
                        ushort signals = (ushort)((((ushort)aMsg[ReceivedRadioDataOffsetMessageNumber])<<8) | aMsg[3]);
                        iLogger.Log("OutputStateReport 0x{0:X4}", signals);
                        // Acts only once the change-in-progress bit is clear. If the reported
                        // channel bits differ from iCurrentChannel, the changer retries.
                        if ((signals & OutputSignalChangingChannel) == 0)
                        {
                            // Report received after MCU has set all the channel control signals and PTTSwitchOff has been released
                            // So safe to finally release the channel changing line
                            iChannelChanger.DataPttOff();

                            if (((signals >> OutputSignalChannelShift) & OutputSignalChannelMask) != iCurrentChannel)
                            {
                                iChannelChanger.Retry();
                            }
                        }
                    }
                    break;

                default:
                    messageHandled = false;
                    break;
            }
            return messageHandled;
        }

        /// <summary>
        /// Places the channel in bits 5 to 7, so channel 5 ORs in 0xA0. It also puts the changer in
        /// its after-select state, so the next timer step sets the remaining outputs.
        /// </summary>
        void ICradleClient.OnSettingInitialCradleOutputs(ref ushort aSignals)
        {
            // Send the initial channel value to the MCU along with the PTTSwitchOff signal
            aSignals |= (ushort) ((iCurrentChannel & OutputSignalChannelMask) << OutputSignalChannelShift);
            iChannelChanger.State = ChannelChangeState.DelayAfterChannelSelect;
        }

        void ICradleClient.OnCradleInputChange(byte aMask, byte aState)
        {
            iLogger.Log("OnCradleInputChange mask {0} state {1}", aMask, aState);

            // Only signals whose bit is set in aMask are updated.
            if ((aMask & RadioControlInputMaskChannelBusy) != 0)
            {
                // Update busy signal
                iChannelBusyMonitor.BusySignal = ((aState & RadioControlInputMaskChannelBusy) != 0);
            }
            if ((aMask & RadioControlInputMaskCarrierActive) != 0)
            {
                // Update receive signal
                bool rxActive = (aState & RadioControlInputMaskCarrierActive) != 0;
                iChannelBusyMonitor.CarrierDetect = rxActive;
                // Losing the carrier also clears data activity, which was set by the sync-detected
                // message.
                if (!rxActive)
                {
                    iLogger.Log("RX carrier lost");
                    iChannelBusyMonitor.RxDataActive = false;
                }
            }
        }

        /// <summary>
        /// The channel-change packet is 3 bytes long, with the type at offset 1 and the channel at
        /// offset 2.
        /// </summary>
        void SendChannelChange()
        {
            byte[] packet = new byte[3];
            packet[MessageOffsetMessageType] = MessageTypeRadioChannelChange;
            packet[2] = iCurrentChannel;
            iLogger.Log("Changing to channel {0}", iCurrentChannel);
            CradleController.Instance.Send(packet);
        }

        /// <summary>
        /// Advances the changer one step per timer tick. States other than the two delays are
        /// ignored.
        /// </summary>
        void ChannelChangeTimerCallback(object aNotUsed)
        {
            switch (iChannelChanger.State)
            {
                case ChannelChangeState.DelayBeforeChannelSelect:

                    // Send the new channel value to the MCU along with the PTTSwitchOff signal
                    SendChannelChange();

                    // Schedule the next step - after the MCU has had time to set the signals
                    iChannelChanger.State = ChannelChangeState.DelayAfterChannelSelect;
                    break;

                case ChannelChangeState.DelayAfterChannelSelect:

                    // Set the channel control signals at the same time as releasing PTTSwitchOff
                    CradleController.Instance.SetOutputsAfterChannelSelect(iChannelChangeFlags);
                    iChannelChanger.State = ChannelChangeState.ChannelReady;
                    break;
            }
        }

        /// <summary>
        /// The sequence wraps from 0xFF to 1 and skips 0, for example 254, 255, 1.
        /// </summary>
        byte NextSequenceNumber(byte seq)
        {
            return  (byte) (seq == 0xFF ? 1 : seq+1);
        }
    }
}
