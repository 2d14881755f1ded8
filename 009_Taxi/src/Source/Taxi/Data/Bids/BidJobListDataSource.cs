/*
 * Decodes a received packet into a list of job choices and builds the reply naming the chosen one.
 * Parse reads a fixed header, a reference for each choice, then a block of newline-separated
 * choice texts ending in a zero byte, followed by an optional length-prefixed list heading.
 * CreateResponseMessage echoes the message reference together with the reference of the selected
 * row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zaltelio.Data;
using Zaltelio.Parameters;
using Comms;

namespace Zaltelio.Taxi.Data.Bids
{
    public class BidJobListDataSource : TableDataSource
    {
        /// <summary>
        /// The screen title always takes this many bytes in the packet, padded with zero bytes.
        /// </summary>
        private const int iTitleLength = 15;

        #region Properties

        private byte iMessageReference;

        public byte MessageReference
        {
            get { return iMessageReference; }
        }

        private byte iMessageTimeout;

        public byte MessageTimeout
        {
            get { return iMessageTimeout; }
        }

        private string iScreenTitle;

        public string ScreenTitle
        {
            get { return iScreenTitle; }
        }

        private string iListHeading = String.Empty;

        public string ListHeading
        {
            get { return iListHeading; }
        }

        #endregion Properties

        public static BidJobListDataSource Parse(byte[] aData)
        {
            BidJobListDataSource dataSource = new BidJobListDataSource();

            using (MemoryStream stream = new MemoryStream(aData))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Read Metrolink packet type
                    reader.ReadByte();
                    dataSource.iMessageReference = reader.ReadByte();

                    // Read number of choices there are
                    byte receivedChoiceCount = reader.ReadByte();

                    // Read inactivity timeout
                    dataSource.iMessageTimeout = reader.ReadByte();

                    // Screen Title
                    byte[] stitle = reader.ReadBytes(iTitleLength);
                    string screenTitle = Configuration.Current.Identity.LanguageEncoding.GetString(stitle, 0, stitle.Length);
                    // Zero padding is stripped so a short title does not carry trailing NUL
                    // characters.
                    dataSource.iScreenTitle = screenTitle.Replace("\0", string.Empty);

                    List<short> choiceRefs = new List<short>();

                    // Read back the byte reference of each choice
                    for (byte choiceNumber = 0; choiceNumber < receivedChoiceCount; ++choiceNumber)
                    {
                        choiceRefs.Add(reader.ReadInt16());
                    }

                    // Read the rest of the data (including any list heading)
                    int dataLength = (int)(reader.BaseStream.Length - reader.BaseStream.Position);
                    byte[] data = reader.ReadBytes(dataLength);

                    // Despite its name, this ends as the length of the choice text, which is the
                    // index of the first zero byte. In the example above it is 3.
                    int headingLength = 0;
                    while (headingLength < dataLength && data[headingLength] != 0x00)
                    {
                        ++headingLength;
                    }

                    string messageData = Configuration.Current.Identity.LanguageEncoding.GetString(data, 0, headingLength);

                    // The byte after the terminator gives the heading length. In the example,
                    // data[4] is 3 and 3 + 2 + 3 = 8 fits, so bytes 5 to 7 become "Hdr". If the
                    // length byte is missing or too large, the heading stays empty.
                    if (headingLength + 1 < dataLength)
                    {
                        int headingDataLength = (int)data[headingLength + 1];

                        if (headingLength + 2 + headingDataLength <= dataLength)
                        {
                            dataSource.iListHeading = Configuration.Current.Identity.LanguageEncoding.GetString(data, headingLength + 2, headingDataLength);
                        }
                    }

                    string[] receivedChoices = messageData.Split('\n');

                    // Texts and references are paired by index. References without a text are
                    // skipped, and texts beyond the reference count are ignored.
                    for (int i = 0; i < choiceRefs.Count; ++i)
                    {
                        if (i < receivedChoices.Length)
                        {
                            dataSource.Add(new BidJobListDataRow(receivedChoices[i], choiceRefs[i]));
                        }
                    }

                    return dataSource;
                }
            }
        }

        /// <summary>
        /// Returns null for an empty packet. Otherwise it hands the bytes to Parse, where a packet
        /// too short for the header makes BinaryReader throw EndOfStreamException.
        /// </summary>
        public static BidJobListDataSource ParseMessage(Packet aPacket)
        {
            byte[] aData = aPacket.data;

            if (aData.Length > 0)
            {
                return Parse(aData);
            }

            return null;
        }

        /// <summary>
        /// The reply is three bytes: the message reference byte followed by the selected row's
        /// Int16 reference, written little-endian by BinaryWriter. A row must be selected before
        /// this is called.
        /// </summary>
        public byte[] CreateResponseMessage()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(iMessageReference);
                    writer.Write(SelectedItem.Reference);

                    return stream.ToArray();
                }
            }
        }

        public new BidJobListDataRow this[int pos]
        {
            get { return (BidJobListDataRow)base[pos]; }
        }

        public new BidJobListDataRow SelectedItem
        {
            get { return (BidJobListDataRow)base.SelectedItem; }
        }

        public new BidJobListDataRow MoveSelectedTop()
        {
            return (BidJobListDataRow)base.MoveSelectedTop();
        }

        public new BidJobListDataRow MoveSelectedUp()
        {
            return (BidJobListDataRow)base.MoveSelectedUp();
        }

        public new BidJobListDataRow MoveSelectedDown()
        {
            return (BidJobListDataRow)base.MoveSelectedDown();
        }

        public new BidJobListDataRow MoveSelectedBottom()
        {
            return (BidJobListDataRow)base.MoveSelectedBottom();
        }
    }
}
