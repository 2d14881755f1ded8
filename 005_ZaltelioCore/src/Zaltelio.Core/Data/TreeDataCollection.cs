using System;
using System.Collections;
using System.Collections.Generic;

namespace Zaltelio.Data
{
    public class TreeDataCollection:IEnumerable<TreeDataItem>
    {
        private List<TreeDataItem> iItems;

        public TreeDataCollection()
        {
            iItems = new List<TreeDataItem>();
        }

        public void Add( TreeDataItem aItem )
        {
            iItems.Add( aItem );
        }

        /// <summary>
        /// Searches aItems, not this collection. Example: owner "A.B" finds the first top-level
        /// "A", then adds the item under "B" inside A's sub-items. Returns false if any part of the
        /// owner path is not found.
        /// </summary>
        public bool Add( TreeDataItem item, string ownerName, TreeDataCollection aItems )
        {
            // Empty owner name means specified item is top level
            if ( 0 == ownerName.Length )
            {
                aItems.Add( item );
                return true;
            }

            // Owner may be specified hierarchically, split into parts
            string[] owners = ownerName.Split( '.' );

            // Split always returns at least one part, so this is always true.
            if ( owners.Length > 0 )
            {
                foreach ( TreeDataItem aParent in aItems)
                {
                    // Only the first parent with a matching name is tried. Its result is returned
                    // even when it is false.
                    if ( ( null != aParent )
                    &&   ( aParent.Name == owners[ 0 ] ) )
                    {
                        // Parent item for specified item found, add to this
                        if ( 1 == owners.Length )
                        {
                            return aParent.SubItems.Add( item, string.Empty, aParent.SubItems );
                        }
                        else
                        {
                            // Construct the next owner string
                            string nextOwnerName = string.Empty;
                            // Rebuilds the rest of the path, for example "A.B.C" becomes "B.C".
                            for ( int ownerSet = 1; ownerSet < owners.Length; ++ownerSet )
                            {
                                if ( 1 < ownerSet )
                                {
                                    nextOwnerName += ".";
                                }
                                nextOwnerName += owners[ ownerSet ];
                            }

                            return Add( item, nextOwnerName, aParent.SubItems );
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Searches depth first: a parent is checked before its children, and children before the
        /// parent's next sibling. The first selected item found is returned.
        /// </summary>
        public TreeDataItem GetSelectedItem()
        {
            // Find the selected item
            foreach ( TreeDataItem item in iItems )
            {
                if ( null != item )
                {
                    if ( item.Selected )
                    {
                        // This is the required item, return it.
                        return item;
                    }

                    // Not the required item, try subitems
                    TreeDataItem subitem = item.SubItems.GetSelectedItem();

                    if ( null != subitem )
                    {
                        // Item found at lower level - return it
                        return subitem;
                    }
                }
            }

            // Item not found
            return null;
        }

        public void DeselectAll()
        {
            // Deselect all items
            foreach ( TreeDataItem item in iItems )
            {
                if ( null != item )
                {
                    item.Selected = false;

                    // Try subitems
                    item.SubItems.DeselectAll();
                }
            }
        }

        /// <summary>
        /// Matches the first item with the name at any depth, in the same order as GetSelectedItem.
        /// </summary>
        public TreeDataItem GetItem( string name )
        {
            // Find the specified item
            foreach ( TreeDataItem item in iItems )
            {
                if ( null != item )
                {
                    if ( item.Name == name )
                    {
                        // This is the required item, return it.
                        return item;
                    }

                    // Not the required item, try subitems
                    TreeDataItem subitem = item.SubItems.GetItem( name );

                    if ( null != subitem )
                    {
                        // Item found at lower level - return it
                        return subitem;
                    }
                }
            }

            // Item not found
            return null;
        }

        public void ShowItem( string name, bool visible )
        {
            // Find the specified item and set its visibility
            TreeDataItem item = GetItem( name );

            if ( null != item )
            {
                item.Visible = visible;
            }
        }

        /// <summary>
        /// Walks the whole tree with no early exit. Every item that does not match is deselected.
        /// Ancestors of a match are expanded and all other branches are collapsed. If the name
        /// appears more than once, every match is selected and the last one found is returned. If
        /// nothing matches, everything ends up deselected and collapsed and null is returned.
        /// </summary>
        public TreeDataItem SelectItem( string name )
        {
            TreeDataItem selected = null;

            // Find the specified item and set it to be selected
            foreach ( TreeDataItem item in iItems )
            {
                if ( null != item )
                {
                    if ( item.Name == name )
                    {
                        // This is the required item, select it.
                        item.Selected = true;
                        selected = item;

                        // Deselect all children of the node
                        item.SubItems.DeselectAll();
                    }
                    else
                    {
                        // Not the required item, deselect this node
                        item.Selected = false;

                        // Try subitems
                        TreeDataItem child = item.SubItems.SelectItem( name );

                        if ( null != child )
                        {
                            // Item found at lower level, expand parent
                            item.Expanded = true;

                            // Remember selected item
                            selected = child;
                        }
                        else
                        {
                            // Not a parent of required item, collapse
                            item.Expanded = false;
                        }
                    }
                }
            }

            // Return the selected item, if found
            return selected;
        }

        /// <summary>
        /// Null entries are skipped and stay in the list.
        /// </summary>
        public void RemoveAllItems()
        {
            // Remove every item and its sub-items
            for ( int pos = 0; pos < iItems.Count; ++pos )
            {
                TreeDataItem item = iItems[ pos ];

                if ( null != item )
                {
                    item.RemoveAllItems();
                    iItems.Remove( item );

                    // Compensate for item removed from list
                    --pos;
                }
            }
        }

        /// <summary>
        /// Only top-level items are checked. A matching item keeps its place and only its children
        /// are removed. Items must not be null.
        /// </summary>
        public void RemoveAllItems( string aParent )
        {
            foreach ( TreeDataItem item in iItems )
            {
                if ( item.Name == aParent )
                {
                    item.RemoveAllItems();
                }
            }
        }

        /// <summary>
        /// Out-of-range positions return null instead of throwing.
        /// </summary>
        private TreeDataItem GetAt( int pos )
        {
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
            get
            {
                return iItems.Count;
            }
        }

        public TreeDataItem this[ int pos ]
        {
            get
            {
                return GetAt( pos );
            }
        }
        #region IEnumerable<TreeDataItem> Implementation
        public IEnumerator<TreeDataItem> GetEnumerator()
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
