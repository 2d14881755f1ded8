/*
 * Plain holder for what Create found: the success and search flags, the chosen file version and
 * the file path.
 */
using System;


namespace AddressLookup
{
    public class CreationResults
    {
        private bool iCreated;
        private bool iAllowPostcodeSearch;
        private bool iAllowCompositeAreaSearch;
        private FileVersion iVersion;
        private string iFilepath;

        public bool Created
        {
            get { return iCreated; }
            set { iCreated = value; }
        }

        public bool AllowPostcodeSearch
        {
            get { return iAllowPostcodeSearch; }
            set { iAllowPostcodeSearch = value; }
        }

        public bool AllowCompositeAreaSearch
        {
            get { return iAllowCompositeAreaSearch; }
            set { iAllowCompositeAreaSearch = value; }
        }

        public FileVersion Version
        {
            get { return iVersion; }
            set { iVersion = value; }
        }

        public string Filepath
        {
            get { return iFilepath; }
            set { iFilepath = value; }
        }

        /// <summary>
        /// Version stays null and Filepath empty until Create fills them. AllowCompositeAreaSearch
        /// keeps its default of false.
        /// </summary>
        public CreationResults()
        {
            iCreated = false;
            iAllowPostcodeSearch = false;
            iVersion = null;
            iFilepath = string.Empty;
        }
    }
}
