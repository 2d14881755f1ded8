/*
 * Drives a serial-attached high-speed radio modem in one of two modes: in transparent mode a
 * dedicated receive thread pulls raw bytes, looks for a configured sync header and feeds the bytes
 * after it to a MessageBuilder, while outgoing messages are encoded, prefixed with the header and
 * written straight to the port; in the other mode sending and receiving are handed to a
 * CradleModemTranceiver. Channel and volume changes escape the modem into command mode with "+++",
 * send checksummed ASCII commands and wait for a '.' prompt. iSystemModeLock, iSystemMode and
 * iCommandMode keep the receive thread and Send off the port while a command exchange is in
 * progress. Every write goes through WriteDirect so the shared last-transmit time paces both
 * normal writes and escape sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zaltelio.Core.Ports;
using Zaltelio.Parameters;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;
using Zaltelio.Comms.Cradle;
using Zaltelio.Core.Threading;
using Zaltelio.Devices;

namespace Comms
{
    /// <summary>
    /// Implement library for use with Trident/Comro HSR20
    /// </summary>
    class HighSpeedModemTransceiver : RadioTransceiver
    {
        #region Constants
        /// <summary>
        /// Both escape times are in milliseconds; the full time is also the idle gap
        /// SendEscapeSequence tries to leave after the last transmit before writing "+++".
        /// </summary>
        const int EscapeIdleTimeShort = 500;
        const int EscapeIdleTimeFull = 2000;
        const int KMaxVoiceVolumeLevel = 25;
        /// <summary>
        /// Minimum gap in milliseconds between any two writes, enforced by WriteDirect.
        /// </summary>
        const int KMinTxDelay = 50;
        #endregion
        #region Attributes
        DebugLogger iLogger = new DebugLogger();
        MySerialPort iSerialPort;
        ZaltelioThread iReceiveThread;
        byte[] iRxBuffer = new byte[1024];
        CommsSecurity iTxSecurity;
        MessageBuilder iMessageBuilder;
        ChannelBusyMonitor iChannelBusyMonitor;
        /// <summary>
        /// Held by Send, ChangeRadioChannel, RadioVoiceVolumeChanged and each read pass of
        /// ReceiveLoop, so only one of them touches the port at a time.
        /// </summary>
        object iSystemModeLock = new object();
        byte[] iRxHeader;
        byte[] iTxHeader;
        bool iReceiveThreadRunning = true;
        /// <summary>
        /// True while a channel or volume change is running; together with iCommandMode it makes
        /// AvailableForDataComms false, which parks the receive thread and makes Send return false.
        /// </summary>
        bool iSystemMode;
        bool iCommandMode;
        bool iRxData;
        bool iRxSyncDetected;
        int iRxHeaderIndex;
        /// <summary>
        /// 0xFF marks the channel as unknown, so the first ChangeRadioChannel call, and any call
        /// after a failed change, never takes the "already on this channel" shortcut.
        /// </summary>
        byte iCurrentChannel = 0xFF;
        /// <summary>
        /// The channel SetDefaultChannel and Start return to; voice channel changes do not
        /// overwrite it.
        /// </summary>
        byte iLastDataChannel;
        bool iVoice;
        bool iUseTransparentMode;
        /// <summary>
        /// Held on the radio's 0 to 25 scale, not the caller's scale.
        /// </summary>
        int iVolumeLevel = KMaxVoiceVolumeLevel;
        bool iSerialPortOpen;
        CradleModemTranceiver iCradleModemTranceiver;
        /// <summary>
        /// Tick count of the last write, shared by the 50 ms write pacing and the escape idle wait.
        /// </summary>
        int iLastTxTime = Environment.TickCount;
        #endregion

        #region Construction and Destruction
        /// <summary>
        /// Constructor
        /// </summary>
		/// <param name="aUseTransparentMode">TRUE - use normal RS232 data mode<br/> FALSE - use CRADLE mode</param>
		/// <param name="aInitialChannel">Initial channel</param>
        public HighSpeedModemTransceiver(bool aUseTransparentMode, byte aInitialChannel, IChannelBusyObserver aChannelBusyObserver)
        {
            iLogger.Open(@"\HighSpeedModemTransceiver.log");
            iUseTransparentMode = aUseTransparentMode;
            // The observer is given to the busy monitor only in transparent mode and to the cradle
            // transceiver only in the other mode, so exactly one of them reports channel busy.
            iChannelBusyMonitor = new ChannelBusyMonitor(iUseTransparentMode ? aChannelBusyObserver : null);
            iSerialPort = MySerialPort.Create(Configuration.Current.Radio.ComPort);
            Device.Current.RadioSerialPort = iSerialPort;
            iRxHeader = BuildSyncHeader(Configuration.Current.Radio.RxSyncWord, Configuration.Current.Radio.RxSyntWord);
            iTxHeader = BuildSyncHeader(Configuration.Current.Radio.TxSyncWord, Configuration.Current.Radio.TxSyntWord);
            iTxSecurity = CommsSecurity.Create(Configuration.Current.Comm.SecurityLevel);
            iMessageBuilder = new MessageBuilder(Configuration.Current.Comm.SecurityLevel);
            iLastDataChannel = aInitialChannel;
            iCradleModemTranceiver = new CradleModemTranceiver(0, iUseTransparentMode ? null : aChannelBusyObserver);
            if (Configuration.Current.Command.SettingsMap == 4)
            {
                CradleController.Instance.HsrPower = true;
            }
        }
        #endregion

        #region RadioTransceiver overrides
        /// <summary>
        /// The radio tranceiver must override this to do any start...
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            // Only on a successful open is the port marked open and a receive path set up; on
            // failure nothing is started and false is returned.
            if (iSerialPort.Open(Configuration.Current.Radio.ComPortBaudRate, 100, 10, 1000))
            {
                iSerialPort.StartPulseCount();
                iSerialPortOpen = true;
                if (iUseTransparentMode)
                {
                    StartReceiveThread();
                }
                else
                {
                    // In the other mode no receive thread is started; messages arrive through the
                    // cradle transceiver's event instead.
                    iCradleModemTranceiver.MessageReceived += OnMessageReceived;
                }
                iCradleModemTranceiver.Start();
                // Because iCurrentChannel starts at 0xFF this always performs a real channel
                // switch, which also leaves the modem in transparent mode when that mode is used.
                ChangeRadioChannel(iLastDataChannel, Globals.ChannelChangeFlags.None);
                return true;
            }
            return false;
        }

        public override void Stop()
        {
            CradleController.Instance.SetPowerOutput(false);
            // The receive thread is stopped and joined before the port is closed, so the loop is
            // not reading from a closed port.
            StopReceiveThread();
            iCradleModemTranceiver.Stop();
            iSerialPortOpen = false;
            if (iSerialPort != null)
            {
                iSerialPort.StopPulseCount();
                iSerialPort.Close();
            }
        }

        public override bool Send(byte[] msg, bool aIsAck)
        {
            // In the other mode the cradle transceiver does all the sending and none of the
            // locking or busy checks below apply.
            if (!iUseTransparentMode)
            {
                return iCradleModemTranceiver.Send(msg, aIsAck);
            }    
            
            bool msgSent = false;
            lock (iSystemModeLock)
            {
                // No write happens while a command exchange has the modem in system or command
                // mode; the caller then gets false and the message is not kept.
                if (AvailableForDataComms())
                {
                    // Acknowledgements are sent even when the channel is reported busy; other
                    // messages wait for a free channel.
                    if (aIsAck || !iChannelBusyMonitor.ChannelBusy)
                    {
                        byte[] txPacket = BuildTxPacket(msg);
                        iLogger.Log("TX {0} bytes", txPacket.Length);
                        WriteDirect(txPacket);
                        msgSent = true;
                        iChannelBusyMonitor.ResetBusyTimeout();
                    }
                }
            }
            return msgSent;
        }

        public override bool ChangeRadioChannel(byte aChannel, Globals.ChannelChangeFlags aFlags)
        {
            
            lock (iSystemModeLock)
            {
                // Set before anything else so the receive thread stops reading and does not
                // consume the modem's command replies.
                iSystemMode = true;
                bool voice = (aFlags & Globals.ChannelChangeFlags.SetVoiceTransmit) > 0;
                // Asking for the channel and voice/data mode already in use returns success
                // without touching the radio.
                if (iCurrentChannel == aChannel && iVoice == voice)
                {
                    iSystemMode = false;
                    return true;
                }
                CradleController.Instance.SetOutputsBeforeChannelSelect(aFlags);
                iLogger.Log("Switching to channel {0} for {1}", aChannel, voice ? "voice" : "data");
                bool success = false;
                if (iSerialPortOpen)
                {
                    iVoice = voice;
                    iCurrentChannel = aChannel;
                    if (!voice)
                    {
                        iLastDataChannel = aChannel;
                    }
                    int attempt = 0;
                    // Up to 3 attempts, each of which runs TryToChangeChannel's 4 command/query
                    // rounds, so at most 12 channel commands are sent.
                    while (!success && attempt++ < 3)
                    {
                        SwitchToCommandMode();
                        if (TryToChangeChannel(aChannel))
                        {
                            success = true;
                        }
                        else if (attempt < 3)
                        {
                            // Clearing the flag makes the next attempt's SwitchToCommandMode send
                            // a fresh escape sequence instead of assuming command mode is still
                            // active.
                            iCommandMode = false;
                        }
                    }
                    if (!success)
                    {
                        // Marking the channel unknown makes a retry with the same channel go
                        // through the full switch rather than the shortcut.
                        iCurrentChannel = 0xFF;
                    }
                    // Voice mode reapplies the stored volume and stays in command mode; data mode
                    // returns to transparent mode so raw data can flow again.
                    if (voice)
                    {
                        SendEnableVolumeCommand();
                        SendVoiceVolumeChangeCommand(iVolumeLevel);
                    }
                    else
                    {
                        if (iUseTransparentMode)
                        {
                            SwitchToTransparentMode();
                        }
                    }
                }
                iLogger.Log("Channel change completed {0}", success ? "SUCCESS" : "FAIL");
                CradleController.Instance.SetOutputsAfterChannelSelect(aFlags);
                iSystemMode = false;
                return success;
            }
        }

        public override void SetDefaultChannel()
        {
            // Only acts when the radio is on a voice channel, returning it to the last data
            // channel.
            if (iVoice)
            {
                ChangeRadioChannel(iLastDataChannel, Globals.ChannelChangeFlags.None);
            }
        }

        public override void RadioVoiceVolumeChanged(int aLevel)
        {
            //the Trident HSR has 0 - 25 volume range
            lock (iSystemModeLock)
            {
                // Scales the caller's level to the radio's range with integer division, for
                // example 50 gives 50 * 25 / 100 = 12.
                iVolumeLevel = aLevel * KMaxVoiceVolumeLevel / 100;
                // When not on voice, or the port is closed, the level is only stored and is sent
                // on the next voice channel change.
                if (iVoice && iSerialPortOpen)
                {
                    iSystemMode = true;
                    SwitchToCommandMode();
                    SendEnableVolumeCommand();
                    SendVoiceVolumeChangeCommand(iVolumeLevel);
                    iSystemMode = false;
                }
            }
        }

        protected override void Dispose(bool aDisposing)
        {
            DisposeUtils.DisposeIfNotNull(ref iChannelBusyMonitor);
            DisposeUtils.DisposeIfNotNull(ref iCradleModemTranceiver);
        }
        #endregion

        #region Data comms
        private bool AvailableForDataComms()
        {
            return !iSystemMode && !iCommandMode;
        }

        /// <summary>
        /// Builds the big-endian byte sequence the receiver must match: sync word 0x1234 alone
        /// gives {0x12, 0x34}; with a nonzero second word 0xABCD it gives {0x12, 0x34, 0xAB, 0xCD}.
        /// A zero sync word gives null, which means no header is sent or expected.
        /// </summary>
        private byte[] BuildSyncHeader(ushort aSyncWord, ushort aSyntWord)
        {
            byte[] header = null;
            if (aSyncWord != 0)
            {
                if (aSyntWord != 0)
                {
                    header = new byte[4];
                    header[2] = (byte)(aSyntWord >> 8);
                    header[3] = (byte)(aSyntWord & 0xFF);
                }
                else
                {
                    header = new byte[2];
                }
                header[0] = (byte)(aSyncWord >> 8);
                header[1] = (byte)(aSyncWord & 0xFF);
            }
            return header;
        }

        /// <summary>
        /// Start the thread that is responsible for receiving data
        /// </summary>
        private void StartReceiveThread()
        {
            iReceiveThreadRunning = true;
            iReceiveThread = new ZaltelioThread("HighSpeedRadio", new System.Threading.ThreadStart(ReceiveLoop));
            iReceiveThread.Priority = System.Threading.ThreadPriority.Highest;
            iReceiveThread.Start();
        }

        /// <summary>
        /// Stop receive thread
        /// </summary>
        private void StopReceiveThread()
        {
            // The loop only sees the flag at the top of each pass, so Join can wait for a read
            // already in progress.
            iReceiveThreadRunning = false;
            if (iReceiveThread != null)
            {
                iReceiveThread.Join();
            }
        }

        /// <summary>
        /// Turn the message into encoded packet.
        /// </summary>
        /// <param name="aMsg">Message - body only</param>
        /// <returns>Encoded packet</returns>
        private byte[] BuildTxPacket(byte[] aMsg)
        {
            byte[] txPacket;
            byte[] msgPacket = PacketCoder.Encode(aMsg, iTxSecurity);
            // Without a configured header the encoded packet goes out as is; otherwise the header
            // bytes are placed in front of it.
            if (iTxHeader == null)
            {
                txPacket = msgPacket;
            }
            else
            {
                txPacket = new byte[iTxHeader.Length + msgPacket.Length];
                iTxHeader.CopyTo(txPacket, 0);
                msgPacket.CopyTo(txPacket, iTxHeader.Length);
            }
            return txPacket;
        }

        /// <summary>
        /// Loop to receive data until killed
        /// </summary>
        private void ReceiveLoop()
        {
            while (iReceiveThreadRunning)
            {
                // This unlocked check only avoids taking the lock while a command exchange is
                // busy; the check is repeated inside the lock because the mode can change in
                // between.
                if (AvailableForDataComms())
                {
                    uint bytesRead = 0;
                    OpSystem.HResult result;
                    lock (iSystemModeLock)
                    {
                        if (!AvailableForDataComms())
                        {
                            continue;
                        }
                        result = iSerialPort.Read(iRxBuffer, out bytesRead);
                        if (bytesRead > 0)
                        {
                            SetRxData(true);
                            string txt = string.Format("RX {0} bytes", bytesRead);
                            iLogger.Log(txt);
                            HandleRxData(bytesRead);
                            // Rx activity stays flagged while the builder is partway through a
                            // message, so the busy monitor sees the channel as in use until the
                            // message ends or fails.
                            SetRxData(iMessageBuilder.ExpectingMoreData);
                        }
                        else
                        {
                            SetRxData(false);
                        }
                    }
                    // Read errors other than "no data" back off for 100 ms so a failing port does
                    // not spin the loop.
                    if (result != OpSystem.HResult.S_OK && OpSystem.HResult.E_ERROR_SERIAL_NO_DATA != result)
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                }
                else
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
        }

        private void SetRxData(bool aRxData)
        {
            if (aRxData != iRxData)
            {
                iLogger.Log(aRxData ? "RX data active" : "RX data inactive");
                iRxData = aRxData;
                iChannelBusyMonitor.RxDataActive = aRxData;
            }
        }

        private void HandleRxData(uint aBytesRead)
        {
            for (uint loop = 0; loop < aBytesRead; loop++)
            {
                // Bytes reach the message builder only after a sync header has been matched, or
                // for every byte when no header is configured. The byte that completes the header
                // is not passed on, because this check runs before the header matching below.
                if (iRxSyncDetected || iRxHeader == null)
                {
                    MessageBuilder.DecodeResult result = iMessageBuilder.ProcessReceivedByte(iRxBuffer[loop]);
                    switch (result)
                    {
                        case MessageBuilder.DecodeResult.OK:
                            // When exactly the system header's worth of bytes has been decoded,
                            // those bytes go to the busy monitor before the rest of the message
                            // arrives.
                            if (iMessageBuilder.DecodedMessageLength == Configuration.Current.Comm.MessageSystemHeaderSize)
                            {
                                iChannelBusyMonitor.CheckSystemHeader(iMessageBuilder.DecodedMessage);
                            }
                            break;
                        case MessageBuilder.DecodeResult.MessageComplete:
                            iLogger.Log("Received {0} byte message", iMessageBuilder.DecodedMessageLength);
                            OnMessageReceived(iMessageBuilder.DecodedMessage);
                            iRxSyncDetected = false;
                            break;
                        case MessageBuilder.DecodeResult.UnexpectedStx:
                            // If the previous byte completed a header, the STX starts the new
                            // message and decoding carries on; otherwise the builder is reset and
                            // a new header must be found first.
                            if (iRxHeader != null && iRxHeaderIndex != iRxHeader.Length)
                            {
                                iLogger.Log("RX Unexpected STX - resetting");
                                iMessageBuilder.Reset();
                                iRxSyncDetected = false;
                            }
                            break;
                        // Corrupt escape sequences, bad CRCs and buffer overflows all drop sync,
                        // so decoding resumes only after the next full header.
                        default:
                            iRxSyncDetected = false;
                            break;
                    }
                }
                // Header matching runs on every byte, including bytes inside a message, and a full
                // match resets the index on the following byte so back-to-back headers are
                // detected.
                if (iRxHeader != null)
                {
                    if (iRxHeaderIndex == iRxHeader.Length)
                    {
                        iRxHeaderIndex = 0;
                    }
                    if (iRxHeader[iRxHeaderIndex] == iRxBuffer[loop])
                    {
                        ++iRxHeaderIndex;
                        if (iRxHeaderIndex == iRxHeader.Length)
                        {
                            iRxSyncDetected = true;
                        }
                    }
                    else
                    {
                        iRxHeaderIndex = 0;
                    }
                }
            }
        }
        #endregion

        #region Protocol
        private void SendChannelChangeCommand(byte aChannel)
        {
            string channelString = aChannel.ToString();
            int channelStringLength = channelString.Length;
            // The command is 'g', the channel's digit count as two digits, the channel, two
            // lowercase hex checksum characters and a carriage return; for channel 7 the text
            // "g017" sums to 255, giving checksum 01 and "g01701\r".
            string message = string.Format(@"g{0:00}{1}", channelStringLength, aChannel);
            //calculate checksum
            byte[] asciiMessage = System.Text.Encoding.ASCII.GetBytes(message);
            byte checksum = CalculateChecksum(asciiMessage);
            //build up entire command
            byte[] cmd = new byte[asciiMessage.Length + 3];
            int loop;
            for (loop = 0; loop < asciiMessage.Length; loop++)
            {
                cmd[loop] = asciiMessage[loop];
            }
            byte[] checksumHex = System.Text.Encoding.ASCII.GetBytes(checksum.ToString("x2"));
            cmd[asciiMessage.Length] = checksumHex[0];
            cmd[asciiMessage.Length + 1] = checksumHex[1];
            cmd[asciiMessage.Length + 2] = (byte)'\r';
            PurgeInput();
            iLogger.Log("SendChannelChangeCommand {0}", System.Text.Encoding.ASCII.GetString(cmd, 0, asciiMessage.Length + 2));
            WriteDirect(cmd);
            WaitForPrompt();
        }

        private void SendChannelQuery()
        {
            string cmd = "f03052a0\r";
            byte[] bcmd = System.Text.Encoding.ASCII.GetBytes(cmd);
            PurgeInput();
            iLogger.Log("SendChannelQuery {0}", System.Text.Encoding.ASCII.GetString(bcmd, 0, bcmd.Length - 1));
            WriteDirect(bcmd);            
        }

        private void SendEnableVolumeCommand()
        {
            //enables volume control
            string cmd = "f03011a5\r";
            byte[] bcmd = System.Text.Encoding.ASCII.GetBytes(cmd);
            PurgeInput();
            iLogger.Log("SendEnableVolumeCommand {0}", System.Text.Encoding.ASCII.GetString(bcmd, 0, bcmd.Length - 1));
            WriteDirect(bcmd);
            WaitForPrompt();
        }

        private void SendVoiceVolumeChangeCommand(int aLevel)
        {
            string levelString = aLevel.ToString();
            int levelStringLength = levelString.Length;
            // Level 12 gives "f040212", the 04 being the level's two digits plus 2; its bytes sum
            // to 399, 399 & 0xFF is 143, and 256 - 143 = 0x71, so "f04021271\r" is sent.
            string message = string.Format(@"f{0:00}02{1}", levelStringLength + 2, levelString);
            //calculate checksum
            byte[] asciiMessage = System.Text.Encoding.ASCII.GetBytes(message);
            byte checksum = CalculateChecksum(asciiMessage);
            //build up entire command
            byte[] cmd = new byte[asciiMessage.Length + 3];
            int loop;
            for (loop = 0; loop < asciiMessage.Length; loop++)
            {
                cmd[loop] = asciiMessage[loop];
            }
            byte[] checksumHex = System.Text.Encoding.ASCII.GetBytes(checksum.ToString("x2"));
            cmd[asciiMessage.Length] = checksumHex[0];
            cmd[asciiMessage.Length + 1] = checksumHex[1];
            cmd[asciiMessage.Length + 2] = (byte)'\r';
            PurgeInput();
            iLogger.Log("SendVoiceVolumeChangeCommand {0}", System.Text.Encoding.ASCII.GetString(cmd, 0, asciiMessage.Length + 2));
            WriteDirect(cmd);
            WaitForPrompt();
        }

        private void SwitchToCommandMode()
        {
            if (!iCommandMode)
            {
                iLogger.Log("Switching to command mode");
                // First tries an escape with at most 500 ms of idle wait; if no prompt comes
                // within 2000 ms it retries with the full idle wait.
                SendEscapeSequence(EscapeIdleTimeShort);
                if (WaitForPrompt(EscapeIdleTimeFull))
                {
                    iLogger.Log("Quick escape worked ok");
                }
                else
                {
                    iLogger.Log("Quick escape failed - trying full escape");
                    SendEscapeSequence(EscapeIdleTimeFull);
                    WaitForPrompt(EscapeIdleTimeFull);
                }
                // Command mode is assumed even if neither escape got a prompt; a failed channel
                // change then clears it again.
                iCommandMode = true;
            }
        }

        private void SwitchToTransparentMode()
        {
            // A prompt within 1000 ms ends the loop with command mode cleared; without one the
            // modem is escaped back into command mode and the loop stops, leaving iCommandMode
            // true so data comms stay blocked.
            while (iCommandMode)
            {
                iLogger.Log("Switching to transparent mode");
                PurgeInput();
                byte[] cmd = System.Text.Encoding.ASCII.GetBytes("t02+Hb7\r");
                WriteDirect(cmd);
                iCommandMode = false;
                if (!WaitForPrompt(1000))
                {
                    SwitchToCommandMode();
                    break;
                }
            }
        }

        private void SendEscapeSequence(int aMaxTimeToWait)
        {
            // Waits until 2000 ms have passed since the last write, capped at aMaxTimeToWait; for
            // example, 300 ms after a write with a 500 ms cap it sleeps 500 ms, not 1700.
            int txInterval = Environment.TickCount - iLastTxTime;
            if (txInterval < EscapeIdleTimeFull)
            {
                int toWait = EscapeIdleTimeFull - txInterval;
                if (toWait > aMaxTimeToWait)
                {
                    toWait = aMaxTimeToWait;
                }
                System.Threading.Thread.Sleep(toWait);
            }
            PurgeInput();
            iLogger.Log("SendEscapeSequence");
            WriteDirect(System.Text.Encoding.ASCII.GetBytes("+++"));
        }

        private bool TryToChangeChannel(byte aChannel)
        {
            // Each round sends the change, queries the channel and accepts it only when the
            // reported channel matches; a wrong or missing report leads to another round.
            for (int loop = 0; loop < 4; loop++)
            {
                SendChannelChangeCommand(aChannel);                
                SendChannelQuery();
                if (WaitForChannelConfirmation(aChannel, 1000))
                {
                    return true;
                }
            }
            return false;
        }

        private bool WaitForPrompt()
        {
            return WaitForPrompt(100);
        }

        private bool WaitForPrompt(int aTimeout)
        {
            byte[] rxByte = new byte[1];
            int startTime = Environment.TickCount;
            // Int subtraction of tick counts keeps the elapsed time correct when the tick counter
            // wraps.
            while (Environment.TickCount - startTime < aTimeout)
            {
                uint bytesRead = ReadDirect(ref rxByte);
                for (int loop = 0; loop < bytesRead; loop++)
                {
                    // Only '.' counts as the prompt; any other byte is logged and skipped.
                    if (rxByte[loop] == '.')
                    {
                        return true;
                    }
                    else
                    {
                        iLogger.Log("WaitForPrompt - unexpected data {0:X2}", rxByte[loop]);
                    }
                }
            }
            iLogger.Log("WaitForPrompt FAIL");
            return false;
        }

        private bool WaitForChannelConfirmation(byte aChannel, int aTimeoutMillisecs)
        {
            string receivedText = string.Empty;
            // The loop runs aTimeoutMillisecs / 500 reads, so 1000 gives two reads; how long each
            // read takes depends on the port's read timeout, not this counter.
            for (int waited = 0; waited < aTimeoutMillisecs; waited += EscapeIdleTimeShort)
            {
                uint bytesRead = ReadDirect(ref iRxBuffer);
                receivedText += System.Text.Encoding.ASCII.GetString(iRxBuffer, 0, (int)bytesRead);
                // Everything before a 'p' is dropped so the reply is parsed from its start.
                while (receivedText.Length > 0 && receivedText[0] != 'p')
                {
                    receivedText = receivedText.Remove(0, 1);
                }
                int channel = -1;
                if (GetChannelFromResponse(receivedText, out channel))
                {
                    if (channel == aChannel)
                    {
                        return true;
                    }
                    else
                    {
                        iLogger.Log("WaitForChannelConfirmation FAIL wrong channel {0}", channel);
                        return false;
                    }
                }
                else
                {                                        
                    // Text of 8 or more characters that does not parse loses its first character,
                    // so the next pass searches for a later 'p'.
                    if (receivedText.Length >= 8)
                    {
                        receivedText = receivedText.Remove(0, 1);
                    }                    
                }
            }
            iLogger.Log("WaitForChannelConfirmation FAIL");
            return false;
        }

        private bool GetChannelFromResponse(string aData, out int aChannel)
        {
            try
            {
                // "p0421" replies carry a one-digit channel at index 6 and "p0521" replies a
                // two-digit channel at indexes 6 and 7; the character at index 5 is skipped. A
                // parse error falls through to a false result with channel 0.
                if (aData.Length >= 7 && aData.StartsWith("p0421"))
                {
                    aChannel = Int32.Parse(aData.Substring(6, 1));
                    return true;
                }
                if (aData.Length >= 8 && aData.StartsWith("p0521"))
                {
                    aChannel = Int32.Parse(aData.Substring(6, 2));
                    return true;
                }
            }
            catch
            {
            }
            aChannel = 0;
            return false;
        }

        private byte CalculateChecksum(byte[] aData)
        {
            int checksum = 0;
            for (int loop = 0; loop < aData.Length; loop++)
            {
                checksum += aData[loop];
            }
            checksum &= 0xFF;
            // Returns the two's complement of the byte sum, so message bytes plus checksum add to
            // 0 mod 256; a sum of 255 gives 1.
            return (byte)(0 - checksum);
        }
        #endregion

        #region Serial port UDIs
        private void PurgeInput()
        {
        }

        /// <summary>
        /// Use this read function for direct access, ensures atomic read operations
        /// </summary>
        /// <param name="aRxBuffer">Receive buffer pointer</param>
        /// <returns>Bytes read</returns>
        private uint ReadDirect(ref byte[] aRxBuffer)
        {
            uint bytesRead;
            OpSystem.HResult result = iSerialPort.Read(aRxBuffer, out bytesRead);
            // Errors are only logged; the caller still gets whatever byte count the read reported.
            if (result != OpSystem.HResult.S_OK)
            {
                iLogger.Log("ReadDirect error {0}", result);
            }
            return bytesRead;
        }

        /// <summary>
        /// Use this write function for direct access, ensures atomic write operations
        /// </summary>
        /// <param name="aTxBuffer">Transmit buffer pointer</param>
        private void WriteDirect(byte[] aTxBuffer)
        {
            // Sleeps for the rest of the 50 ms gap since the previous write, for example 20 ms
            // after the last write it sleeps 30 ms.
            int txInterval = Environment.TickCount - iLastTxTime;
            if (txInterval < KMinTxDelay)
            {
                System.Threading.Thread.Sleep(KMinTxDelay - txInterval);
            }
            iSerialPort.Write(aTxBuffer);
            iLastTxTime = Environment.TickCount;
        }
        #endregion
    }
}
