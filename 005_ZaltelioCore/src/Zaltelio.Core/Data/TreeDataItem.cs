/*
 * One node of a display tree. It holds a name used for lookups, an icon key, display text and a
 * child collection, along with visible, expanded, selected and translate flags. DisplayText is
 * translated through the current locale unless translation is turned off. Expandable is derived
 * from the number of children, not stored. The TreeDataCollection methods walk SubItems to find
 * nodes by name, set Selected on a match and Expanded on its ancestors, and clear nodes
 * recursively.
 */
using System;
using System.Drawing;
using Zaltelio.Locales;
using Zaltelio.UI.Imaging;

namespace Zaltelio.Data
{
    public class TreeDataItem
    {
        private string iName;
        private string iIcon;
        /// <summary>
        /// Every constructor creates this collection, so the recursive searches in
        /// TreeDataCollection can read SubItems without a null check.
        /// </summary>
        private TreeDataCollection iSubItems;
        private string iDisplayText;
        private bool iVisible;
        private bool iExpanded;
        private bool iSelected;
        /// <summary>
        /// True by default, so the display text is treated as a translation key unless the
        /// four-argument constructor or the setter turns this off.
        /// </summary>
        private bool iTranslateText;

        public TreeDataItem()
        {
            // New nodes start visible, collapsed and unselected, with empty strings rather than
            // nulls.
            iName = String.Empty;
            iIcon = String.Empty;
            iDisplayText = String.Empty;
            iSubItems = new TreeDataCollection();
            iVisible = true;
            iExpanded = false;
            iSelected = false;
            iTranslateText = true;
        }

        /// <summary>
        /// The name given here is the key that GetItem, SelectItem and the dotted owner paths of
        /// TreeDataCollection.Add match against.
        /// </summary>
        public TreeDataItem( string name, string icon, string displayText )
        {
            iName = name;
            iIcon = icon;
            iDisplayText = displayText;
            iSubItems = new TreeDataCollection();
            iVisible = true;
            iExpanded = false;
            iSelected = false;
            iTranslateText = true;
        }

        /// <summary>
        /// Pass false for text that is already in its final form, such as user data that has no
        /// translation entry.
        /// </summary>
        public TreeDataItem( string aName, string aIcon, string aDisplayText, bool aTranslateText )
        {
            iName = aName;
            iIcon = aIcon;
            iDisplayText = aDisplayText;
            iSubItems = new TreeDataCollection();
            iVisible = true;
            iExpanded = false;
            iSelected = false;
            iTranslateText = aTranslateText;
        }

        public string Name
        {
            get { return iName; }
            set { iName = value; }
        }

        public string UntranslatedDisplayText
        {
            get { return iDisplayText; }
        }
        
        public string DisplayText
        {
            get
            {
                if ( iTranslateText )
                {
                    // The stored text is used as the lookup key, and the lookup is repeated on
                    // every read.
                    return Locale.Current.Translations[ iDisplayText ];
                }
                else
                {
                    return iDisplayText;
                }
            }
        }
 
        public TreeDataCollection SubItems
        {
            get { return iSubItems; }
        }

        public bool Visible
        {
            get { return iVisible; }
            set { iVisible = value; }
        }

        public bool Expandable
        {
            get
            {
                // Counts all children, including hidden ones, so a node whose children are all
                // invisible still reports true.
                if ( 0 == iSubItems.Count )
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// TreeDataCollection.SelectItem sets this to true on ancestors of the selected node and to
        /// false on other nodes it visits.
        /// </summary>
        public bool Expanded
        {
            get { return iExpanded; }
            set { iExpanded = value; }
        }

        public bool Selected
        {
            get { return iSelected; }
            set { iSelected = value; }
        }

        public bool TranslateText
        {
            get { return iTranslateText; }
            set { iTranslateText = value; }
        }

        /// <summary>
        /// The image is requested at the given size on every call.
        /// </summary>
        public Bitmap GetIcon( int displayWidth, int displayHeight )
        {
            return ImageLoader.Images.GetImage(iIcon, displayWidth, displayHeight);
        }

        /// <summary>
        /// Clears this node's descendants through the collection; the node itself stays in its
        /// parent.
        /// </summary>
        public void RemoveAllItems()
        {
            // Remove all sub-items.
            iSubItems.RemoveAllItems();
        }
    }
}
