using System;
using System.Collections.Generic;
using System.Text;
using Zaltelio.Core.Data;
using Zaltelio.Parameters;
using Zaltelio.Core.Protocol;
using Zaltelio.Devices.Modem;
using Zaltelio.Locales;
using Zaltelio.Comms.EventLog;

namespace Zaltelio.Comms.Ping
{
    /// <summary>
    /// Builds outgoing ping packets and recognises ping acks. iLock guards the sequence number and
    /// the tracking state that the send path and IsPingAck share.
    /// </summary>
    public class PingBuilder
    {
        private const int BasicHeaderSize = 4;

        private const byte KPingWithData = 0x50;                    // 'P'
        private const byte KPingAckWithData = 0x70;                 // 'p'

        private string iImsi = string.Empty;
        private object iLock = new object();

        private LocationCache iLocationCache;
        private List<byte[]> iPingAcks;
        /// <summary>
        /// Stays at int.MaxValue until a ping ack with data supplies an interval. Until then this
        /// interval effectively never triggers a ping; only the configured success interval does.
        /// </summary>
        private int iPingInterval = int.MaxValue;
        private int iTrackingInterval = 5;
        private DateTime iLastPingTime;
        private DateTime iTrackingSuccessTime = DateTime.MinValue;
        private ushort iSystemId;
        private ushort iMdtId;
        private byte iSequenceNumber;
        private bool iSubscriberIdentityChanged;

        public int PingInterval
        {
            get
            {
                lock (iLock)
                {
                    return iPingInterval;
                }
            }
        }

        public PingBuilder(LocationCache aLocationCache)
        {
            iLocationCache = aLocationCache;

            iPingAcks = new List<byte[]>();
            // IsPingAck matches old-style acks against these exact byte sequences.
            iPingAcks.Add(new byte[] { 0x40 });
            iPingAcks.Add(new byte[] { 0x02, 0x23, 0x40, 0x03, 0xFF, 0xFF });

            iSystemId = Configuration.Current.Identity.SystemId;
            iMdtId = Configuration.Current.Identity.MdtId;
        }

        public byte[] BuildPingPacket(SubscriberIdentity aSubscriberIdentity)
        {
            string imsi = aSubscriberIdentity.Imsi;

            // A null or empty IMSI never replaces a known one. A change sets the flag, and only an
            // accepted ping ack clears it, so the identity goes out with every ping until one is
            // acked.
            if (imsi != iImsi && !String.IsNullOrEmpty(imsi))
            {
                iImsi = imsi;
                // Send the new sub id on the first ping, as the base may not know it.
                iSubscriberIdentityChanged = true;
            }

            if (iSubscriberIdentityChanged)
            {
                // Complex data that contains the IMEI number
                if (DeviceSecurity.Current.SystemSettings.SendSimNumbers)
                {
                    List<byte> msgContent = new List<byte>(100);
                    msgContent.Add(((byte)DataTypes.WapPing));           // We have to send data with every ping (one time only after power up). Use a sub packet to denote this.
                    AddString(msgContent, aSubscriberIdentity.Imei);
                    AddString(msgContent, aSubscriberIdentity.Imsi);
                    AddString(msgContent, aSubscriberIdentity.IccId);

                    return BuildPing(msgContent);
                }
                // Simple comma separated data
                if ((byte)(Configuration.Current.Comm.GprsConnectMode & GprsConnectMode.WapPingWithErd) != 0)
                {
                    // Here we strip off the header on the mobile data packets and replace it with a ping header.
                    // This then looks like a ping packet and so the UDP packet has IP and UDP headers attached.
                    // By doing this the base can't distinguish between a ping packet and 'mobile sim data' and
                    // so the random MDT ID is reverted to the real MDT ID and pending messages are sent to the
                    // mdt.
                    string imsiString = String.Format("${0}$", iImsi);
                    return AddBasicGprsHeader(Encoding.ASCII.GetBytes(imsiString));
                }
            }

            // Send location data if tracking interval is enabled.
            if (iLocationCache != null)
            {
                List<LocationData> positions;
                // IsPingAck writes iTrackingSuccessTime and iTrackingInterval under the same lock.
                lock (iLock)
                {
                    // Get latest locations
                    positions = iLocationCache.GetTrackingData(iTrackingSuccessTime, iTrackingInterval);
                }

                // If we have location records
                if (positions.Count > 0)
                {
                    lock (iLock)
                    {
                        // Time of the newest record. It becomes iTrackingSuccessTime only when the
                        // ack for this ping's sequence number arrives, so acked records are not
                        // sent again.
                        iLastPingTime = positions[0].Time;
                    }

                    List<byte> msgContent = new List<byte>(128);
                    msgContent.Add(((byte)DataTypes.WapPingData));

                    // Location status, start time of day and location of the first record
                    msgContent.Add(positions[0].Status);
                    // positions[0] is the newest record. It is sent in full, and every later
                    // record as a delta from the one before it.
                    AddLittleEndian(msgContent, positions[0].TimeOfDay, 3);
                    AddLittleEndian(msgContent, positions[0].Latitude, 4);
                    AddLittleEndian(msgContent, positions[0].Longitude, 4);

                    // Heading and speed at first record position
                    msgContent.Add(positions[0].Heading);
                    msgContent.Add(positions[0].Speed);
                    // delta times, latitudes and longitudes of the rest of the records
                    msgContent.Add((byte)(positions.Count - 1));
                    for (int loop = 1; loop < positions.Count; loop++)
                    {
                        // Records run newest first, so each delta is newer minus older; 12:00:10
                        // then 12:00:00 gives 10. The deltas are cut to one and two bytes, so they
                        // must stay within 255 s and plus or minus 32767 mas, the limits
                        // GetTrackingData tests.
                        int deltaTime = (int)(positions[loop-1].Time - positions[loop].Time).TotalSeconds;
                        int deltaLatitude = positions[loop-1].Latitude - positions[loop].Latitude;
                        int deltaLongitude = positions[loop-1].Longitude - positions[loop].Longitude;

                        msgContent.Add(positions[loop].Status);
                        msgContent.Add((byte)deltaTime);
                        // Negative deltas go out as their two's complement low bytes; -1 becomes
                        // FF FF.
                        AddLittleEndian(msgContent, deltaLatitude, 2);
                        AddLittleEndian(msgContent, deltaLongitude, 2);
                        msgContent.Add(positions[loop].Heading);
                        msgContent.Add(positions[loop].Speed);
                    }

                    return BuildPing(msgContent);
                }
            }

            // Simple packet with only the message header.
            byte[] msg = new byte[] { 0x40 };
            return AddBasicGprsHeader(msg);
        }

        public bool IsPingAck(byte[] aMsg)
        {
            if (IsValidPacket(aMsg))
            {
                // IsValidPacket guarantees at least 10 bytes, so index 8 is always readable;
                // indexes 9 and 10 are read only after the length check. Byte 4 is the start byte
                // after the ID header.
                if (aMsg[4] == KPingAckWithData)
                {
                    // Support for PingAckWithData messages where we send the interval back to the MDT
                    lock (iLock)
                    {
                        // Look for the successful ping sequence number in the ack. Ignore control messages.
                        if (iSequenceNumber != 0 && aMsg[5] == iSequenceNumber)
                        {
                            iTrackingSuccessTime = iLastPingTime;
                        }

                        // The ping interval arrives in seconds and is stored in milliseconds, so
                        // 30 becomes 30000. The tracking interval stays in seconds.
                        if (aMsg[8] == 0x31 && aMsg.Length >= 13)
                        {
                            iPingInterval = aMsg[9] * 1000;
                            iTrackingInterval = aMsg[10];
                        }
                    }
                    // Any valid ack with data clears the flag, even one whose sequence number does
                    // not match.
                    iSubscriberIdentityChanged = false;

                    return true;
                }
            }
            else
            {
                // Support for old style ping ack messages, including the very early 5 byte version.
                foreach (byte[] pingAck in iPingAcks)
                {
                    if (GpcBuffer.Equal(aMsg, pingAck))
                    {
                        iSubscriberIdentityChanged = false;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Prefixes the 4-byte ID header: system ID then MDT ID, each high byte first. A system ID
        /// of 0x1234 gives 12 34.
        /// </summary>
        public byte[] AddBasicGprsHeader(byte[] aMessage)
        {
            byte[] returnMsg = new byte[aMessage.Length + BasicHeaderSize];
            returnMsg[0] = (byte)(iSystemId >> 8);
            returnMsg[1] = (byte)iSystemId;
            returnMsg[2] = (byte)(iMdtId >> 8);
            returnMsg[3] = (byte)iMdtId;
            aMessage.CopyTo(returnMsg, BasicHeaderSize);

            return returnMsg;
        }

        private bool IsValidPacket(byte[] aData)
        {
            // The last two bytes are a high-byte-first CRC-16 over everything before them.
            int packetLength = aData.Length - 2;
            if (packetLength >= BasicHeaderSize + 4)        // 4 = size of complex ping header
            {                                               // Must contain at least a complex header and no data
                ushort systemId = (ushort)((aData[0] << 8) + aData[1]);
                ushort mdtId = (ushort)((aData[2] << 8) + aData[3]);
                if (systemId == iSystemId && mdtId == iMdtId)
                {                // Check the Ids before the CRC as this is much quicker
                    ushort crc = (ushort)((aData[packetLength] << 8) + aData[packetLength +1]);
                    return (crc == CRC.CalculateCrc16(aData, packetLength));
                }
            }

            return false;
        }

        private byte[] BuildPing(IList<byte> aContent)
        {
            // Layout is a 4-byte ID header, a 4-byte ping header (start byte, sequence, two time
            // bytes), the content and a 2-byte CRC, so the total is the content length plus 10.
            byte[] pingMsg = new byte[aContent.Count + BasicHeaderSize + 6];
            byte sequenceNo;

            lock (iLock)
            {
                // Wraps from 255 to 1, skipping 0, because IsPingAck treats 0 as no ping
                // outstanding.
                iSequenceNumber++;
                if (iSequenceNumber == 0) iSequenceNumber++;
                sequenceNo = iSequenceNumber;
            }

            // Header
            pingMsg[0] = (byte)(iSystemId >> 8);
            pingMsg[1] = (byte)(iSystemId);
            pingMsg[2] = (byte)(iMdtId >> 8);
            pingMsg[3] = (byte)(iMdtId);

            pingMsg[4] = KPingWithData;                 // Packet start: ping with data
            pingMsg[5] = sequenceNo;                    // Sequence number
            pingMsg[6] = (byte)0;                       // Time of day: placeholder
            pingMsg[7] = (byte)0;

            // Content
            aContent.CopyTo(pingMsg, 8);

            // Append CRC
            int crcPos = aContent.Count + 8;
            // The CRC covers the ID header, the ping header and the content.
            ushort calcCrc = CRC.CalculateCrc16(pingMsg, crcPos);
            pingMsg[crcPos] = (byte)(calcCrc >> 8);
            pingMsg[crcPos + 1] = (byte)(calcCrc & 0xff);

            return pingMsg;
        }

        /// <summary>
        /// Writes the low aBytes bytes of aValue, lowest first, and drops higher bytes. 0x010203
        /// with 3 bytes gives 03 02 01.
        /// </summary>
        private void AddLittleEndian(IList<byte> aBuffer, int aValue, int aBytes)
        {
            for (int i = 0; i < aBytes; i++)
            {
                aBuffer.Add((byte)(aValue));
                aValue >>= 8;
            }
        }

        private void AddString(IList<byte> aBuffer, string aText)
        {
            // The length prefix is one byte, so the encoded text must be at most 255 bytes to go
            // out whole.
            byte[] utf8 = Locale.Current.Encoding.GetBytes(aText);
            byte count = (byte)utf8.Length;
            aBuffer.Add(count);
            for (byte index = 0; index < count; index++)
            {
                aBuffer.Add(utf8[index]);
            }
        }
    }
}
