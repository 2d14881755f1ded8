/*
 * Stores, for each object name, the one name it inherits from. Entries are added directly or by
 * ParseLine from text lines of the form Name.Inherits(Parent). The first mapping stored for a name
 * is kept, and later Add or ParseLine calls for that name are silently ignored. The indexer
 * returns an empty string for an unknown name, while GetInheritance reports through its result
 * whether the name was found.
 */
namespace Zaltelio.UI.Theming
{
    using System;
    using System.Collections.Generic;

    public class InheritanceHierarchy
    {
        private const string Parser_InheritFromStart = ".Inherits(";
        private const string Parser_InheritFromEnd = ")";

		private Dictionary<string, string> iItems;

		#region CONSTRUCTOR
		public InheritanceHierarchy()
        {
			iItems = new Dictionary<string, string>();
        }
        #endregion // END.CONSTRUCTOR

        #region PROPERTY_ACCESSORS
        public String this[string objectName]
        {
            get
            {
				String inheritVisualsFrom = String.Empty;
				if (iItems.TryGetValue(objectName, out inheritVisualsFrom) == true)
				{
					return inheritVisualsFrom;
				}

                return String.Empty;
            }
        }
        #endregion // END.PROPERTY_ACCESSORS
        
        #region PUBLIC_METHODS
        public void Add(string objectName, string inheritFrom)
        {
            if (this.ContainsInheritance(objectName) == false)
            {
				iItems.Add(objectName, inheritFrom);
            }
        }

        public bool GetInheritance(string objectName, out string inheritsFrom)
        {
			if (iItems.TryGetValue(objectName, out inheritsFrom) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool ContainsInheritance(string objectName)
        {
			return iItems.ContainsKey(objectName);
        }
        
        public bool ParseLine(string line)
        {
            // Only tabs are stripped, so spaces around the name or the parent stay part of the
            // stored strings.
            line = line.Replace("\t", "");

            int indexOfInheritance = line.IndexOf(Parser_InheritFromStart);
            if (indexOfInheritance != -1)
            {
                // The search for ")" starts at the ".Inherits(" match, so a ")" inside the object
                // name is not taken as the end.
                int indexOfEndBracket = line.IndexOf(Parser_InheritFromEnd, indexOfInheritance);
                if (indexOfEndBracket != -1)
                {
                    string objectName = line.Substring(0, indexOfInheritance);

                    indexOfInheritance += Parser_InheritFromStart.Length;
                    // Example: "Button.Inherits(Base)" gives a match at 6, a start of 6+10=16 and
                    // ")" at 20, so the parent is the 4 characters "Base"; any text after ")" is
                    // ignored.
                    string inheritsFrom = line.Substring(indexOfInheritance, indexOfEndBracket - indexOfInheritance);

                    if (objectName.Length > 0 && inheritsFrom.Length > 0)
                    {
                        // True is returned even when Add ignores the line because the name already
                        // had a parent.
                        this.Add(objectName, inheritsFrom);

                        return true;
                    }
                }
            }

            return false;
        }
        #endregion // END.PUBLIC_METHODS
    }
}
