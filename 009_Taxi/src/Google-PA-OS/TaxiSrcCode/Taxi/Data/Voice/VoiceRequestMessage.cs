/*
 * Holds a request for voice audio: push-to-talk and speaker states with their timeouts, a channel,
 * an optional text message and an optional phone number. One constructor decodes these from a
 * received packet's bytes. The other builds them from given values and leaves the text fields
 * empty. The boolean properties reduce the raw bytes to on or off, and CreateUserMessage wraps the
 * text as a normal message row.
 */
using System;
using System.Text;
using Comms;
using System.IO;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Messages;

namespace Zaltelio.Taxi.Data.Voice {
    public class VoiceRequestMessage {
        private byte iPttOn;
        private byte iPttTimeout;
        private byte iSpeakerOn;
        private byte iSpeakerTimeout;
        private byte iChannelSelect;
        private string iMessage;
        private string iPhoneNumber;

        /// <summary>
        /// Get if the PTT button is pressed.
        /// </summary>
        public bool PttOn {
            get {
                // Any nonzero byte counts as on, not just 1.
                if (iPttOn != 0) {
                    return true;
                }
                return false;
            }
        }

        public byte PttTimeout {
            get { return iPttTimeout; }
        }

        /// <summary>
        /// Get if the speaker is pressed.
        /// </summary>
        public bool SpeakerOn {
            get {
                if (iSpeakerOn != 0) {
                    return true;
                }
                return false;
            }
        }

        public byte SpeakerTimeout {
            get { return iSpeakerTimeout; }
        }

        /// <summary>
        /// Get the channel the driver has chosen to communicate on.
        /// </summary>
        public byte ChannelSelect {
            get { return iChannelSelect; }
        }

        /// <summary>
        /// Get the message sent if there is one.
        /// </summary>
        public string Message {
            get { return iMessage; }
        }

        public bool ShowMessage {
            get {
                // Neither constructor leaves iMessage null, so this only separates empty from
                // non-empty text.
                if (iMessage.Length > 0) {
                    return true;
                }
                return false;
            }
        }

        public bool VoiceOn {
            get {
                if (PttOn || SpeakerOn) {
                    return true;
                }
                return false;
            }
        }

        public string PhoneNumber {
            get { return iPhoneNumber; }
        }

        // Used to receive the packet requesting audio.
        public VoiceRequestMessage(Packet aPacket) {
            iMessage = String.Empty;
            iPhoneNumber = String.Empty;

            // Fields are read in this order: a leading level byte; then PTT on, PTT timeout,
            // speaker on, speaker timeout and channel, one byte each; then a length-prefixed
            // message; and, if bytes remain, a length-prefixed phone number.
            using (MemoryStream ms = new MemoryStream(aPacket.data)) {
                using (BinaryReader reader = new BinaryReader(ms)) {
                    byte packetLevel = reader.ReadByte();
                    iPttOn = reader.ReadByte();
                    iPttTimeout = reader.ReadByte();
                    iSpeakerOn = reader.ReadByte();
                    iSpeakerTimeout = reader.ReadByte();
                    iChannelSelect = reader.ReadByte();
                    iMessage = this.ReadString(reader);

                    //Check to see if there is more data, such as the calling number
                    if (ms.Position < ms.Length) {
                        iPhoneNumber = this.ReadString(reader);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a request from known values. Message and phone number start empty, so ShowMessage
        /// is false.
        /// </summary>
        public VoiceRequestMessage(byte aPttOn, byte aPttTimeout, byte aSpeakerOn, byte aSpeakerTimeout, byte aChannelSelect) {
            iPttOn = aPttOn;
            iPttTimeout = aPttTimeout;
            iSpeakerOn = aSpeakerOn;
            iSpeakerTimeout = aSpeakerTimeout;
            iChannelSelect = aChannelSelect;
            iMessage = String.Empty;
            iPhoneNumber = String.Empty;
        }

        /// <summary>
        /// The row is built even when the message is empty; ShowMessage tells whether there is text
        /// to show.
        /// </summary>
        public MessageDataRow CreateUserMessage() {
            return new MessageDataRow(iMessage, MessageDataRow.MessageType.Normal);
        }

        /// <summary>
        /// Reads a one-byte length and then that many bytes, so at most 255 bytes are read. The
        /// bytes are decoded with the configured language encoding, and a length of 0 gives an
        /// empty string. Null characters are stripped, so text decoded as "Hi" followed by two
        /// nulls becomes "Hi".
        /// </summary>
        private string ReadString(BinaryReader aReader) {
            string readString = string.Empty;
            byte messageLength = aReader.ReadByte();
            if (messageLength > 0) {
                // ReadBytes returns fewer bytes than requested if the stream ends early, and the
                // decode uses the count actually read.
                byte[] rawData = aReader.ReadBytes(messageLength);
                readString = Configuration.Current.Identity.LanguageEncoding.GetString(rawData, 0, rawData.Length);
                readString = readString.Replace("\0", string.Empty);
            }
            return readString;
        }
    }
}
