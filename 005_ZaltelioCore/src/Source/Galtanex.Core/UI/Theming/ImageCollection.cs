namespace Zaltelio.UI.Theming
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Maps image names to file paths read from image collection files. The first entry for a name
    /// is kept.
    /// </summary>
    public class ImageCollection
    {
        private const string Parser_ImagePathStart = "\"";
        private const string Parser_ImagePathEnd = "\"";

		private Dictionary<string, string> iImagePaths;

        /// <summary>
        /// These are compared against the lowercased text after the last dot, so entries must stay
        /// lowercase and contain no dot.
        /// </summary>
        private string[] ValidImageFileExtensions = { "bmp", "png" };

        #region CONSTRUCTOR
        public ImageCollection()
        {
			iImagePaths = new Dictionary<string, string>();
        }
        #endregion // END.CONSTRUCTOR

        #region PROPERTY_ACCESSORS
        /// <summary>
        /// Returns null for an unknown name. A null name throws from the dictionary.
        /// </summary>
        public String this[string imageName]
        {
            get
            {
                string imagePath = null;
                iImagePaths.TryGetValue(imageName, out imagePath);

                return imagePath;
            }
        }
        #endregion // END.PROPERTY_ACCESSORS

        #region PUBLIC_METHODS
        /// <summary>
        /// Add a new item to our collection.
        /// </summary>
        /// <param name="imageName"></param>
        /// <param name="imagePath"></param>
        public void Add(string imageName, string imagePath)
        {
            // A duplicate name is ignored silently, so the first definition parsed wins.
            if (ContainsImage(imageName) == false)
            {
                iImagePaths.Add(imageName, imagePath);
            }
        }

        /// <summary>
        /// Check for an image in our collection with the given name.
        /// </summary>
        /// <param name="imageName"></param>
        /// <param name="imagePath"></param>
        /// <returns>True if found, else false.</returns>
        public bool GetImagePath(string imageName, out string imagePath)
        {
            if (iImagePaths.TryGetValue(imageName, out imagePath) == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        /// <summary>
        /// Parse a valid line in our image collection files.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public bool ParseLine(string line)
        {
            // Remove any tabs.
            line = line.Replace("\t", "");

            // Split the image name and path.
            string[] imageInfo = line.Split(new char[] { '=' });

            // If we have a valid array with image name and path...
            if (imageInfo.Length == 2 && imageInfo[0].Length > 0 && imageInfo[1].StartsWith(Parser_ImagePathStart))
            {
                // Make a copy of the path.
                string imagePath = imageInfo[1];

                // Remove the quote marks around the image path.
                imagePath = imagePath.Replace(Parser_ImagePathStart, string.Empty);
                // Every quote is removed wherever it sits, so "a.png" becomes a.png.
                imagePath = imagePath.Replace(Parser_ImagePathEnd, string.Empty);

                // If the file ends with a valid image file extension.
                if (this.HasValidExtension(imagePath) == true)
                {
                    // The name is used as written because only tabs are stripped. A space before
                    // '=' stays part of the key, and a space after '=' fails the quote check
                    // instead.
                    this.Add(imageInfo[0], imagePath);

                    // This is true even when the name already existed and Add dropped this line.
                    return true;
                }
            }

            // Reached for a missing or extra '=', an empty name, an unquoted path, or an extension
            // other than bmp or png.
            return false;
        }
        #endregion // END.PUBLIC_METHODS

        #region PRIVATE_METHODS
        private bool ContainsImage(string imageName)
        {
            return iImagePaths.ContainsKey(imageName);
        }

        /// <summary>
        /// Takes the text after the last dot, so img.v2.PNG gives PNG. A name with no dot gives an
        /// empty string.
        /// </summary>
        private string GetImageExtension(string imageName)
        {
            string[] filename = imageName.Split('.');
            if (filename.Length >= 2)
            {
                return filename[filename.Length - 1];
            }

            return string.Empty;
        }

        private bool HasValidExtension(string imageName)
        {
            // Lowercased so PNG and Png both match.
            string extension = GetImageExtension(imageName).ToLower();

            foreach (string item in ValidImageFileExtensions)
            {
                if (item == extension)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion // END.PRIVATE_METHODS
    }
}
