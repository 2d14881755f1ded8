/*
 * Tracks which charging areas the vehicle is inside while a passenger is on board, and reports
 * each newly entered area to the base. Update tests every area against the location and records
 * newly entered ids in both the current and pending lists. It then calls SendNext, which sends
 * pending ids in packets of up to ten, with only one packet in flight at a time. A matching
 * acknowledgement, a refused resend or leaving POB ends that packet through TxComplete, which
 * advances the sequence number. The area list is also saved to and loaded from a binary stream.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zaltelio.Core.Data;
using Zaltelio.Core.Gps;
using static Zaltelio.UI.Controls.Window;
using Zaltelio.Parameters;
using static Zaltelio.Parameters.Globals;
using Zaltelio.Taxi.Data;

namespace Zaltelio.Taxi.Data.ZoneLocating
{
    /// <summary>Stores and provides access to charging area definitions</summary>
    public class ChargingAreaDataSource
    {
        public ChargingAreaDataSource()
            : this(new List<ChargingArea>(), DateTime.MinValue)
        {
        }

        public ChargingAreaDataSource(List<ChargingArea> aAreas, DateTime aLastModified)
        {
            iAreas = aAreas;
            iLastModified = aLastModified;
            iCurrentAreas = new List<long>();
            iPendingAreas = new List<long>();
            iTxPacket = null;
            iSequenceNumber = 0;
        }

        /// <summary>Date and time the cache was last populated</summary>
        public DateTime LastModified
        {
            get { return this.iLastModified; }
        }

        /// <summary>Initialise the object from a stream</summary>
        public ChargingAreaDataSource(BinaryReader aReader) : this()
        {
            // Read cache last modified timestamp
            long lastModifiedTime = aReader.ReadInt64();
            // The stream layout matches WriteTo: a 64-bit file time, a 32-bit area count, then
            // each area as ChargingArea serialises it.
            int entryCount = aReader.ReadInt32();

            // Extract last modified timestamp
            iLastModified = DateTime.FromFileTime(lastModifiedTime);

            // Load each entry from the stream
            for (int i = 0; i < entryCount; ++i)
            {
                iAreas.Add(new ChargingArea(aReader));
            }
        }

        /// <summary>Handle POB changes</summary>
        public void OnMdtStatusChanged(bool aPOB)
        {
            if (iPOB != aPOB)
            {
                iPOB = aPOB;
                // Leaving POB forgets all areas and abandons any in-flight packet, so the next
                // trip reports every area it enters afresh.
                if (!aPOB)
                {
                    iCurrentAreas.Clear();
                    iPendingAreas.Clear();
                    TxComplete();
                }
            }
        }

        /// <summary>Update the charging areas containing the current location</summary>
        public void Update(MapPoint aLocation)
        {
            Synchroniser.AssertSynchronized();

            // Nothing is tracked or sent while no passenger is on board.
            if (iPOB)
            {
                foreach (ChargingArea area in iAreas)
                {
                    if (area.ContainsPoint(aLocation))
                    {
                        // Only an id not already in the current list is queued, so staying inside
                        // an area reports it once.
                        if (!iCurrentAreas.Contains(area.AreaId))
                        {
                            iCurrentAreas.Add(area.AreaId);
                            iPendingAreas.Add(area.AreaId);
                        }
                    }
                    else
                    {
                        // Dropping the id on exit means that re-entering the same area queues it
                        // again.
                        iCurrentAreas.Remove(area.AreaId);
                    }
                }
                // SendNext runs on every POB update, and these calls also drive the resend
                // countdown.
                SendNext();
            }
        }

        /// <summary>Write the areas to a stream</summary>
        public void WriteTo(BinaryWriter aWriter)
        {
            // Set and write the timestamp, which could be invalid
            long timestamp = 0;
            int entryCount = iAreas.Count;
            try
            {
                // ToFileTime throws for dates before 1601, including the DateTime.MinValue
                // default, and the timestamp is then written as zero.
                timestamp = iLastModified.ToFileTime();
            }
            catch
            { }
            aWriter.Write(timestamp);
            aWriter.Write(entryCount);
            foreach (ChargingArea area in iAreas)
            {
                area.WriteTo(aWriter);
            }
        }


        public void HandleAck(byte[] aPacket)
        {
            if (iTxPacket != null)
            {
                // Byte 1 of the acknowledgement must equal the in-flight sequence number. Shorter
                // or mismatched packets are ignored.
                if (aPacket.Length > 1 && aPacket[1] == iTxPacket.SequenceNumber)
                {
                    TxComplete();
                }
            }
        }

        public void AckOrNakReceived(bool aAck)
        {
            if (iTxPacket != null)
            {
                // Any ack or nak, whatever aAck holds, arms the resend countdown that SendNext
                // decrements.
                iTxRetryDelay = KTxRetryDelaySeconds;
            }
        }

        private void SendNext()
        {
            if (iTxPacket == null)
            {
                if (iPendingAreas.Count > 0)
                {
                    List<long> areas;
                    // At most ten ids go in each packet, so the count fits the packet's single
                    // count byte. For example, 23 pending ids go as 10, 10 and 3 over three
                    // packets.
                    if (iPendingAreas.Count > KMaxAreasPerPacket)
                    {
                        areas = iPendingAreas.Take(KMaxAreasPerPacket).ToList();
                        iPendingAreas.RemoveRange(0, KMaxAreasPerPacket);
                    }
                    else
                    {
                        areas = iPendingAreas;
                        iPendingAreas = new List<long>();
                    }
                    iTxPacket = new ChargingAreaPacket(areas, iSequenceNumber);
                    // A zero delay leaves the countdown idle until an ack or nak arms it.
                    iTxRetryDelay = 0; // Send immediately
                    iTxPacket.Send();
                }
            }
            else
            {
                // Each call counts down one step, and at zero the packet is resent. Once Send
                // refuses after its attempt limit, the packet is dropped so that later areas can
                // go.
                if (iTxRetryDelay > 0)
                {
                    --iTxRetryDelay;
                    if (iTxRetryDelay == 0)
                    {
                        if (!iTxPacket.Send())
                        {
                            TxComplete();
                        }
                    }
                }
            }
        }

        private void TxComplete()
        {
            if (iTxPacket != null)
            {
                iTxPacket = null;

                // increment the sequence number for the next message
                iSequenceNumber++;
                // The first packet uses sequence zero, and after that the wrap skips zero: 255 is
                // followed by 1.
                if (iSequenceNumber == 0) iSequenceNumber++;
            }
        }

        /// <summary>Array of charging areas</summary>
        private List<ChargingArea> iAreas;

        /// <summary>Timestamp of last update</summary>
        private DateTime iLastModified;
        /// <summary>
        /// Ids of the areas that contain the latest location.
        /// </summary>
        private List<long> iCurrentAreas;
        /// <summary>
        /// Ids that have been entered but not yet placed in a packet.
        /// </summary>
        private List<long> iPendingAreas;
        /// <summary>
        /// The packet awaiting acknowledgement, or null when none is in flight.
        /// </summary>
        private ChargingAreaPacket iTxPacket;
        private byte iSequenceNumber;

        /// <summary>
        /// Number of SendNext calls left before the next resend. Zero means idle.
        /// </summary>
        private byte iTxRetryDelay;
        private bool iPOB;
        const byte KTxRetryDelaySeconds = 10;
        const int KMaxAreasPerPacket = 10;
    }

    /// <summary>
    /// Encodes one batch as a sequence byte, the compressed job number (zero with no current job),
    /// an area count byte, then each compressed area id. The bytes are built once and reused for
    /// every attempt.
    /// </summary>
    class ChargingAreaPacket
    {
        public ChargingAreaPacket(List<long> aAreas, byte aSequenceNumber)
        {
            var curJob = TaxiDataSource.Current.JobHistory.CurrentJob;
            long jobNumber = curJob == null ? 0 : curJob.JobNumber;
            byte areaCount = (byte)aAreas.Count;
            SequenceNumber = aSequenceNumber;
            iTxAttempts = 0;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(aSequenceNumber);
                StreamUtils.WriteCompressedInt64(writer, jobNumber);
                writer.Write(areaCount);
                foreach (long area in aAreas)
                {
                    StreamUtils.WriteCompressedInt64(writer, area);
                }
                iData = stream.ToArray();
            }
        }

        public byte SequenceNumber
        { get; private set; }

        /// <summary>Transmit the message</summary>
        public bool Send()
        {
            // Allows five transmissions, the first included, after which Send returns false. Each
            // attempt passes the stored bytes through AttachGps again.
            if (iTxAttempts < KMaxAttempts)
            {
                byte[] message = TaxiDataSource.Current.AttachGps(iData);
                TaxiDataSource.Current.TransmitMessage(MobileToBaseMessage.ChargingArea, true, true, message, Configuration.Current.AutoPlot.MessageRetries, MessageSource.PrintService);
                iTxAttempts++;
                return true;
            }
            return false;
        }

        const byte KMaxAttempts = 5;
        private byte[] iData;
        private byte iTxAttempts;
    }
}
