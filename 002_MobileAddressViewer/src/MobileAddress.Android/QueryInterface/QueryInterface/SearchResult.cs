/*
 * SearchResult holds an id, a display name and a mutable Selected flag, and its ToString gives the
 * name. Address derives from it and always passes an empty name to the base. It adds street, area,
 * postcode, house-number text, road id, sequence number and an anywhere-on-road flag, all fixed at
 * construction, and its ToString builds the display text from house number, street and postcode.
 * ConvertHouseNumberToInteger reduces a house-number string to its digits and is shared with the
 * house-number search in BaseQuery.
 */
using System;
using System.Collections.Generic;

namespace AddressQuery
{
    public class SearchResult
    {
        private int iId;
        private string iName = string.Empty;
        private bool iSelected;

        public SearchResult()
        {
        }

        /// <summary>
        /// New results start unselected.
        /// </summary>
        public SearchResult(int aId, string aName)
        {
            iId = aId;
            iName = aName;

            iSelected = false;
        }

        public int ID
        {
            get
            {
                return iId;
            }
        }

        public string Name
        {
            get
            {
                return iName;
            }
        }

        public bool Selected
        {
            get
            {
                return iSelected;
            }

            set
            {
                iSelected = value;
            }
        }

        /// <summary>
        /// Returns the name unchanged.
        /// </summary>
        public override string ToString()
        {
            return iName;
        }
    }

    public class Address : SearchResult
    {
        /// <summary>
        /// Deletes every non-digit and parses what is left: "12A" gives 12, and "1-3" gives 13
        /// since both digit runs are joined. Empty text, text with no digits, or more digits than
        /// an int holds makes int.Parse throw, which is caught and gives 0. A null string also ends
        /// in the catch and gives 0.
        /// </summary>
        public static int ConvertHouseNumberToInteger(string houseNumber)
        {
            int houseNumberInteger = 0;

            try
            {
                string CleanedHouseNumber = houseNumber;

                int iHouseNumberLength = CleanedHouseNumber.Length;

                for (int i = 0; i < iHouseNumberLength; i++)
                {
                    // We don't Char.IsLetterOrDigit because we don't want alphabet chars
                    if (!Char.IsDigit(CleanedHouseNumber[i]))
                    {
                        // If we find a non-digit in the house number we remove it
                        CleanedHouseNumber = CleanedHouseNumber.Remove(i, 1);
                        // Steps back so the character that shifted into index i is tested.
                        i--;
                        iHouseNumberLength--;
                    }
                }

                houseNumberInteger = int.Parse(CleanedHouseNumber);
            }
            catch
            {
                houseNumberInteger = 0;
            }

            return houseNumberInteger;
        }

        private string iStreet = "";
        private string iArea = "";
        private string iPostcode = "";
        private string iHouseNumber = "";
        private int iRoadId;
        private int iSequenceNumber;
        private bool iAnywhereOnRoad;

        #region Public methods

        public Address()
        {
        }

        /// <summary>
        /// Passes an empty name to the base, so Name is always empty for an Address and ToString
        /// supplies the display text; Selected starts false.
        /// </summary>
        public Address(int aId, string aStreet, string aArea, string aPostcode, string aHouseNumber, int aRoadId, int aSequenceNumber, bool aAnywhereOnRoad)
            : base(aId, string.Empty)
        {
            iStreet = aStreet;
            iArea = aArea;
            iPostcode = aPostcode;
            iHouseNumber = aHouseNumber;
            iRoadId = aRoadId;
            iSequenceNumber = aSequenceNumber;
            iAnywhereOnRoad = aAnywhereOnRoad;
        }

        /// <summary>
        /// Copies every Address field except Selected, so the copy starts unselected.
        /// </summary>
        public Address(Address aAddress)
            : base(aAddress.ID, string.Empty)
        {
            iStreet = aAddress.Street;
            iArea = aAddress.Area;
            iPostcode = aAddress.Postcode;
            iHouseNumber = aAddress.HouseNumber;
            iRoadId = aAddress.RoadID;
            iSequenceNumber = aAddress.SequenceNumber;
            iAnywhereOnRoad = aAddress.AnywhereOnRoad;
        }

        #region Properties        

        public string Street
        {
            get
            {
                return iStreet;
            }
        }

        public string Area
        {
            get
            {
                return iArea;
            }
        }

        public string Postcode
        {
            get
            {
                return iPostcode;
            }
        }

        public string HouseNumber
        {
            get
            {
                return iHouseNumber;
            }
        }

        /// <summary>
        /// Recomputed from the stored text on each read.
        /// </summary>
        public int HouseNumberInteger
        {
            get             
            {
                return ConvertHouseNumberToInteger(iHouseNumber);
            }

            
        }

        public int RoadID
        {
            get
            {
                return iRoadId;
            }
        }

        public int SequenceNumber
        {
            get
            {
                return iSequenceNumber;
            }
        }

        public bool AnywhereOnRoad
        {
            get
            {
                return iAnywhereOnRoad;
            }
        }

        #endregion

        /// <summary>
        /// Compares only the four strings with ==, an ordinal, case-sensitive test, and ignores id,
        /// road id, sequence number and flags. AddressList uses this to drop duplicates.
        /// </summary>
        public bool IsEqual(string aStreet, string aArea, string aPostcode, string aHouseNumber)
        {
            if (aStreet == iStreet && aArea == iArea && aPostcode == iPostcode && aHouseNumber == iHouseNumber)
                return true;

            return false;
        }

        /// <summary>
        /// Formats by which parts are present. No house number gives only the postcode, even when a
        /// street is set. No street gives "12 ( P )", no postcode gives "12 S", and otherwise "12 S
        /// ( P )", for house 12, street S and postcode P. AddressList.Filter matches its prefix
        /// against this text.
        /// </summary>
        public override string ToString()
        {
            if (String.IsNullOrEmpty(iHouseNumber))
            {
                return String.Format("{0}", iPostcode);
            } 
            else if (String.IsNullOrEmpty(iStreet))
            {
                return String.Format("{0} ( {1} )", iHouseNumber, iPostcode);
            }
            else if (String.IsNullOrEmpty(iPostcode))
            {
                return String.Format("{0} {1}", iHouseNumber, iStreet);
            }
            else
            {
                return String.Format("{0} {1} ( {2} )", iHouseNumber, iStreet, iPostcode);
            }
        }

        #endregion
    }
}
