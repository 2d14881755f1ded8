/*
 * Represents a saved favourite address: a street, a zone number with its looked-up name, and a map
 * coordinate. It is shown in a list as a single 'street, zone' column and packed by BuildMessage
 * into a compact binary message.
 */
using System;
using System.IO;
using Zaltelio.Core.Gps;
using Zaltelio.Data;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.Addresses
{
    public class FavouriteAddressDataRow : TableDataRow
    {
        #region Constructors
        public FavouriteAddressDataRow(string aStreet, short aZone, MapPoint aCoordinate)
        {
            iStreet = aStreet;
            // The zone name is resolved once, here, so later changes to the zone data do not alter
            // this row.
            iZoneName = TaxiDataSource.Current.ZoneInformation.GetZoneName(aZone).Trim();
            iZone = aZone;
            iCoordinate = aCoordinate;
        }

        public string Address
        {
            get
            {
                // Joins street and zone name with ', ' only when both are present: 'Main Road' and
                // 'North' give 'Main Road, North', and an empty street gives just 'North'.
                string lString = iStreet;
                if (!string.IsNullOrEmpty(iZoneName))
                {
                    if (lString.Length > 0)
                    {
                        lString += ", ";
                    }
                    lString += iZoneName;
                }
                return lString;
            }
        }

        public string Street
        {
            get
            {
                return iStreet;
            }
        }
        public short Zone
        {
            get
            {
                return iZone;
            }
        }
        public MapPoint Coordinate
        {
            get
            {
                return iCoordinate;
            }
        }
        #endregion

        #region Methods

        public byte[] BuildMessage()
        {
            using (MemoryStream lStream = new MemoryStream())
            using (BinaryWriter lWriter = new BinaryWriter(lStream))
            {
                byte[] lName = Configuration.Current.Identity.LanguageEncoding.GetBytes(iStreet);
                int lNameLength = Math.Min(lName.Length, KMaxStreetLength);

                // Packs the encoded name's byte length (at most 20, which fits the top 7 bits)
                // above the zone's low 9 bits. For length 9 and zone 37 the value is 9<<9 | 37 =
                // 4645, and zone numbers above 511 keep only their low 9 bits.
                lWriter.Write((UInt16)((lNameLength << 9) | (iZone & 0x01ff)));
                lWriter.Write(iCoordinate.LatitudeMilliArcSeconds);
                lWriter.Write(iCoordinate.LongitudeMilliArcSeconds);
                lWriter.Write(lName, 0, lNameLength);

                return lStream.ToArray();
            }
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection lColumns = new TableDataRowColumnCollection();
            lColumns.Add(new TableDataRowColumn(Address, TableDataRowColumn.TableDataType.AlphaNumeric));
            return lColumns;
        }
        #endregion

        #region Private Fields
        private string iStreet;
        private string iZoneName;
        private short iZone;
        private MapPoint iCoordinate;
        private const int KMaxStreetLength = 20;
        #endregion
    }
}
