/*
 * Keeps four persistent string-to-ID tables for street names, area names, postcodes and specific
 * area names. Each table is a gzip text file in one data directory. The constructor loads each
 * table from its file when that file exists. Save writes all four back, and
 * ReAssignIdsInAlphabeticOrder renumbers only the first three.
 */
using System.IO;

namespace Zaltelio.Data.Address.Database
{
    /// <summary>
    /// ID length is 32 bits. 0..4,294,967,295
    /// </summary>
    public class IdManager
    {
        private const string StreetNamesFilename = "UniqueStreetNames.txt.gz";
        private const string AreaNamesFilename = "UniqueAreaNames.txt.gz";
        private const string PostcodesFilename = "UniquePostcodes.txt.gz";
        private const string SpecificAreaNamesFilename = "UniqueSpecificAreaNames.txt.gz";

        public readonly PersistentUniqueStringList StreetNames;
        public readonly PersistentUniqueStringList AreaNames;
        public readonly PersistentUniqueStringList Postcodes;

        /// <summary>
        /// Not readonly, because SetSpecificAreaNames can replace this list after construction.
        /// </summary>
        public PersistentUniqueStringList SpecificAreaNames;
        private string iDataDirectory;

        public IdManager(string aDataDirectory)
        {
            iDataDirectory = aDataDirectory;
            StreetNames = new PersistentUniqueStringList(FullPath(StreetNamesFilename));
            AreaNames = new PersistentUniqueStringList(FullPath(AreaNamesFilename));
            Postcodes = new PersistentUniqueStringList(FullPath(PostcodesFilename));
            SpecificAreaNames = new PersistentUniqueStringList(FullPath(SpecificAreaNamesFilename));
        }

        public string UniqueStreetNamesFilename
        {
            get { return FullPath(StreetNamesFilename); }
        }

        /// <summary>
        /// Every table file is resolved with Path.Combine against the directory given to the
        /// constructor.
        /// </summary>
        private string FullPath(string aFilename)
        {
            return Path.Combine(iDataDirectory, aFilename);
        }

        public void Save()
        {
            StreetNames.Save();
            AreaNames.Save();
            Postcodes.Save();
            SpecificAreaNames.Save();
        }

        public void ReAssignIdsInAlphabeticOrder()
        {
            StreetNames.ReAssignIdsInAlphabeticOrder();
            AreaNames.ReAssignIdsInAlphabeticOrder();
            // SpecificAreaNames is not part of this call, so its IDs keep their current numbers.
            Postcodes.ReAssignIdsInAlphabeticOrder();
        }

        /// <summary>
        /// Adopts a list built elsewhere and points its Filename at this manager's file, so the
        /// next Save writes it into the data directory.
        /// </summary>
        public void SetSpecificAreaNames(PersistentUniqueStringList specificAreaNames)
        {
            SpecificAreaNames = specificAreaNames;
            SpecificAreaNames.Filename = FullPath(SpecificAreaNamesFilename);
        }
    }
}
