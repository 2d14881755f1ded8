/*
 * Packs device settings into flag bytes and bit fields and stores them in a versioned, conditional
 * binary layout. A field is present only when the version byte is high enough and, for several
 * fields, when a flag bit already read is set, so Read and Write must mirror each other step for
 * step. Getters decode the packed bytes with the masks declared at the top. DeviceSecurity stores
 * the output of ToBytes behind a length prefix, which lets extra trailing bytes from a higher
 * version be skipped by the caller.
 */
using System;
using System.IO;
using Zaltelio.Locales;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Gps;


namespace Zaltelio.Parameters
{
    public class SystemSettings
    {
        /// <summary>
        /// Write caps the stored version at this value, so settings read with a higher version byte
        /// are written back as version 8.
        /// </summary>
        private const byte KCurrentVersion = 8;
        private const byte KSettingsFlagSignatureCapture = 0x01;
        private const byte KSettingsFlagAdvancedBookingTimes = 0x02;
        private const byte KSettingsFlagVehicleParameters = 0x04;
        private const byte KSettingsFlagHaveMeter = 0x08;
        private const byte KSettingsFlagMeterDisableOnBoot = 0x10;
        private const byte KSettingsFlagMeterPolarityReversed = 0x20;
        private const byte KSettingsFlagRoofLightPolarityReversed = 0x40;
        private const byte KSettingsFlagPanicButton = 0x80;
        private const byte KSettingsFlag2PrinterDetection       = 0x01;
        private const byte KSettingsFlag2PrinterSwipe           = 0x02;
        private const byte KSettingsFlag2CardReaderOrSeatSensor = 0x04;
        private const byte KSettingsFlag2LoyaltyCards = 0x08;
        private const byte KSettingsFlag2LoyaltyPasswords = 0x10;
        private const byte KSettingsFlag2BluetooothPIA = 0x20;
        private const byte KSettingsFlag2ApplyMinimumFare = 0x40;
        private const byte KSettingsFlag2RejectJobNoCardReader = 0x80;
        private const byte KSettingsFlag3GpsTracking = 0x01;
        private const byte KSettingsFlag3SendSimNumbers = 0x02;
        private const byte KSettingsFlag3MeterOnDoesntImplyPob = 0x04;
        private const byte KSettingsFlag3RespectPickedUpTolerance = 0x08;
        private const byte KSettingsFlag3RespectRingbackTolerance = 0x10;
        private const byte KSettingsFlag3RecalculateFareRankJobs = 0x20;
        private const byte KSettingsFlag3RecalculateFareAutomaticWaitingTime = 0x40;

		/// <summary>
		/// Meter byte: low seven bits give the meter type, the top bit asks for the tariff.
		/// </summary>
		private const byte KMeterTypeMask = 0x7F;
		private const byte KMeterTypeFlagQueryTariff = 0x80;

        /// <summary>
        /// Printer byte: bits 0-2 connection, bits 3-4 baud rate, bits 5-7 protocol.
        /// </summary>
        private const byte KPrinterConnectionMask = 0x07;
        private const byte KPrinterBaudRateMask = 0x18;
        private const byte KPrinterProtocolMask = 0xE0;

        /// <summary>
        /// Card reader byte: low nibble reader type, bits 4-6 seat sensor pin, bit 7 seat sensor
        /// polarity.
        /// </summary>
        private const byte KCardReaderMask = 0x0F;
        private const byte KSeatSensorPinMask = 0x70;
        private const byte KSeatSensorPolarityReversed = 0x80;

        /// <summary>
        /// PIA byte as stored: bit 0 is the reject flag and bits 1-3 the mode.
        /// </summary>
        private const byte KBluetooothPIAFlagRejectJob = 0x01;
        private const byte KBluetooothPIAModeMask = 0x0E;

        private const byte KLocationModeMask = 0x0f;

        /// <summary>
        /// Starts at zero, so a fresh instance writes only the single version byte.
        /// </summary>
        private byte iVersion;
        private byte iFlags;
        private ushort iSignatureTcpPort;
        /// <summary>
        /// These defaults stay in force whenever the advanced booking flag is clear, since only
        /// then are the stored bytes read.
        /// </summary>
        private byte iAdvancedBookingTime1 = 15;
        private byte iAdvancedBookingTime2 = 30;
        private byte iMeterType;
        private ushort iNoGpsSpeed;
        private byte iPrinterMode;
        private byte iFlags2;
        private byte iCardReaderSeatSensor;
        private byte iBtPiaMode;
        private bool iRejectJobNoPIA;
        private byte iLocation;
        private byte iFlags3;

        public byte Version              { get { return iVersion;            } }
        public bool SignatureCapture     { get { return ((iFlags & KSettingsFlagSignatureCapture)     != 0);  } }        
        public bool CustomAdvancedBookingTimes     { get { return ((iFlags & KSettingsFlagAdvancedBookingTimes) != 0); } }
        public bool OverrideVehicleParameters { get { return ((iFlags  & KSettingsFlagVehicleParameters) != 0); } }
        public bool HaveMeter            { get { return ((iFlags  & KSettingsFlagHaveMeter) != 0); } }
        public bool MeterDisableOnBoot   { get { return ((iFlags  & KSettingsFlagMeterDisableOnBoot) != 0);        } }
        public bool MeterPolarityReversed        { get { return ((iFlags  & KSettingsFlagMeterPolarityReversed) != 0);        } }
        public bool RoofLightPolarityReversed    { get { return ((iFlags  & KSettingsFlagRoofLightPolarityReversed) != 0);        } }

        public ushort SignatureTcpPort   { get { return iSignatureTcpPort; } }

        public byte AdvancedBookingTime1 { get { return iAdvancedBookingTime1; } }
        public byte AdvancedBookingTime2 { get { return iAdvancedBookingTime2; } }

        public MeterType MeterType { get { return (MeterType)(iMeterType & KMeterTypeMask); } }
        public bool MeterQueryTariff     { get { return ((iMeterType & KMeterTypeFlagQueryTariff) != 0);               } }

        public bool  ApplyMinimumFare      { get { return ((iFlags2 & KSettingsFlag2ApplyMinimumFare) != 0); } }
        /// <summary>
        /// Byte 0x35 gives (0x35 &amp; 0x70) &gt;&gt; 4 = 3.
        /// </summary>
        public byte  SeatSensorPin         { get { return (byte)((iCardReaderSeatSensor & KSeatSensorPinMask) >> 4); } }
        public bool  SeatSensorPolarityReversed    { get { return ((iCardReaderSeatSensor & KSeatSensorPolarityReversed) != 0); } }
        public ushort NoGpsSpeed         { get { return iNoGpsSpeed; } }

        public bool   PrinterDetection { get { return ((iFlags2 & KSettingsFlag2PrinterDetection)  != 0); } }
        public bool   PrinterSwipe     { get { return ((iFlags2 & KSettingsFlag2PrinterSwipe)      != 0); } }

        public PrinterType PrinterConnection
        {
            get
            {
                // Connection values 4 to 7, like 0, map to None.
                int connection = iPrinterMode & KPrinterConnectionMask;
                switch (connection)
                {
                    case 1: return PrinterType.SerialPrinter;
                    case 2: return PrinterType.ExternalCardPrinter;
                    case 3: return PrinterType.ExternalMeterPrinter;

                    default: return PrinterType.None;
                }
            }
        }

        public int PrinterBaudRate
        {
            get
            {
                // Only a field value of 1 selects 57600; 0, 2 and 3 all give 9600.
                int rate = (iPrinterMode & KPrinterBaudRateMask) >> 3;
                if (rate == 1) return 57600;
                return 9600;     // Default value.
            }
        }

        public PrinterProtocol PrinterProtocol
        {
            get
            {
                return (PrinterProtocol)((iPrinterMode & KPrinterProtocolMask) >> 5);
            }
        }

        public SwipeParameters.CardReaderType CardReaderType { get { return (SwipeParameters.CardReaderType)(iCardReaderSeatSensor & KCardReaderMask); } }

        public bool   PanicButton        { get { return ((iFlags & KSettingsFlagPanicButton) != 0); } }

        public bool UsingLoyaltyCards    { get { return ((iFlags2 & KSettingsFlag2LoyaltyCards          ) != 0); } }
        public bool RequireLoyaltyPassword { get { return ((iFlags2 & KSettingsFlag2LoyaltyPasswords       ) != 0); } }
        public byte      BtPiaMode       { get { return iBtPiaMode; } }
        public bool      RejectJobNoPIA  { get { return iRejectJobNoPIA; } }
        public bool RejectJobNoCardReader { get { return ((iFlags2 & KSettingsFlag2RejectJobNoCardReader ) != 0); } }

        public LocationMode LocationMode { get { return (LocationMode) (iLocation & KLocationModeMask); } }
        public bool EnableGpsTracking    { get { return ((iFlags3 & KSettingsFlag3GpsTracking             ) != 0); } }
        public bool SendSimNumbers       { get { return ((iFlags3 & KSettingsFlag3SendSimNumbers          ) != 0); } }
        /// <summary>
        /// Inverted: the stored bit marks that meter-on does not imply a passenger, so a clear bit
        /// returns true.
        /// </summary>
        public bool MeterOnImpliesPob    { get { return ((iFlags3 & KSettingsFlag3MeterOnDoesntImplyPob   ) == 0); } }
        public bool RespectPickedUpTolerance    { get { return ((iFlags3 & KSettingsFlag3RespectPickedUpTolerance) != 0); } }
        public bool RespectRingbackTolerance    { get { return ((iFlags3 & KSettingsFlag3RespectRingbackTolerance) != 0); } }
        public bool RecalculateFareRankJobs     { get { return ((iFlags3 & KSettingsFlag3RecalculateFareRankJobs) != 0); } }
        public bool RecalculateFareAutomaticWaitingTime { get { return ((iFlags3 & KSettingsFlag3RecalculateFareAutomaticWaitingTime) != 0); } }

        /// <summary>
        /// Flags are read before the fields they enable, so each getter used here reflects the byte
        /// just read.
        /// </summary>
        public void Read(BinaryReader aReader)
        {
            iVersion = aReader.ReadByte();

            if (iVersion > 0)
            {
                iFlags = aReader.ReadByte();

                if (SignatureCapture)
                {
                    iSignatureTcpPort = aReader.ReadUInt16();
                }

                if (CustomAdvancedBookingTimes)
                {
                    iAdvancedBookingTime1 = aReader.ReadByte();
                    iAdvancedBookingTime2 = aReader.ReadByte();
                }

                if (HaveMeter)
                {
                    iMeterType = aReader.ReadByte();
                }
                else
                {
                    // With no meter the type byte is not stored and is set to 100 in memory; Write
                    // skips it again because HaveMeter is false.
                    iMeterType = 100;
                }
            }

            if (iVersion > 1)
            {
                iNoGpsSpeed = ReadSpeed(aReader);
            }

            if (iVersion > 2)
            {
                // Version 3 adds the printer byte and the second flag byte, which in turn gates
                // the card reader byte.
                iPrinterMode = aReader.ReadByte();
                iFlags2 = aReader.ReadByte();

                if ((iFlags2 & KSettingsFlag2CardReaderOrSeatSensor) != 0)
                {
                    iCardReaderSeatSensor = aReader.ReadByte();
                }
            }

            // No field is gated on version 5 alone, so versions 4 and 5 share this layout.
            if (iVersion > 3 &&
                (iFlags2 & KSettingsFlag2BluetooothPIA) != 0)
            {
                byte val = aReader.ReadByte();
                // Bit 0 of the in-memory mode is always set; Write masks it out and reuses that
                // bit for the reject flag. For 0x05: mode = 1 | 0x04 = 0x05 and reject is true,
                // and Write rebuilds 0x04 | 1 = 0x05.
                iBtPiaMode = (byte)(1 | (val & KBluetooothPIAModeMask));
                iRejectJobNoPIA = ((val & KBluetooothPIAFlagRejectJob) != 0);
            }

            // A count-prefixed block: all count bytes are consumed, only the first two are used,
            // and a shorter block leaves the remaining fields unchanged.
            if (iVersion > 5)
            {
                byte count = aReader.ReadByte();
                byte[] vals = aReader.ReadBytes(count);
                if (vals.Length > 0) iLocation = vals[0];
                if (vals.Length > 1) iFlags3   = vals[1];
            }
        }

        /// <summary>
        /// The conditions mirror Read, using the capped version so nothing beyond KCurrentVersion
        /// is written.
        /// </summary>
        public void Write(BinaryWriter aWriter)
        {
            byte version = Math.Min(iVersion, KCurrentVersion);
            aWriter.Write(version);

            if (version > 0)
            {
                aWriter.Write(iFlags);

                if (SignatureCapture)
                {
                    aWriter.Write(iSignatureTcpPort);
                }

                if (CustomAdvancedBookingTimes)
                {
                    aWriter.Write(iAdvancedBookingTime1);
                    aWriter.Write(iAdvancedBookingTime2);
                }

                if (HaveMeter)
                {
                    aWriter.Write(iMeterType);
                }
            }

            if (version > 1)
            {
                WriteSpeed(aWriter, iNoGpsSpeed);
            }

            if (version > 2)
            {
                aWriter.Write(iPrinterMode);
                aWriter.Write(iFlags2);

                if ((iFlags2 & KSettingsFlag2CardReaderOrSeatSensor) != 0)
                {
                    aWriter.Write(iCardReaderSeatSensor);
                }
            }

            if (version > 3 &&
                (iFlags2 & KSettingsFlag2BluetooothPIA) != 0)
            {
                byte val = (byte)(iBtPiaMode & KBluetooothPIAModeMask);
                if (iRejectJobNoPIA) val |= KBluetooothPIAFlagRejectJob;
                aWriter.Write(val);
            }

            if (version > 5)
            {
                // Always written with a count of 2, even when both bytes are zero.
                byte[] buffer =
                {
                    iLocation,
                    iFlags3
                };
                aWriter.Write((byte)buffer.Length);
                aWriter.Write(buffer);
            }
        }

        /// <summary>
        /// The writer is still open when ToArray runs, so the returned array holds everything Write
        /// produced.
        /// </summary>
        public byte[] ToBytes()
        {
            using (MemoryStream vStream = new MemoryStream())
            {
                using (BinaryWriter vWriter = new BinaryWriter(vStream))
                {
                    Write(vWriter);
                    return vStream.ToArray();
                }
            }
        }

        /// <summary>
        /// The first byte holds the low seven bits of the whole part; if its top bit is set, a
        /// second byte holds the tenths in its low nibble and bits 7-10 of the whole part in its
        /// high nibble. Bytes 0xFB, 0x04 give 123 and 4, so 1234.
        /// </summary>
        private ushort ReadSpeed(BinaryReader aReader)
        {
            byte vVal = aReader.ReadByte();
            uint vTemp = (uint)(vVal & 0x7F);
            uint vDecimal = 0;
            if ((vVal & 0x80) != 0)
            {
                byte vVal2 = aReader.ReadByte();
                vDecimal = (uint)(vVal2 & 0x0F);
                vTemp |= (uint)((vVal2 & 0xF0) << 3);
            }
            return ((ushort)((vTemp * 10) + vDecimal));
        }


        /// <summary>
        /// Splits the value into whole part and tenths; 2000 gives 200 and 0, written as 0xC8 then
        /// 0x10. A second byte is added only when it would be nonzero, so 50 fits in one byte;
        /// whole parts above 2047 lose their higher bits, since only 11 are kept.
        /// </summary>
        private void WriteSpeed(BinaryWriter aWriter, ushort aSpeed)
        {
            uint vTemp = (uint)(aSpeed / 10);
            uint vDecimal = (uint)(aSpeed - (vTemp * 10));
            byte vByte0 = (byte)(vTemp & 0x7F);
            byte vByte1 = (byte)(((vTemp >> 3) & 0xF0) | (vDecimal & 0x0f));
            if (vByte1 == 0)
            {
                aWriter.Write(vByte0);
            }
            else
            {
                vByte0 |= 0x80;
                aWriter.Write(vByte0);
                aWriter.Write(vByte1);
            }
        }
    }
}
