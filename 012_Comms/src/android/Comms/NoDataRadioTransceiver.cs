/*
 * Stands in for a radio that carries no data: Send reports success without transmitting anything,
 * and channel selection is done by driving the serial port's RTS and DTR lines from the low two
 * bits of a mapped channel number.
 */
using Zaltelio.Parameters;
using Zaltelio.Core.Ports;

namespace Comms
{
    /// <summary>
    /// This implementation of RadioTransceiver is used for broadcasts or voice-only radios
    /// </summary>
    class NoDataRadioTranceiver : RadioTransceiver
    {
        const int DefaultChannel = 1;
        MySerialPort iSerialPort;
        bool iVoice;

        /// <summary>
        /// Constructor
        /// </summary>
        public NoDataRadioTranceiver() : base()
        {
            iVoice = false;
            iSerialPort = MySerialPort.Create(Configuration.Current.Radio.ComPort);
        }

        public override bool Start()
        {
            if (iSerialPort.Open(Configuration.Current.Radio.ComPortBaudRate, 500, 10))
            {
                iSerialPort.StartPulseCount();
                SetChannel(DefaultChannel);
                return true;
            }
            return false;
        }

        public override void Stop()
        {
            iSerialPort.Close();
        }

        public override bool Send(byte[] aMsg, bool aIsAck)
        {
            // Always true, so callers see every message as sent.
            return true;
        }

        public override bool ChangeRadioChannel(byte aChannel, Globals.ChannelChangeFlags aFlags)
        {
            // Channels below 4 map to 1 and others are lowered by 2; for example 7 becomes 5.
            int channel = (aChannel < 4) ? DefaultChannel : (aChannel - 2);
            SetChannel(channel);
            iVoice = (aFlags & Globals.ChannelChangeFlags.SetVoiceTransmit) > 0;
            return true;
        }

        public override void SetDefaultChannel()
        {
            if (iVoice)
            {
                SetChannel(DefaultChannel);
                iVoice = false;
            }
        }

        public override void RadioVoiceVolumeChanged(int aLevel)
        {
        }

        #region Magic to drive channel change hardware
        /// <summary>
        /// Bit 0 drives RTS and bit 1 drives DTR, so mapped channel 5 (binary 101) gives bit 0 set
        /// and bit 1 clear.
        /// </summary>
        private void SetChannel(int aChannel)
        {
            ((SharedSerialPort)iSerialPort).SetRts(IsBitSet(aChannel & 0x01, Configuration.Current.Radio.ChSelectBit1Polarity));
            ((SharedSerialPort)iSerialPort).SetDtr(IsBitSet(aChannel & 0x02, Configuration.Current.Radio.ChSelectBit2Polarity));
        }

        /// <summary>
        /// With polarity 0 the output is inverted, 1 when the bit is clear and 0 when it is set;
        /// any other polarity passes the masked value through, which is 2 rather than 1 for a set
        /// bit 1.
        /// </summary>
        private int IsBitSet(int aValue, byte aPolarity)
        {
            if (aPolarity == 0)
            {
                return (aValue == 0) ? 1 : 0;
            }
            else
            {
                return aValue;
            }
        }
        #endregion
    }
}
