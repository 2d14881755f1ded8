/*
 * Extends UniqueStringList with storage in a gzip-compressed text file that holds one item per
 * line. The constructor that takes a filename parses each line with UniqueStringItem.Parse and
 * inserts it, keeping the IDs stored in the file. It does nothing when the file does not exist.
 * Save rewrites the whole file from the current items in sorted order.
 */
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

namespace Zaltelio.Data.Address.Database
{
    /// <summary>
    /// UniqueStringList that is persistent (i.e. can be saved to, and loaded from, file).
    /// </summary>
    public class PersistentUniqueStringList : UniqueStringList
    {
        private string iFilename;

        public string Filename
        {
            get { return iFilename; }
            set { iFilename = value; }
        }

        /// <summary>
        /// Leaves the filename unset; Filename must be assigned before Save, or FileStream gets a
        /// null path.
        /// </summary>
        public PersistentUniqueStringList()
        {            
        }

        public PersistentUniqueStringList(string aFilename)
        {
            iFilename = aFilename;

            if (File.Exists(iFilename))
            {                
                using (FileStream stream = new FileStream(iFilename, FileMode.Open, FileAccess.Read))
                {
                    using (GZipInputStream zipStream = new GZipInputStream(stream))
                    {
                        using (StreamReader reader = new StreamReader(zipStream))
                        {
                            string textLine;
                            while ((textLine = reader.ReadLine()) != null)
                            {
                                UniqueStringItem item = UniqueStringItem.Parse(textLine);
                                // The item overload of Insert keeps the item's own ID and moves
                                // the next free ID past it, so IDs read back match the saved ones.
                                Insert(item);
                            }                            
                        }
                    }
                }
            }            
        }

        public void Save()
        {
            using (FileStream stream = new FileStream(iFilename, FileMode.Create, FileAccess.Write))
            {
                using (GZipOutputStream zipStream = new GZipOutputStream(stream))
                {
                    using (StreamWriter writer = new StreamWriter(zipStream))
                    {
                        // GetStringItems returns dictionary values, which have no defined order.
                        // The items are copied and sorted with their own comparison so the file
                        // order is stable.
                        var sortedList = new List<UniqueStringItem>(GetStringItems());
                        sortedList.Sort();

                        foreach (UniqueStringItem item in sortedList)
                        {
                            // Each line is the item's ToString output, the text the constructor
                            // reads back with UniqueStringItem.Parse.
                            writer.WriteLine(item);
                        }

                    }
                }
            }            
        }
    }
}
