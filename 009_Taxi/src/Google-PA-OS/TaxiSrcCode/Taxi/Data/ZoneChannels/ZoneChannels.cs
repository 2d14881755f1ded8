/*
 * Stores a voice channel and a list of data channels for a zone, with a compact binary form and a
 * text form. A blob is one voice byte, one count byte and that many data channel bytes. The
 * byte-array and BinaryReader constructors read that layout, and Write and ToBlob produce it.
 * ZoneChannelsInfo maps zone numbers to these objects: Add keeps the first entry for a zone, and
 * Update replaces it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zaltelio.Taxi.Data.ZoneChannels {
    public class ZoneChannels {
        private byte iVoiceChannel;
        private List<byte> iDataChannels;
        public byte VoiceChannel {
            get { return iVoiceChannel; }
            set { iVoiceChannel = value; }
        }
        public List<byte> DataChannels {
            get { return iDataChannels; }
            set { iDataChannels = value; }
        }
        /// <summary>
        /// Always shows the first three data channels after D, S and T, using 255 for any that are
        /// missing. Channels beyond the third follow an X, separated by commas. For example,
        /// channels 5,6,7,8,9 give "D5S6T7X8,9", and channels 5 and 6 alone give "D5S6T255".
        /// </summary>
        public string DataChannelsProgramString {
            get {
                string programString = String.Format("D{0}S{1}T{2}", 
                    GetDataChannel(0), GetDataChannel(1), GetDataChannel(2));
                if (iDataChannels.Count > 3) {
                    //There are extra data channels so add the "extra" data
                    programString += "X";
                    for (int i = 3; i < iDataChannels.Count; i++) {
                        bool notLast = i < iDataChannels.Count - 1;
                        programString += String.Format("{0}{1}", GetDataChannel(i), notLast ? "," : String.Empty);
                    }
                }
                return programString;
            }
        }

        //Initialisation
        public ZoneChannels() {
            iVoiceChannel = 0;
            iDataChannels = new List<byte>();
        }
        /// <summary>
        /// The data must hold the voice byte, the count byte and count channel bytes; if it is
        /// shorter, BinaryReader throws EndOfStreamException.
        /// </summary>
        public ZoneChannels(byte[] aData) {
            using (MemoryStream stream = new MemoryStream(aData)) {
                using (BinaryReader aReader = new BinaryReader(stream)) {
                    iDataChannels = new List<byte>();
                    iVoiceChannel = aReader.ReadByte();
                    byte count = aReader.ReadByte();
                    for (byte i = 0; i < count; i++) {
                        AddDataChannel(aReader.ReadByte());
                    }
                }
            }
        }
        /// <summary>
        /// Reads the same layout from the reader's current position and leaves the reader just past
        /// the last channel byte, so several entries can be read one after another.
        /// </summary>
        public ZoneChannels(BinaryReader aReader) {
            iDataChannels = new List<byte>();
            iVoiceChannel = aReader.ReadByte();
            byte count = aReader.ReadByte();
            for (byte i = 0; i < count; i++) {
                AddDataChannel(aReader.ReadByte());
            }
        }
        public void Write(BinaryWriter aWriter) {
            aWriter.Write(this.iVoiceChannel);
            // The count is cut to a byte, and the loop writes exactly that many channels. A list
            // of 300, for example, writes count 44 followed by the first 44 channels.
            byte count = (byte)this.iDataChannels.Count;
            aWriter.Write(count);
            for (int i = 0; i < count; i++) {
                aWriter.Write(this.iDataChannels[i]);
            }
        }
        /// <summary>
        /// Starts with exactly three data channels, which the D, S and T parts of the program
        /// string show.
        /// </summary>
        public ZoneChannels(byte aVoice, byte aData1, byte aData2, byte aData3) {
            iVoiceChannel = aVoice;
            iDataChannels = new List<byte>();
            AddDataChannel(aData1);
            AddDataChannel(aData2);
            AddDataChannel(aData3);
        }

        /// <summary>
        /// Lays out the voice byte, the count byte and then each data channel in list order, and
        /// returns them as a new array.
        /// </summary>
        public byte[] ToBlob() {
            using (MemoryStream stream = new MemoryStream()) {
                using (BinaryWriter aWriter = new BinaryWriter(stream)) {
                    aWriter.Write(iVoiceChannel);
                    byte count = (byte)iDataChannels.Count;
                    aWriter.Write(count);
                    foreach (byte dataChannel in iDataChannels) {
                        aWriter.Write(dataChannel);
                    }
                    return stream.ToArray();
                }
            }
        }

        //Helper methods
        public void AddDataChannel(byte aChannel) {
            iDataChannels.Add(aChannel);
        }

        /// <summary>
        /// Gives 255 for any position outside the list, which is the value the program string shows
        /// for a missing channel.
        /// </summary>
        private byte GetDataChannel(int aPos) {
            if (aPos >= 0 && aPos < iDataChannels.Count) {
                return iDataChannels[aPos];
            }
            return 255;
        }
    }

    public class ZoneChannelsInfo {
        private Dictionary<short, ZoneChannels> iChannelsInfo;

        /// <summary>
        /// A live view of the dictionary's keys, so it reflects later Add, Update and Clear calls.
        /// </summary>
        public Dictionary<short, ZoneChannels>.KeyCollection ChannelZoneNumbers {
            get { return iChannelsInfo.Keys; }
        }

        public ZoneChannelsInfo() {
            iChannelsInfo = new Dictionary<short, ZoneChannels>();
        }

        /// <summary>
        /// A zone that is already present is ignored, so the first channels added for a zone are
        /// kept; Update replaces them.
        /// </summary>
        public void Add(short aZoneNumber, ZoneChannels aZoneChannels) {
            if (!iChannelsInfo.ContainsKey(aZoneNumber)) {
                iChannelsInfo.Add(aZoneNumber, aZoneChannels);
            }
        }

        /// <summary>
        /// Adds the zone if it is absent, otherwise overwrites its entry.
        /// </summary>
        public void Update(short aZoneNumber, ZoneChannels aZoneChannels) {
            iChannelsInfo[aZoneNumber] = aZoneChannels;
        }

        /// <summary>
        /// Returns the stored object itself, so changes to it are seen through the map. An unknown
        /// zone gives null.
        /// </summary>
        public ZoneChannels GetZoneChannelInfo(short aZoneNumber) {
            ZoneChannels value = new ZoneChannels();
            if (iChannelsInfo.TryGetValue(aZoneNumber, out value)) {
                return value;
            }
            return null;
        }

        public void Clear() {
            iChannelsInfo.Clear();
        }
    }
}
