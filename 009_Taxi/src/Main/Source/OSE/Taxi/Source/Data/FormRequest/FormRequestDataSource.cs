/*
 * Parses a server form request into a list of FormRequestDataRow entries and serialises the user's
 * answers back as a response. Parse reads three header bytes (message id, version, sequence) and a
 * field count byte, then that many rows, each consuming its own bytes from the shared reader in
 * turn. CreateResponseMessage writes the stored version, the row count and, for each row, its
 * field id, format byte and current value. The rows' order and Value strings therefore carry the
 * user's input between the two. The typed indexer and selection members hide the base versions and
 * cast their results.
 */
using System.IO;
using Zaltelio.Core.Text;
using Zaltelio.Data;
using Zaltelio.Parameters;
using Zaltelio.Taxi;
using Comms;
using Zaltelio.Taxi.Data.Fare;
using Zaltelio.Taxi.Data.GenericList;

namespace Zaltelio.Taxi.Data.FormRequest
{
    public class FormRequestDataSource : GenericDataSource
    {
        private byte iMessageId;
        private byte iVersionNumber;
        private byte iSequenceNumber;

        public byte MessageId
        {
            get
            {
                return iMessageId;
            }

            set
            {
                iMessageId = value;
            }
        }

        public byte VersionNumber
        {
            get
            {
                return iVersionNumber;
            }

            set
            {
                iVersionNumber = value;
            }
        }

        public byte SequenceNumber
        {
            get
            {
                return iSequenceNumber;
            }

            set
            {
                iSequenceNumber = value;
            }
        }

        public FormRequestDataSource()
        {
            iMessageId = 0;
            iVersionNumber = 0;
            iSequenceNumber = 0;
        }

        /// <summary>
        /// Rows are read back to back, so a wrong title length misaligns every later row. Data
        /// shorter than the header or the announced fields makes BinaryReader throw
        /// EndOfStreamException.
        /// </summary>
        public static FormRequestDataSource Parse(byte[] aData)
        {
            using (MemoryStream formReqStream = new MemoryStream(aData))
            {
                using (BinaryReader formReqReader = new BinaryReader(formReqStream))
                {
                    FormRequestDataSource newFormRequest = new FormRequestDataSource();
                    newFormRequest.MessageId = formReqReader.ReadByte();
                    newFormRequest.VersionNumber = formReqReader.ReadByte();
                    newFormRequest.SequenceNumber = formReqReader.ReadByte();

                    int numberOfFields = formReqReader.ReadByte();
                    for (int dataRow = 0; dataRow < numberOfFields; dataRow++)
                    {
                        FormRequestDataRow formReqRow = new FormRequestDataRow(formReqReader);
                        newFormRequest.Add(formReqRow);
                    }

                    return newFormRequest;
                }
            }
        }

        /// <summary>
        /// A packet with no data yields null instead of an empty form.
        /// </summary>
        public static FormRequestDataSource ParseMessage(Packet aPacket)
        {
            byte[] aPacketData = aPacket.data;
            
            if (aPacketData.Length > 0)
            {
                return Parse(aPacketData);
            }
            return null;
        }

        /// <summary>
        /// Response bytes are the version, the count, then 6 bytes per row: id, format, and the
        /// value as a 4-byte little-endian int. For example, two rows give 2 + 12 = 14 bytes.
        /// MessageId and SequenceNumber are not part of the response.
        /// </summary>
        public byte[] CreateResponseMessage()
        {
            using (MemoryStream responseStream = new MemoryStream())
            {
                using (BinaryWriter responseWriter = new BinaryWriter(responseStream))
                {
                    responseWriter.Write(iVersionNumber);
                    responseWriter.Write((byte)Count);

                    for (int row = 0; row < Count; row++)
                    {
                        FormRequestDataRow formReqRow = this[row];
                        responseWriter.Write(formReqRow.FieldID);
                        responseWriter.Write(formReqRow.FormatByte);
                        responseWriter.Write(StringParser.ToInt32(formReqRow.Value));
                    }

                    return responseStream.ToArray();
                }
            }
        }
        /// <summary>
        /// The casts assume every stored row is a FormRequestDataRow, as Parse adds them; any other
        /// row type makes the cast throw InvalidCastException.
        /// </summary>
        public new FormRequestDataRow this[int pos]
        {
            get
            {
                return (FormRequestDataRow)base[pos];
            }
        }

        public new FormRequestDataRow SelectedItem
        {
            get
            {
                return (FormRequestDataRow)base.SelectedItem;
            }
        }

        /// <summary>
        /// Each move wrapper returns the row chosen by the base class, cast to the form row type.
        /// </summary>
        public new FormRequestDataRow MoveSelectedTop()
        {
            return (FormRequestDataRow)base.MoveSelectedTop();
        }

        public new FormRequestDataRow MoveSelectedUp()
        {
            return (FormRequestDataRow)base.MoveSelectedUp();
        }

        public new FormRequestDataRow MoveSelectedDown()
        {
            return (FormRequestDataRow)base.MoveSelectedDown();
        }

        public new FormRequestDataRow MoveSelectedBottom()
        {
            return (FormRequestDataRow)base.MoveSelectedBottom();
        }
    }
}
