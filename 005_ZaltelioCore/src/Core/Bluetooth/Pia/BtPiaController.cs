using System;

using Zaltelio.Core.Threading;
using Zaltelio.Devices;

namespace Zaltelio.Core.Bluetooth.Pia
{
    /// <summary>
    /// SeatSensorGpIn must be 2, 3, 5, 6 or 7 (7 is the meter input). Any other value gives an
    /// empty mask, so SeatSensorState stays false.
    /// </summary>
    public class BtPiaConfig
    {
        public byte SeatSensorGpIn;
        public bool EnableBtPiaRelay;
        public bool Require1200Baud;
    }
    /// <summary>
    /// Drives the 380 over the BTPIA link. It configures the unit on connect, keeps the outputs in
    /// step, polls the inputs, relays serial data and updates the firmware. Only OnConnected and
    /// OnReceive on the BluetoothPia thread drive it.
    /// </summary>
    public class BtPiaController : BtPiaProtocolHandler
    {
        private const int KFirmwareVersion = 7;

        // BTPIA message bytes during normal operation.
        private const byte ACK = 0x06;                  // Standard ASCII <ACK>.
        private const byte NACK = 0x15;                 // Standard ASCII <NACK>.
        private const byte KCommandReadGpio = 0x20;     // Command to read GPIO inputs and optionally write outputs.
        private const byte KCommandWriteGpio = 0x21;    // Command to write all GPIO outputs.
        private const byte KCommandWriteGpioUpdateRate = 0x23; // Command to write GPIO Update Rate.
        private const byte KCommandWriteGpioChangeMask = 0x25; // Command to write GPIO Change Mask.
        private const byte KCommandOpenCom = 0x28;      // Command to open communications to the 380 using the provided baud rate.
        private const byte KCommandCloseCom = 0x29;     // Command to close the current COM port.
        private const byte KCommandWriteCom = 0x2A;     // Command to write data to the COM port.
        private const byte KCommandComBuffFree = 0x2B;  // Command to check the free space in the send buffer.
        private const byte KCommandReadCom = 0x2C;      // Command to read data from the COM port.

        // BTPIA message bytes during programming.
        private const byte KCommandWritePageImage = 0x32;    // Command to erase current page (if any) and to write new page (and temporarily store in RAM) and to "prime" for flashing.
        private const byte KCommandEraseImagePages = 0x33;   // Command to erase image pages data from p_start to p_last.
        private const byte KCommandCalcImageChecksum = 0x34; // Command to calculate image checksum.
        private const byte KCommandImageProgram = 0x35;      // Command to program image pages.

        private const byte KCommandReadVersionInfo = 0x36;   // Command to read the version info
        private const byte KCommandWriteDropTimes = 0x38;    // Command to write the drop times to the flash eeprom


        // Output masks
        private const byte KOutputRoofLight = 0x40;

        // Input masks.
        private const byte KInputGpi2 = 0x01;    // GPI 2.
        private const byte KInputGpi3 = 0x02;    // GPI 3.
        private const byte KInputGpi5 = 0x04;    // GPI 5.
        private const byte KInputGpi6 = 0x08;    // GPI 6.
        private const byte KInputMeter = 0x10;   // Meter

        // Masks for reporting change.
        private const byte KInputReportMask = 0x11;

        // Communication constant parameters.
        private const int KMaxSerialWrite = 0x102;
        /// <summary>
        /// After 5 s without a valid message the link counts as lost. After 2 s without sending,
        /// OnReceive sends a poll so the 380 keeps replying.
        /// </summary>
        private const int KMaxNoReceiveTime = 5000;
        private const int KMaxNoTransmitTime = 2000;

        private BtPiaSerialState iSerialState = new BtPiaSerialState();
        private BluetoothPia iBluetoothPia;
        private BtPiaProgrammer iProgrammer = new BtPiaProgrammer();
        private BtPiaRelay iRelay = new BtPiaRelay();
        private byte[] iTempBuffer = new byte[KMaxSerialWrite];
        private int iFlashPage;

        private object iGpioLock = new object();
        private bool iNeedLatestFirmware;
        private bool iConfigured;
        private bool iInputReady;   // Set true when we have received first valid inputs
        private bool iOutputsChanged;
        private ThreadSafeInt iLastRxTime = new ThreadSafeInt();
        private ThreadSafeInt iLastTxTime = new ThreadSafeInt();
        private bool iLostConnection = true;

        /// <summary>
        /// The roof light output starts on.
        /// </summary>
        private byte iSystemOutputs = KOutputRoofLight;
        private byte iSystemInputs;
        private byte iSeatSensorInputMask;

        public static BtPiaController Instance { get { return iInstance; } }

        public bool Configured { get { return iConfigured; } }
        public bool Connected { get { return !iLostConnection; } }
        public bool InputReady { get { return iInputReady; } }
        public bool MeterState { get { return (iSystemInputs & KInputMeter) != 0; } }
        public bool PanicButtonPressed { get { return (iSystemInputs & KInputGpi2) != 0; } }
        public bool SeatSensorState { get { return (iSystemInputs & iSeatSensorInputMask) != 0; } }
        
        public void Start(BluetoothPia aBluetoothPia, BtPiaConfig aConfig)
        {
            // Both timers start now so the 5 s loss check doesn't fire on the first pass.
            iLastRxTime.Value = Environment.TickCount;
            iLastTxTime.Value = Environment.TickCount;
            // Either feature needs the current firmware. Without them, version 5 is also accepted
            // (see NeedFirmwareUpdate).
            iNeedLatestFirmware = aConfig.EnableBtPiaRelay || aConfig.Require1200Baud;
            iConfigured = false;
            iOutputsChanged = true; // Ensure that initial outputs are set

            // get the mask of the input to use for the seat sensor
            iSeatSensorInputMask = GetInputMask(aConfig.SeatSensorGpIn);

            // optionally enable RPSTeq support
            if (aConfig.EnableBtPiaRelay)
            {
                iRelay.Start();
            }

            // The link thread starts last, after every field its first OnReceive uses has been
            // set.
            iBluetoothPia = aBluetoothPia;
            iBluetoothPia.Start();
        }
        /// <summary>
        /// Marks the link lost at once, so Configured and Connected read false before the thread
        /// has stopped.
        /// </summary>
        public void Stop()
        {
            iRelay.Stop();
            if (iBluetoothPia != null)
            {
                iBluetoothPia.Stop();
            }
            OnLostConnection();
        }
        public void SetRoofLight(bool aOn)
        {
            SetOutputs(KOutputRoofLight, aOn);
        }
        #region Called by BluetoothPia
        internal void OnConnected()
        {
            iLastRxTime.Value = Environment.TickCount;
            iLostConnection = false;
            iLogger.Log("Connected");
        }
        /// <summary>
        /// Runs about every 100 ms on the link thread, even with no data. One pass parses input,
        /// checks the receive timeout, pushes changed outputs, services the serial relay, then
        /// sends a poll if idle. Returns true once the link is lost.
        /// </summary>
        internal bool OnReceive(byte[] aData, int aLength)
        {
            // If we have received incoming stuff...
            if (aLength > 0)
            {
                OnDataReceived(aData, aLength);
            }
            // If connection has died....
            if (Environment.TickCount - iLastRxTime.Value > KMaxNoReceiveTime)
            {
                OnLostConnection();
            }
            // Outputs go out only after configuration. The flag stays set until then, so the first
            // configured pass sends them.
            if (iConfigured && iOutputsChanged)
            {
                iOutputsChanged = false;
                byte[] command = new byte[2];
                command[0] = (byte)KCommandWriteGpio;
                command[1] = (byte)iSystemOutputs;
                SendMessage(command, 2);
            }
            if (iSerialState.Configured)
            {
                // If space available in 380 serial buffer then check if data to send.
                if (iSerialState.TxFree < iTempBuffer.Length)
                {
                    byte[] command = new byte[1];
                    command[0] = (byte)KCommandComBuffFree;
                    SendMessage(command, 1);
                }
                else
                {
                    int bytesFetched = iSerialState.GetTxData(iTempBuffer);
                    if (bytesFetched > 0)
                    {
                        byte[] command = new byte[bytesFetched + 1];
                        command[0] = (byte)KCommandWriteCom;
                        Buffer.BlockCopy(iTempBuffer, 0, command, 1, bytesFetched);
                        SendMessage(command, bytesFetched + 1);
                        // Update free space.  Note that this is "safe" only if specification for 380
                        // is that up to 257 bytes will always be accepted.  This is true and documented in
                        // spreadsheet SG-013 v1.2 which contains the spec for the 380 since it is believed
                        // to be specifically targeted at the firmware being developed here but needs to be consulted
                        // in case anything significant changes.
                        iSerialState.TxFree -= bytesFetched;
                    }
                }
            }
            else
            {
                // The serial port opens only once the 380 is configured and a client has attached.
                // The ACK to OpenCom sets iSerialState.Configured.
                if (iConfigured && iSerialState.Attached)
                {
                    byte[] command = new byte[2];
                    command[0] = (byte)KCommandOpenCom;
                    command[1] = (byte)iSerialState.BaudRate;
                    SendMessage(command, 2);
                }
            }
            // The idle message is both a keep-alive and a step driver. While programming it
            // resends the current flash step. Before configuration it asks for the version, whose
            // reply starts the configuration chain.
            if (Environment.TickCount - iLastTxTime.Value > KMaxNoTransmitTime)
            {
                if (iProgrammer.Programming)
                {
                    Flash();
                }
                else if (iConfigured)
                {
                    byte[] command = new byte[1];
                    command[0] = (byte)KCommandReadGpio;
                    SendMessage(command, 1);
                }
                else
                {
                    byte[] command = new byte[1];
                    command[0] = (byte)KCommandReadVersionInfo;
                    SendMessage(command, 1);
                }
            }
            return iLostConnection;
        }
        #endregion
        #region Called by external BTPIA interface.
        /// <summary>
        /// Returns null for any index other than 1 or when Attach rejects the settings.
        /// </summary>
        internal BtPiaSerialState SerialAttach(int aIndex, int aBaudRate, int aReadTimeout, int aWriteTimeout)
        {
            // Currently the CVS does not support opening the CVS serial port.
            if (aIndex == 1 && iSerialState.Attach(aBaudRate, aReadTimeout, aWriteTimeout))
            {
                return iSerialState;
            }
            return null;
        }
        #endregion
        #region BtPiaProtocolhandler overrides
        protected override void OnError(String aError)
        {
        }
        /// <summary>
        /// Bit 7 clear marks a message the 380 started, which is ACKed before handling. Bit 7 set
        /// marks a reply to one of ours, handled under the same command after masking.
        /// </summary>
        protected override void OnMessageReceived(byte[] aMessage, int aLength)
        {
            iLastRxTime.Value = Environment.TickCount;
            // Is it a command from the 380?
            if ((aMessage[0] & 0x80) == 0)
            {
                // Yes so ACK it.
                SendAck(aMessage[0]);
            }
            byte command = (byte)(aMessage[0] & 0x7f);
            switch (command)
            {
                case KCommandReadGpio:
                    if (aLength > 2)
                    {
                        HandleGpio(aMessage[1], aMessage[2]);
                    }
                    break;
                case KCommandComBuffFree:
                    if (aLength > 2)
                    {
                        // Big-endian: 0x01, 0x02 gives 258.
                        iSerialState.TxFree = (aMessage[1] << 8 | aMessage[2]);
                        iLogger.Log("Serial TX free = {0}", iSerialState.TxFree);
                    }
                    break;
                case KCommandReadCom:
                    // The payload excludes the command byte.
                    iSerialState.OnRxData(aMessage, 1, aLength - 1);
                    break;
                case KCommandCalcImageChecksum:
                    HandleFlashChecksum(aMessage, aLength);
                    break;
                case KCommandReadVersionInfo:
                    HandleVersionInfo(aMessage, aLength);
                    break;
                // Any other command matters only as a reply whose second byte is ACK or NACK;
                // anything else is ignored.
                default:
                    // Is it an ACK/NAC?
                    if (aLength > 1)
                    {
                        if (ACK == aMessage[1])
                        {
                            HandleAck(command);
                        }
                        else if (NACK == aMessage[1])
                        {
                            HandleNack(command);
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Abstract method called by base class to transmit a message.
        /// </summary>
        protected override void SendData(byte[] aData, int aLength)
        {
            // The time is recorded even when no link exists, so the idle timer restarts anyway.
            iLastTxTime.Value = Environment.TickCount;
            // Quit if we are not yet initialised: THIS SHOULD NOT HAPPEN
            if (iBluetoothPia != null)
            {
                iBluetoothPia.Send(aData, aLength);
            }
        }
        #endregion
        #region Private methods
        #region Lost connection logic
        /// <summary>
        /// Called when we lose connection to 380.
        /// </summary>
        private void OnLostConnection()
        {
            // Restarting the receive timer stops OnReceive from reporting the loss again at once.
            // iOutputsChanged makes the outputs be resent after the next configuration.
            iLastRxTime.Value = Environment.TickCount;
            iConfigured = false;
            iSerialState.Configured = false;
            iOutputsChanged = true;
            iLostConnection = true;
        }
        #endregion
        #region Message handling methods
        /// <summary>
        /// Send ACK to 380.
        /// </summary>
        private void SendAck(byte aCommand)
        {
            // The reply form has bit 7 set, e.g. 0x20 is acknowledged as 0xA0 followed by ACK.
            aCommand |= 0x80;
            byte[] ackCommand = { aCommand, ACK };
            SendMessage(ackCommand, ackCommand.Length);
        }
        /// <summary>
        /// Process ACK received from 380.
        /// </summary>
        private void HandleAck(byte aCommand)
        {
            iLogger.Log("Got ack for command 0x{0:X2}", aCommand);
            switch (aCommand)
            {
                case KCommandWriteGpioUpdateRate:
                    // The mask is the seat sensor input plus the always-reported inputs, with a
                    // zero third byte.
                    byte[] command = new byte[3] { KCommandWriteGpioChangeMask, (byte)(iSeatSensorInputMask | KInputReportMask), 0 };
                    SendMessage(command, 3);
                    break;
                case KCommandWriteGpioChangeMask:
                    // Everything is initialized. All messages will be ACKed from now on.
                    iConfigured = true;
                    break;
                case KCommandOpenCom:
                    iSerialState.Configured = true;
                    break;
                case KCommandWritePageImage:
                    iFlashPage++;
                    Flash();
                    break;
                case KCommandEraseImagePages:
                    byte[] checksumMessage = { KCommandCalcImageChecksum };
                    SendMessage(checksumMessage, 1);
                    break;
                case KCommandImageProgram:
                    iLogger.Log("Programming complete");
                    iProgrammer.Stop();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Process NAK received from 380.
        /// </summary>
        private void HandleNack(byte aCommand)
        {
            iLogger.Log("Got nack for command 0x{0:X2}", aCommand);
        }
        /// <summary>
        /// A mismatch with the 380's outputs sets iOutputsChanged so the next pass rewrites ours.
        /// The reported outputs are never adopted.
        /// </summary>
        private void HandleGpio(byte aOutputs, byte aInputs)
        {
            if (iSystemOutputs != aOutputs)
            {
                iOutputsChanged = true;
            }
            iSystemInputs = aInputs;
            iInputReady = true;
            // Inputs are stored before the monitor runs, because it reads them through the
            // properties.
            Device.Current.HardwareInputMonitor.Monitor();
        }
        private void HandleFlashChecksum(byte[] aMessage, int aLength)
        {
            // Ignored unless programming is active and both checksum bytes are present.
            if (aLength > 2 && iProgrammer.Programming)
            {
                int checksum = iProgrammer.CalculateChecksum();
                int readChecksum = (aMessage[1] << 8) + aMessage[2];
                if (readChecksum == checksum)
                {
                    byte[] command = new byte[3];
                    command[0] = KCommandImageProgram;
                    // The program command echoes the checksum back.
                    command[1] = aMessage[1];
                    command[2] = aMessage[2];
                    SendMessage(command, 3);
                }
                else
                {
                    iLogger.Log("Checksum error: received {0}, calculated {1}", readChecksum, checksum);
                    // On a mismatch the whole image is written again from page 0.
                    iFlashPage = 0;
                    Flash();
                }
            }
        }
        /// <summary>
        /// Missing fields count as 0, so a short reply reads as version 0, which triggers an
        /// update.
        /// </summary>
        private void HandleVersionInfo(byte[] aMessage, int aLength)
        {
            int bootCount = 0;
            int firmwareVersion = 0;
            if (aLength > 2)
            {
                bootCount = (aMessage[1] << 8) + (aMessage[2]);
            }
            if (aLength > 4)
            {
                firmwareVersion = (aMessage[3] << 8) + (aMessage[4]);
            }
            iLogger.Log("Firmware version {0}, boot count {1}", firmwareVersion, bootCount);
            if (!NeedFirmwareUpdate(firmwareVersion))
            {
                // 10000 is sent big-endian as 0x27, 0x10.
                byte[] command = { KCommandWriteGpioUpdateRate, (byte)((short)10000 >> 8), (byte)(((short)10000) & 0xff) };
                SendMessage(command, 3);
            }
            else if (iProgrammer.Start())
            {
                iLogger.Log("Updating to version {0}", KFirmwareVersion);
                iFlashPage = 0;
                Flash();
            }
        }
        #endregion
        /// <summary>
        /// Version 7 never needs an update. Version 5 is kept unless a feature needs the latest
        /// firmware. Any other version is updated.
        /// </summary>
        private bool NeedFirmwareUpdate(int aCurrentVersion)
        {
            if (KFirmwareVersion == aCurrentVersion)
            {
                return false;
            }
            return ((5 != aCurrentVersion) || iNeedLatestFirmware);
        }
        /// <summary>
        /// Pages 0 to pages-1 go one per ACK, the erase command follows at iFlashPage == pages, and
        /// nothing is sent past that.
        /// </summary>
        private void Flash()
        {
            int pages = iProgrammer.Pages;

            if (iFlashPage < pages)
            {
                byte[] flashMessage = iProgrammer.GetPage(KCommandWritePageImage, iFlashPage);
                SendMessage(flashMessage, flashMessage.Length);
            }
            else if (iFlashPage == pages)
            {
                // The high byte is always 0 and the low byte is the page count, which fits because
                // the image holds at most 120 pages, e.g. 0x00, 0x78.
                byte[] eraseCommand = {
                                          KCommandEraseImagePages,
                                          (byte)((short)0 >> 8),
                                          (byte)(((short)pages) & 0xff),
                                      };
                SendMessage(eraseCommand, 3);
            }
        }
        /// <summary>
        /// Only the bit change is locked. The flag is set afterwards for the link thread's next
        /// pass.
        /// </summary>
        private void SetOutputs(byte aMask, bool aSet)
        {
            lock (iGpioLock)
            {
                if (aSet)
                {
                    iSystemOutputs |= aMask;
                }
                else
                {
                    iSystemOutputs &= (byte)~aMask;
                }
            }
            iOutputsChanged = true;
        }
        private byte GetInputMask(byte aGpIn)
        {
            switch (aGpIn)
            {
                case 2:
                    return KInputGpi2;

                case 3:
                    return KInputGpi3;

                case 5:
                    return KInputGpi5;

                case 6:
                    return KInputGpi6;

                case 7:
                    return KInputMeter;

                default:
                    return 0;
            }
        }
        #endregion
        #region Constructor
        public BtPiaController()
        {
        }
        private static BtPiaController iInstance = new BtPiaController();
        #endregion
    }
    /// <summary>
    /// Supplies hardware inputs from the last GPIO byte the 380 reported.
    /// </summary>
    public class BtPiaInputMonitor : HardwareInputMonitor
    {
        public override void Monitor()
        {
            // Latches true after the controller's first input report and stays true.
            if (!iInputReady)
            {
                if (BtPiaController.Instance.InputReady)
                {
                    iInputReady = true;
                }
            }
            base.Monitor();
        }
        protected override bool ReadPanicButtonState()
        {
            return BtPiaController.Instance.PanicButtonPressed;
        }
        protected override bool ReadMeterState()
        {
            // invert the state so it is compatible with the 91X0
            return (!BtPiaController.Instance.MeterState);
        }
        protected override bool ReadSeatSensorState()
        {
            return BtPiaController.Instance.SeatSensorState;
        }
    }
}
