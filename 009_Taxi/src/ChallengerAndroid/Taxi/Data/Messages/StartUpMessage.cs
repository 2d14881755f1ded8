/*
 * Decodes a start-up packet's payload into vehicle configuration: timetable class, meter
 * emulation, custom-mode flags, and system and core settings. The constructor reads a command byte
 * and a bitmask byte, then reads each optional section whose bit is set, in a fixed order, from
 * one shared reader. The settings objects therefore must consume exactly their own bytes.
 * Properties expose the stored values, decoding custom-mode bits on demand, and anything absent
 * keeps its default.
 */
using System.IO;
using Comms;
using Zaltelio.Parameters;
using Zaltelio.Core.Data;

namespace Zaltelio.Taxi.Data.Messages
{
    public class StartUpMessage
    {
        /// <summary>
        /// Bit 0x01 is never tested. Set bits mark which optional sections follow the mask, and
        /// they are read in the order the constructor checks them.
        /// </summary>
        enum StartUpBitMask : byte
        {
            JobCategoryMask = 0x02,
            TimetableClass = 0x04,
            MeterEmulation = 0x08,
            CustomModes = 0x10,
            Settings = 0x20,
            CoreSettings = 0x40,
            Spare7 = 0x80
        }
        /// <summary>
        /// The low two bits of the custom-mode value hold a select-destination mode from 0 to 3,
        /// and the other constants are single-bit flags. Flag 128 means a second byte follows,
        /// which fills bits 8 to 15; this is the only way the 256 flag can be set.
        /// </summary>
        const int kCustomModeMaskSelectDestination = 3;
        const int kCustomModeFlagVehicleQuery = 4;
        const int kCustomModeFlagStreetPickupDisabled = 8;
        const int kCustomModeFlagEmergencyDisabled = 16;
        const int kCustomModeFlagRecoverDisabled = 32;
        const int kCustomModeFlagFareDisabled = 64;
        const int kCustomModeFlagExtended = 128;
        const int kCustomModeFlagPhoneCustomer = 256;

        byte iTimetableClass;
        bool iMeterEmulation;
        int iCustomModes;
        SystemSettings iSystemSettings = new SystemSettings();
        CoreSettings iCoreSettings = new CoreSettings();
        bool iCompressedCommandHeading;

        public byte TimetableClass
        {
            get
            {
                return iTimetableClass;
            }
        }

        public bool MeterEmulation
        {
            get
            {
                return iMeterEmulation;
            }
        }

        internal SelectDestinationMode SelectDestination
        {
            get
            {
                // Example: a custom-mode value of 0x0E masked with 3 gives mode 2.
                return (SelectDestinationMode)(byte)(iCustomModes & kCustomModeMaskSelectDestination);
            }
        }

        public bool EnableEmergencyCommand
        {
            get
            {
                // The "Disabled" flags are inverted, so a clear bit enables the command. With no
                // custom-mode section, this property and the fare, recover and street-pickup
                // properties return true.
                return (iCustomModes & kCustomModeFlagEmergencyDisabled) == 0;
            }
        }

        public bool EnableFareCommand
        {
            get
            {
                return (iCustomModes & kCustomModeFlagFareDisabled) == 0;
            }
        }

        public bool EnablePhoneCustomer
        {
            get
            {
                // This property and EnableZoneVehicleQuery are positive flags, so they default to
                // false when no custom-mode section is present.
                return (iCustomModes & kCustomModeFlagPhoneCustomer) != 0;
            }
        }

        public bool EnableRecoverCommand
        {
            get
            {
                return (iCustomModes & kCustomModeFlagRecoverDisabled) == 0;
            }
        }

        public bool EnableStreetPickup
        {
            get
            {
                return (iCustomModes & kCustomModeFlagStreetPickupDisabled) == 0;
            }
        }

        public bool EnableZoneVehicleQuery
        {
            get
            {
                return (iCustomModes & kCustomModeFlagVehicleQuery) != 0;
            }
        }

        public bool CompressedCommandHeading
        {
            get 
            {
                return iCompressedCommandHeading; 
            }
        }

        public SystemSettings SystemSettings
        {
            get
            {
                return iSystemSettings; 
            }
        }

        public CoreSettings CoreSettings
        {
            get
            {
                return iCoreSettings; 
            }
        }

		public StartUpMessage(Packet aPacket)
		{
		    byte [] data = aPacket.data;
            // Some vehicles receive a vestigial command start up - don't let it cause an overflow.
            if (data.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        // Ignore command number
                        br.ReadByte();
                        // Process the bitmask
                        StartUpBitMask bits = (StartUpBitMask)br.ReadByte();
                        if ((bits & StartUpBitMask.JobCategoryMask) != 0) 
                        {
                            // The job category byte is read and discarded, only to keep the reader
                            // aligned with the sections after it.
                            br.ReadByte();
                        }
                        if ((bits & StartUpBitMask.TimetableClass) != 0) 
                        {
                            iTimetableClass = br.ReadByte();
                        }
                        if ((bits & StartUpBitMask.MeterEmulation) != 0)
                        {
                            // Meter emulation has no payload byte; the bit alone sets it.
                            iMeterEmulation = true;
                        }
                        if ((bits & StartUpBitMask.CustomModes) != 0)
                        {
                            iCustomModes = br.ReadByte();
                            if ((iCustomModes & kCustomModeFlagExtended) != 0)
                            {
                                // Example: a first byte of 0x85 (extended, vehicle query, mode 1)
                                // followed by 0x01 gives 0x185, which also enables phone customer.
                                iCustomModes |= br.ReadByte() << 8;
                            }
                        }
                        if ((bits & StartUpBitMask.Settings) != 0)
                        {
                            iSystemSettings.Read(br);
                            // The compressed heading is not read from the data; it is true only
                            // when a settings section is present.
                            iCompressedCommandHeading = true;
                        }
                        if ((bits & StartUpBitMask.CoreSettings) != 0)
                        {
                            // This is the last section read, so any further bytes are ignored. A
                            // payload shorter than its mask promises makes BinaryReader throw
                            // EndOfStreamException.
                            iCoreSettings.Read(br);
                        }
                    }
                }
            }
		}
	}
}
