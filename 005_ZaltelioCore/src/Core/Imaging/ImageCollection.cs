/*
 * Cache of bitmaps keyed by file path, used by ImageLoader so that each image file is loaded once.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Zaltelio.UI.Imaging
{
    public class ImageCollection
    {
        #region Private member data

        private Dictionary<string, Bitmap> iImages;

        #endregion Private member data

        #region Public properties

        /// <summary>
        /// A path that has not been added returns null instead of throwing.
        /// </summary>
        public Bitmap this[string imagePath]
        {
            get
            {
                Bitmap image = null;
                if (iImages.TryGetValue(imagePath, out image))
                {
                    return image;
                }

                return null;
            }
        }

        #endregion Public properties

        #region Construction

        public ImageCollection()
        {
            iImages = new Dictionary<string, Bitmap>();
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// The first bitmap stored under a path wins. Adding the same path again is ignored, and
        /// the extra bitmap is not disposed here.
        /// </summary>
        public void AddImage(string imagePath, Bitmap bitmap)
        {
            if (!iImages.ContainsKey(imagePath))
            {
                iImages.Add(imagePath, bitmap);
            }
        }

        #endregion Public methods
    }
}
