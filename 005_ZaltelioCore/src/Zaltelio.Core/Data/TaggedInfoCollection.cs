/*
 * Holds an ordered list of tagged items that supports add, insert, clear, indexed reads and
 * foreach. AddIfNotEmpty skips items whose text is empty. Items hands out the internal list
 * itself, so changes made through it change the collection. Because enumeration uses the list's
 * own enumerator, changing the collection during a foreach throws InvalidOperationException.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zaltelio.Data
{
    public class TaggedInfoCollection:IEnumerable<TaggedInfoItem>
    {
        private List<TaggedInfoItem> iItems;

        public TaggedInfoCollection()
        {
            iItems = new List<TaggedInfoItem>();
        }

        public void Add( TaggedInfoItem item )
        {
            iItems.Add( item );
        }

        public void AddIfNotEmpty( TaggedInfoItem aItem )
        {
            // Reads Text.Length, so a null item or null text throws NullReferenceException instead
            // of being skipped.
            if (aItem.Text.Length > 0)
            {
                iItems.Add(aItem);
            }
        }

        public void Insert( int aIndex, TaggedInfoItem aItem )
        {
            // Follows List.Insert, which allows indexes 0 through Count and throws
            // ArgumentOutOfRangeException outside that range.
            iItems.Insert( aIndex, aItem );
        }

        public void Clear()
        {
            iItems.Clear();
        }

        private TaggedInfoItem GetAt( int pos )
        {
            // Out-of-range positions give null, which matches the indexer in the table cell
            // collection.
            if ( ( pos >= 0 )
            &&   ( pos < iItems.Count ) )
            {
                return iItems[ pos ];
            }
            else
            {
                return null;
            }
        }

        public int Count
        {
            get { return iItems.Count; }
        }

        public List<TaggedInfoItem> Items
        {
            // Returns the internal list, not a copy.
            get { return iItems; }
        }

        public TaggedInfoItem this[ int pos ]
        {
            get
            {
                return GetAt( pos );
            }
        }
        #region IEnumerable<TaggedInfoItem> Implementation
        public IEnumerator<TaggedInfoItem> GetEnumerator()
        {
            return iItems.GetEnumerator();
        }
        #endregion

        #region IEnumerable Implementation
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
