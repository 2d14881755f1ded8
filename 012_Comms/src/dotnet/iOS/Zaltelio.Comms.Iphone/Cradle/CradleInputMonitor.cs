/*
 * Tracks cradle inputs for the HardwareInputMonitor base class by caching the bits reported in
 * cradle input change messages and returning them from the Read overrides. EnableRadio registers
 * it as a CradleController client, after which OnCradleInputChange updates the carrier, panic,
 * meter and seat sensor flags and sets iInputReady. The cradle is detected as 1-Wire when a PIC
 * version other than 0xFF is read, otherwise as serial when COM6 exists. The type then decides how
 * the roof light is driven and whether Monitor polls the seat sensor over 1-Wire. The seat sensor
 * can also come from the panic button or meter input when configured on GP input 2 or 7.
 */
using Zaltelio.Core.Ports;
using Zaltelio.Devices;
using Zaltelio.Parameters;

namespace Zaltelio.Comms.Cradle
{
    /// <summary>
    /// Monitors cradle inputs
    /// </summary>
    public class CradleInputMonitor : HardwareInputMonitor, ICradleClient
    {
        #region Fields

        /// <summary>
        /// Bits of the input change mask and state bytes forwarded by CradleController.
        /// </summary>
        private const byte RadioControlInputMaskCarrierActive = (byte)2;
        private const byte RadioControlInputMaskPanicButton = (byte)8;
        private const byte RadioControlInputMaskMeter = (byte)16;
        private const byte RadioControlInputMaskSeatSensor = (byte)32;
        
        private SharedSerialPort iRoofLightPort;
        private CradleInputHandler iSeatSensorHandler;
        private int iCarrierDetectTime;
        private bool iRoofLightInitialised;
        private bool iCarrierDetect;
        private bool iPanicButton;
        private bool iMeter;
        private bool iSeatSensorState;
        private byte iSeatSensorGpIn;
        
        #endregion
        
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public CradleInputMonitor()
        {
            // Starting the carrier time at construction makes RadioSignalDetected report true for
            // the first interval after start-up, even with no carrier yet.
            iCarrierDetectTime = System.Environment.TickCount;
        }

        public override void EnableRadio()
        {
            CradleController.Instance.AddClient(this);
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Detects the type of cradle attached, whether it is a new 1-Wire cradle, an original serial cradle, or neither
        /// </summary>
        public override void DetectCradleType()
        {
            if (Device.Current.OneWireInterface != null)
            {
                // Look for a new cradle with 1-wire electronics
                byte id = 0xFF;
                if (Device.Current.OneWireInterface.ReadPicVersion(ref id) && id != 0xFF)
                {
                    iCradleType = CradleTypeOneWire;
                    return;
                }
            }

            // Check for COM 6, used by an original serial cradle with no radio
            bool found = (System.Array.IndexOf(Zaltelio.OperatingSystems.OpSystem.Current.GetSerialPortNames(), "COM6") >= 0);
            iCradleType = found ? CradleTypeSerial : CradleTypeNone;
        }

        public override void InitSeatSensor(int aBounceTime)
        {
            // GP inputs 2 and 7 reuse the panic button and meter inputs. Any other number gets a
            // polled 1-Wire handler only on a 1-Wire cradle, and otherwise relies on the seat
            // sensor bit in input change messages.
            iSeatSensorGpIn = Configuration.Current.Meter.SeatSensorGpIn;
            switch (iSeatSensorGpIn)
            {
                case 2: break;
                case 7: break;
                default:
                    if (CradleTypeOneWire == iCradleType)
                    {
                        iSeatSensorHandler = new CradleInputHandler(iSeatSensorGpIn);
                        iSeatSensorHandler.Initialise(aBounceTime);
                    }
                    break;
            }
            // The base initialisation runs last, after iSeatSensorGpIn is set.
            base.InitSeatSensor(aBounceTime);
        }

        public override void Monitor()
        {
            base.Monitor();
            if (iSeatSensorHandler != null)
            {
                byte inputs = 0;
                // If the read fails, the previous seat sensor state is kept; OnCradleInputChange
                // also writes this field, so the latest writer wins.
                if (Device.Current.OneWireInterface.ReadInputs(ref inputs))
                {
                    iSeatSensorState = iSeatSensorHandler.ReadState(inputs);
                }
            }
        }

        public override bool RadioSignalDetected(int aInterval)
        {
            // True while the carrier is active or within aInterval seconds of its last drop,
            // measured against TickCount in milliseconds: aInterval 30 allows up to 29999 ms.
            return (iCarrierDetect || System.Environment.TickCount - iCarrierDetectTime < (aInterval * 1000));
        }

        /// <summary>
        /// Sets the roof light
        /// </summary>
        public override bool SetRoofLight(bool aOn)
        {
            switch (iCradleType)
            {
                case CradleTypeSerial:
                {
                    // COM6 is fetched only on first use; if that returns null, no retry is made
                    // and every later call returns false.
                    if (!iRoofLightInitialised)
                    {
                        iRoofLightPort = MySerialPort.Get("COM6");
                        iRoofLightInitialised = true;
                    }
                    if (iRoofLightPort != null)
                    {
                        // RTS 0 turns the light on and 1 turns it off.
                        iRoofLightPort.SetRts(aOn ? 0 : 1);
                        return true;
                    }
                    break;
                }
                case CradleTypeOneWire:
                {
                    // Bit 4
                    return Device.Current.OneWireInterface.WriteOutput(0x10, aOn);
                }
            }
            // No cradle, or a serial cradle without the port, reports failure.
            return false;
        }

        /// <summary>
        /// Reads the panic button state
        /// </summary>
        /// <returns></returns>
        protected override bool ReadPanicButtonState()
        {
            return iPanicButton;
        }

        /// <summary>
        /// Reads the meter input state
        /// </summary>
        /// <returns></returns>
        protected override bool ReadMeterState()
        {
            return iMeter;
        }

        /// <summary>
        /// Reads the seat sensor state
        /// </summary>
        /// <returns></returns>
        protected override bool ReadSeatSensorState()
        {
            // Mirrors the GP choices made in InitSeatSensor.
            switch (iSeatSensorGpIn)
            {
                case 2: return ReadPanicButtonState();
                case 7: return ReadMeterState();
                default: return iSeatSensorState;
            }
        }
        #endregion

        #region ICradleClient methods
        
        /// <summary>
        /// Called when a message is received from the cradle
        /// </summary>
        /// <param name="aMsg">The message</param>
        /// <returns>True if handled</returns>
        bool ICradleClient.OnMessageFromCradle(byte[] aMsg)
        {
            // Never claims a message, so CradleController logs it as unknown unless another client
            // handles it.
            return false;
        }
        
        /// <summary>
        /// Called when the initial cradle outputs are being set
        /// </summary>
        /// <param name="aSignals">Signals</param>
        void ICradleClient.OnSettingInitialCradleOutputs(ref ushort aSignals)
        {
        }
        
        /// <summary>
        /// Called when a cradle input has changed
        /// </summary>
        /// <param name="aMask">Mask</param>
        /// <param name="aState">State</param>
        void ICradleClient.OnCradleInputChange(byte aMask, byte aState)
        {
            // Each flag changes only when its bit is in the mask; when the carrier drops, the time
            // is recorded so RadioSignalDetected keeps reporting a signal for the interval.
            if ((aMask & RadioControlInputMaskCarrierActive) != 0)
            {
                iCarrierDetect = ((aState & RadioControlInputMaskCarrierActive) != 0);
                if (!iCarrierDetect)
                {
                    iCarrierDetectTime = System.Environment.TickCount;
                }
            }
            if ((aMask & RadioControlInputMaskPanicButton) != 0)
            {
                iPanicButton = ((aState & RadioControlInputMaskPanicButton) != 0);
            }
            if ((aMask & RadioControlInputMaskMeter) != 0)
            {
                iMeter = ((aState & RadioControlInputMaskMeter) != 0);
            }
            if ((aMask & RadioControlInputMaskSeatSensor) != 0)
            {
                iSeatSensorState = ((aState & RadioControlInputMaskSeatSensor) != 0);
            }
            // Set after every input change message, even one that touches none of these bits.
            iInputReady = true;
        }
        #endregion
    }
}
