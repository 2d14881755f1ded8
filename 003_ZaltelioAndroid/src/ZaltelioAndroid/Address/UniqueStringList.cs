using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;

namespace Zaltelio.Data.Address.Database
{
    /// <summary>
    /// Provides a list of unique strings, each with its own ID number.
    /// </summary>
    public class UniqueStringList
    {
        private uint iNextId = 1; // 0 is used to identify unknown strings
        private Dictionary<string, UniqueStringItem> iNameDictionary = new Dictionary<string, UniqueStringItem>();
        private Dictionary<uint, string> iIdDictionary = new Dictionary<uint, string>();

        public int Count
        {
            get { return iNameDictionary.Count; }
        }

        public uint GetId(string aText)
        {
            // NB. If that string doesn't exist, KeyNotFoundException exception is thrown
            return iNameDictionary[aText].Id;
        }

        public string GetName(uint aId)
        {
            // If that id doesn't exist return "?"
            if (iIdDictionary.ContainsKey(aId))
            {
                return iIdDictionary[aId];    
            }
            else
            {
                return "?";
            }
        }

        /// <summary>
        /// Existing text increments its Count and keeps its ID. New text takes iNextId.
        /// </summary>
        public uint Insert(string aText)
        {
            if (iNameDictionary.ContainsKey(aText))
            {
                UniqueStringItem item = iNameDictionary[aText];
                item.Count++;
                return item.Id;
            }
            else
            {
                UniqueStringItem item = new UniqueStringItem(iNextId, aText);
                Insert(item); // Don't increment count if already present
                return item.Id;
            }        
        }

        /// <summary>
        /// Keeps iNextId above the highest ID seen, so loaded IDs 1 and 5 make the next ID 6.
        /// </summary>
        public void Insert(UniqueStringItem aUniqueStringItem)
        {
            iNameDictionary[aUniqueStringItem.Text] = aUniqueStringItem;
            iIdDictionary[aUniqueStringItem.Id] = aUniqueStringItem.Text;

            if (iNextId <= aUniqueStringItem.Id)
            {
                iNextId = aUniqueStringItem.Id + 1;
            }
        }

        /// <summary>
        /// This is a live view of the dictionary; inserting while enumerating it throws.
        /// </summary>
        protected IEnumerable<UniqueStringItem> GetStringItems()
        {
            return iNameDictionary.Values;
        }

        /// <summary>
        /// Resets the list to empty and repopulates the list, ordered by text string,
        /// assigning Ids in alphabetic order.
        /// </summary>
        public void ReAssignIdsInAlphabeticOrder()
        {
            // Sorting uses UniqueStringItem's comparison. New items then get IDs 1, 2, 3 and so on
            // in that order, so "b","a" becomes a=1, b=2.
            var AlphaBetical = new List<UniqueStringItem>(iNameDictionary.Values);
            AlphaBetical.Sort();

            iNameDictionary.Clear();
            iNextId = 1;
    
            foreach (var item in AlphaBetical)
            {
                Insert(item.Text);
            }            
        }
    }
}
