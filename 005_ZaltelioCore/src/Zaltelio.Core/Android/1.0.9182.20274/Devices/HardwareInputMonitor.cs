using System;
using Zaltelio.Core.Threading;


namespace Zaltelio.Devices
{
    /// <summary>
    /// Polls boolean inputs (panic button, meter, seat sensor) through raw reads that subclasses
    /// override, and applies a per-input polarity that inverts the raw level when set. Monitor must
    /// be called repeatedly. It raises PanicButtonPressed on a press edge and MeterStateChanged on
    /// any meter change. It does nothing until a subclass sets iInputReady.
    /// </summary>
    public class HardwareInputMonitor
    {
        public event SimpleAction PanicButtonPressed;
        public event Action<bool> MeterStateChanged;

        /// <summary>
        /// Subclasses set this once their inputs can be read; until then every query returns false
        /// and Monitor does nothing.
        /// </summary>
        protected bool iInputReady = false;
        private bool iPanicButtonPressed = false;
        private bool iMeterOn = false;
        private bool iEnableSeatSensor = false;

        private bool iPanicButtonPolarity = false;
        private bool iMeterPolarity = false;
        private bool iSeatSensorPolarity = false;

        public virtual void InitPanicButton(int aBounceTime)
        {
        }

        public virtual void InitMeterPin(int aBounceTime)
        {
        }

        public virtual void InitSeatSensor(int aBounceTime)
        {
            // The seat sensor is read only after this is called; otherwise IsSeatSensorOn stays
            // false.
            iEnableSeatSensor = true;
        }

        public void SetPolarities(bool aPanicButtonPolarity, bool aMeterPolarity, bool aSeatSensorPolarity)
        {
            iPanicButtonPolarity = aPanicButtonPolarity;
            iMeterPolarity = aMeterPolarity;
            iSeatSensorPolarity = aSeatSensorPolarity;
        }

        public bool IsMeterOn()
        {
            if (iInputReady)
            {
                // A true polarity inverts the raw level: a raw false with iMeterPolarity true
                // reads as on.
                return iMeterPolarity ? !ReadMeterState() : ReadMeterState();
            }
            else
            {
                return false;
            }
        }

        public bool IsSeatSensorOn()
        {
            if (iInputReady && iEnableSeatSensor)
            {
                return iSeatSensorPolarity ? !ReadSeatSensorState() : ReadSeatSensorState();
            }
            else
            {
                return false;
            }
        }

        public virtual void Monitor()
        {
            if (iInputReady)
            {
                bool aPanicButtonPressed = iPanicButtonPolarity ? !ReadPanicButtonState() : ReadPanicButtonState();

                // Fires only on the change from released to pressed, so a held button raises one
                // event.
                if (aPanicButtonPressed && !iPanicButtonPressed)
                {
                    if (PanicButtonPressed != null)
                    {
                        PanicButtonPressed();
                    }
                }

                iPanicButtonPressed = aPanicButtonPressed;

                bool aMeterOn = IsMeterOn();

                // iMeterOn starts false, so a meter that is already on at the first ready poll
                // raises MeterStateChanged(true).
                if (iMeterOn != aMeterOn)
                {
                    if (MeterStateChanged != null)
                    {
                        MeterStateChanged(aMeterOn);
                    }

                    iMeterOn = aMeterOn;
                }
            }
        }

        /// <summary>
        /// Whether the radio has received a signal within the last aTimeout seconds
        /// </summary>
        public virtual bool RadioSignalDetected(int aTimeout)
        {
            return true;
        }

        public virtual bool SetRoofLight(bool aOn)
        {
            return false;
        }

        protected virtual bool ReadPanicButtonState()
        {
            return false;
        }

        protected virtual bool ReadMeterState()
        {
            return false;
        }

        protected virtual bool ReadSeatSensorState()
        {
            return false;
        }
    }
}
