/*
 * Represents one configurable command: its name and description translation keys, command number,
 * action, whether it is sent immediately, and its position in the list. It can be read from and
 * written to a binary stream in a fixed field order. Sorting goes through IComparable using the
 * order position.
 */
using System;
using System.IO;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.Data.Commands
{
    public class CommandsDataRow : TableDataRow, IComparable
    {
        #region Properties

        private byte iOrderPosition;

        public byte OrderPosition
        {
            get { return iOrderPosition; }
            set { iOrderPosition = value; }
        }

        /// <summary>
        /// Stores a translation key. The Untranslated properties expose it raw, while CommandName
        /// returns the translated text.
        /// </summary>
        private string iCommandName;

        public string UntranslatedCommandName
        {
            get { return iCommandName; }
        }

        public string UntranslatedCommandDescription
        {
            get { return iCommandDescription; }
        }

        /// <summary>
        /// The getter returns the translation but the setter stores a key, so a value that is set
        /// is not read back unchanged.
        /// </summary>
        public string CommandName
        {
            get { return Locale.Current.Translations[iCommandName]; }
            set { iCommandName = value; }
        }

        private string iCommandDescription;

        public string CommandDescription
        {
            get { return Locale.Current.Translations[iCommandDescription]; }
            set { iCommandDescription = value; }
        }

        private CommandNumber iCommandNumber;

        public CommandNumber CommandNumber
        {
            get { return iCommandNumber; }
            set { iCommandNumber = value; }
        }

        private bool iSendImmediately;

        public bool SendImmediately
        {
            get { return iSendImmediately; }
            set { iSendImmediately = value; }
        }

        private CommandAction iAction;

        public CommandAction Action
        {
            get { return iAction; }
            set { iAction = value; }
        }

        #endregion Properties

        /// <summary>
        /// Defaults give empty keys, order position 0, command Start and the SendMessage action.
        /// </summary>
        public CommandsDataRow()
        {
            iOrderPosition = 0;
            iCommandName = String.Empty;
            iCommandDescription = String.Empty;
            iCommandNumber = CommandNumber.Start;
            iSendImmediately = false;
            iAction = CommandAction.SendMessage;
        }

        public CommandsDataRow(byte orderPos, string name, string description, CommandNumber number, bool sendImmediately, CommandAction action)
        {
            iOrderPosition = orderPos;
            iCommandName = name;
            iCommandDescription = description;
            iCommandNumber = number;
            iSendImmediately = sendImmediately;
            iAction = action;
        }

        /// <summary>
        /// Reads fields in exactly the order Write emits them. The second byte duplicates the order
        /// position and is discarded. The strings use BinaryWriter's length-prefixed format, and
        /// both enums are read as Int16.
        /// </summary>
        public CommandsDataRow(BinaryReader aReader)
        {
            iOrderPosition = aReader.ReadByte();
            aReader.ReadByte();
            iCommandName = aReader.ReadString();
            iCommandDescription = aReader.ReadString();
            iCommandNumber = (CommandNumber)aReader.ReadInt16();
            iSendImmediately = aReader.ReadBoolean();
            iAction = (CommandAction)aReader.ReadInt16();
        }

        /// <summary>
        /// Any change to field order or width here must be mirrored in the BinaryReader
        /// constructor, or later fields will be read misaligned.
        /// </summary>
        public void Write(BinaryWriter aWriter)
        {
            aWriter.Write(iOrderPosition);
            aWriter.Write(iOrderPosition); // Needed for backwards compatibility
            aWriter.Write(iCommandName);
            aWriter.Write(iCommandDescription);
            // Enums are stored as 16 bits, so only values within the short range survive a write
            // and read.
            aWriter.Write((short)iCommandNumber);
            aWriter.Write(iSendImmediately);
            aWriter.Write((short)iAction);
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection data = new TableDataRowColumnCollection();

            data.Add(new TableDataRowColumn(
                CommandName,
                TableDataRowColumn.TableDataType.Text));

            return data;
        }

        #region IComparable Members

        /// <summary>
        /// Orders rows by ascending order position, so a row at position 2 sorts before one at 5. A
        /// null argument compares as equal, and an object that is not a CommandsDataRow throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj != null)
            {
                CommandsDataRow other = (CommandsDataRow)obj;
                return iOrderPosition.CompareTo(other.OrderPosition);
            }

            return 0;
        }

        #endregion IComparable Members
    }
}
