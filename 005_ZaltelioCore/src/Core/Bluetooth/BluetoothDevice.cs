/*
 * Holds the name, address, device type and port type of one Bluetooth device, and is the base that
 * the per-device worker threads extend. A device can be copied or read from a binary stream,
 * written back in the same field order, and shown as a table row. The port type starts as None and
 * is set later, once a port has actually been opened for the device.
 */
using System;
using System.IO;

using Zaltelio.Data;

namespace Zaltelio.Core.Bluetooth
{
    /// <summary>
    /// This class defines all the data about a bluetooth device of a particular type
    /// (GPS, Meter, Printer, BTPIA or Card Reader).
    /// </summary>
    public class BluetoothDevice : TableDataRow
    {
        public string Name
        {
            get { return iName; }
        }
        public string Address
        {
            get { return iAddress; }
        }
        public BluetoothPort.BluetoothDeviceType Type
        {
            get { return iType; }
        }
        public BluetoothPortType PortType
        {
            get { return iPortType; }
            // Protected so that a subclass can record the port type of the port it actually
            // opened. BluetoothThread.Connect does this.
            protected set { iPortType = value; }
        }
        public BluetoothDevice(string aName, string aAddress, BluetoothPort.BluetoothDeviceType aType)
        {
            iName = aName;
            iAddress = aAddress;
            iType = aType;
            // No port has been opened yet, so the kind of port is unknown.
            iPortType = BluetoothPortType.None;
        }
        /// <summary>
        /// All four fields are copied, including the port type already learned. BluetoothThread
        /// builds its worker from an existing device this way.
        /// </summary>
        public BluetoothDevice(BluetoothDevice aDevice)
        {
            iName = aDevice.iName;
            iAddress = aDevice.iAddress;
            iType = aDevice.iType;
            iPortType = aDevice.iPortType;
        }
        public BluetoothDevice(BinaryReader aReader)
            : this(aReader, true)
        {
        }
        /// <summary>
        /// The fields are read in the order Write uses: name string, address string, type byte,
        /// then an optional port-type byte. Pass false for records that end after the type byte.
        /// Write always emits that byte, so its records need true.
        /// </summary>
        public BluetoothDevice(BinaryReader aReader, bool aWithPortType)
        {
            iName = aReader.ReadString();
            iAddress = aReader.ReadString();
            // The byte is cast without a range check, so an unknown value becomes an unnamed enum
            // value.
            iType = (BluetoothPort.BluetoothDeviceType)aReader.ReadByte();
            if (aWithPortType)
            {
                iPortType = (BluetoothPortType)aReader.ReadByte();
            }
            else
            {
                iPortType = BluetoothPortType.None;
            }
        }
        /// <summary>
        /// This order must match the BinaryReader constructor, or every later field is read from
        /// the wrong offset.
        /// </summary>
        public void Write(BinaryWriter aWriter)
        {
            aWriter.Write(iName);
            aWriter.Write(iAddress);
            aWriter.Write((byte)iType);
            aWriter.Write((byte)iPortType);
        }
        /// <summary>
        /// Only the address is checked. A device with an empty name still counts as valid.
        /// </summary>
        public bool IsValid()
        {
            return !String.IsNullOrEmpty(iAddress);
        }
        /// <summary>
        /// The current devices list's columns: the type's icon, name and address.
        /// </summary>
        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
            // The image key is the type's translation key plus ".Icon". For example, a Meter gives
            // "BluetoothType.Meter.Icon", and a CardReader gives "BluetoothType.PaymentPad.Icon".
            lColumns.Add(new TableDataRowColumn(BluetoothPort.GetTypeName(iType) + ".Icon", TableDataRowColumn.TableDataType.Image));
            lColumns.Add(new TableDataRowColumn(iName, TableDataRowColumn.TableDataType.Text));
            lColumns.Add(new TableDataRowColumn(iAddress, TableDataRowColumn.TableDataType.Text));
            return lColumns;
        }

        #region Private items
        private string iName;
        private string iAddress;
        private BluetoothPort.BluetoothDeviceType iType;
        private BluetoothPortType iPortType;
        #endregion
    }
}
