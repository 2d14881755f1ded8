/*
 * Holds one corner of a zone polygon: an Id used for ordering and lookup, X and Y coordinates that
 * ContainsPoint compares with longitude and latitude, an Attribute byte and an Active flag. Write
 * and the BinaryReader constructor use the same field order, 11 bytes per point: bool, byte, Int32
 * X, Int32 Y, byte.
 */
using System;
using System.IO;

namespace Zaltelio.Taxi.Data.ZoneLocating
{
    public class ZonePoint
    {
        #region Private Fields

        private bool iActive;
        private byte iId;
        private int iX;
        private int iY;
        private byte iAttribute;

        #endregion

        #region Properties

        public bool Active
        {
            get { return iActive; }
            set { iActive = value; }
        }

        public byte Id
        {
            get { return iId; }
            set { iId = value; }
        }

        public int X
        {
            get { return iX; }
            set { iX = value; }
        }

        public int Y
        {
            get { return iY; }
            set { iY = value; }
        }

        public byte Attribute
        {
            get { return iAttribute; }
            set { iAttribute = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Starts inactive, so ContainsPoint ignores such a point until Active is set.
        /// </summary>
        public ZonePoint()
        {
            iActive = false;
            iId = 0;
            iX = 0;
            iY = 0;
            iAttribute = 0;
        }

        public ZonePoint(BinaryReader aReader)
        {
            iActive = aReader.ReadBoolean();
            iId = aReader.ReadByte();
            iX = aReader.ReadInt32();
            iY = aReader.ReadInt32();
            iAttribute = aReader.ReadByte();
        }

        /// <summary>
        /// Arguments come Y before X, unlike the stream order; points built here are active.
        /// </summary>
        public ZonePoint(byte aId, int aY, int aX, byte aAttribute)
        {
            iActive = true;
            iId = aId;
            iX = aX;
            iY = aY;
            iAttribute = aAttribute;
        }

        #endregion

        #region Public Methods

        public void Write(BinaryWriter aWriter)
        {
            aWriter.Write(iActive);
            aWriter.Write(iId);
            aWriter.Write(iX);
            aWriter.Write(iY);
            aWriter.Write(iAttribute);
        }

        #endregion
    }
}
