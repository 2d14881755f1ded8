/*
 * Keeps Address objects in ascending order of the integer form of their house number, and drops an
 * incoming entry whose street, area, postcode and house-number text match one already held.
 * AddAddress is the only way in. It cuts each house number at " - ", converts the rest with
 * Global.StringToInteger, and inserts the entry before the first held one whose converted number
 * is larger. Filter builds its result through the same AddAddress path, so the copy is re-sorted
 * and de-duplicated. The lookups scan the list linearly, and the enumerators hand out the inner
 * List's own enumerator.
 */
using System;
using System.Collections.Generic;

namespace AddressQuery
{
    public class AddressList : IEnumerable<Address>
    {
        private List<Address> iAddresses;

        #region Public methods

        public AddressList()
        {
            iAddresses = new List<Address>();
        }

        /// <summary>
        /// Bounds-checked read: an index below 0, or at or past Count, gives null, whereas GetItem
        /// lets the List indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public Address this[int aPos]
        {
            get
            {
                if (aPos >= 0 && aPos < iAddresses.Count)
                {
                    return iAddresses[aPos];
                }

                return null;
            }
        }

        public int Count
        {
            get
            {
                return iAddresses.Count;
            }
        }

        /// <summary>
        /// Stops at the first address whose house-number text is non-empty; an empty list, or one
        /// with only empty house numbers, gives false.
        /// </summary>
        public bool ContainsHouseNumbers
        {
            get
            {
                for (int i = 0; i < iAddresses.Count; i++)
                {
                    Address address = GetItem(i);

                    if (address != null)
                    {
                        if (address.HouseNumber.Length > 0)
                            return true;
                    }
                }

                return false;
            }
        }

        public void AddAddress(int id, string street, string area, string postcode, string houseNumber, int roadId, int sequenceNumber)
        {
            AddAddress(id, street, area, postcode, houseNumber, roadId, sequenceNumber, false);
        }

        public void AddAddress(int aId, string aStreet, string aArea, string aPostcode, string aHouseNumber, int aRoadId, int aSequenceNumber, bool aIsAnywhereOnRoad)
        {
            int houseNumberPos;
            string cleanedHouseNumber;

            // Only the text before " - " counts for ordering. A " - " at index 0 gives position 0,
            // which fails the > 0 test, so the whole text is kept.
            houseNumberPos = aHouseNumber.IndexOf(" - ");

            cleanedHouseNumber = (houseNumberPos > 0 ? aHouseNumber.Substring(0, houseNumberPos) : aHouseNumber);
            int houseNumberInteger = Global.StringToInteger(cleanedHouseNumber);

           
            int insertPos;

            // Defaults to appending, which is used when no held number is larger.
            insertPos = iAddresses.Count;

            // Trace: with held converted numbers 2, 5, 9 and a new 7, the value 9 at index 2 is >
            // 7, so insertPos becomes 2 and the new entry lands between 5 and 9. Entries with an
            // equal number are passed over, so a new one goes after them.
            for (int i = 0; i < iAddresses.Count; i++)
            {
                Address address;

                address = GetItem(i);

                if (address != null)
                {
                    int compareHouseNumberInteger;

                    houseNumberPos = address.HouseNumber.IndexOf(" - ");
                    cleanedHouseNumber = (houseNumberPos > 0 ? address.HouseNumber.Substring(0, houseNumberPos) : address.HouseNumber);
                    compareHouseNumberInteger = Global.StringToInteger(cleanedHouseNumber);
                    
                    if (compareHouseNumberInteger == houseNumberInteger)
                    {
                        #region Same House Number

                        // An equal number alone doesn't block an insert. Only an exact match on
                        // all four strings returns without adding, whatever the id, road id or
                        // sequence number.
                        if (address.IsEqual(aStreet, aArea, aPostcode, aHouseNumber) == true)
                        {
                            return;
                        }
                        
                        #endregion
                    }
                    else if (compareHouseNumberInteger > houseNumberInteger)
                    {
                        #region House number is bigger

                        insertPos = i;
                        break;

                        #endregion                        
                    }
                }
            }

            Address newAddress = new Address(aId, aStreet, aArea, aPostcode, aHouseNumber, aRoadId, aSequenceNumber, aIsAnywhereOnRoad);

            iAddresses.Insert(insertPos, newAddress);
        }

        public int CountRoad(int roadId)
        {
            int count = 0;

            foreach (Address address in iAddresses)
            {
                if (address != null)
                {
                    if (address.RoadID == roadId)
                    {
                        count += 1;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Unchecked: an out-of-range pos makes the List indexer throw, unlike this[].
        /// </summary>
        public Address GetItem(int pos)
        {
            return iAddresses[pos];
        }

        /// <summary>
        /// Returns the first address with the id, or null when none matches.
        /// </summary>
        public Address GetAddress(int id)
        {
            foreach (Address address in iAddresses)
            {
                if (address != null)
                {
                    if (address.ID == id)
                    {
                        return address;
                    }
                }
            }

            return null;
        }

        public void Clear()
        {
            iAddresses.Clear();
        }

        /// <summary>
        /// An empty filter copies every address; otherwise the prefix test runs against
        /// Address.ToString(), so "12 " keeps addresses whose text starts "12 ". StartsWith(string)
        /// uses the current culture and is case-sensitive. The copies are new Address objects, so
        /// their Selected flags start false.
        /// </summary>
        public AddressList Filter(string aNameFilter)
        {
            AddressList addresses = new AddressList();

            foreach (Address address in this)
            {
                if (aNameFilter.Length > 0)
                {
                    if (address.ToString().StartsWith(aNameFilter) == false)
                    {
                        continue;
                    }
                }

                addresses.AddAddress(address.ID, address.Street, address.Area, address.Postcode, address.HouseNumber, address.RoadID, address.SequenceNumber, address.AnywhereOnRoad);
            }

            return addresses;
        }

        /// <summary>
        /// Uses exact string equality, with no trimming or case folding.
        /// </summary>
        public bool ContainsPostcode(string aPostcode)
        {
            for (int i = 0; i < iAddresses.Count; i++)
            {
                Address address = GetItem(i);

                if (address != null)
                {
                    if (address.Postcode == aPostcode)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears the flag on the held objects in place, so any other reference to them sees the
        /// change.
        /// </summary>
        public void DeselectAll()
        {
            foreach (Address address in this)
            {
                address.Selected = false;
            }
        }

        #endregion

        #region IEnumerable<Address> Members

        /// <summary>
        /// Returns the inner List's enumerator, so adding or clearing while a foreach is running
        /// makes it throw InvalidOperationException.
        /// </summary>
        public IEnumerator<Address> GetEnumerator()
        {
            return iAddresses.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return iAddresses.GetEnumerator();
        }

        #endregion

    }
}
