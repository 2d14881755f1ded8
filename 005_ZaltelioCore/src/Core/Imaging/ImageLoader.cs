/*
 * Finds a bitmap for an image name by asking the current theme for its relative path and then
 * looking in per-size image folders. It starts from the device's display size and steps down
 * through smaller sizes until an image fits the requested limits. Loaded bitmaps are cached in an
 * ImageCollection keyed by full file path, so each file is read once per loader and later requests
 * get back the same Bitmap object.
 */
using System.IO;
using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.VirtualFileSystem;
using Zaltelio.UI.Theming;
using Zaltelio.OperatingSystems;

namespace Zaltelio.UI.Imaging
{
    public class ImageLoader
    {
        #region Static members

        /// <summary>
        /// Shared loader, so callers that use it share one cache.
        /// </summary>
        public static ImageLoader Images = new ImageLoader();

        #endregion Static members

        #region Private member data

        private ImageCollection iLoadedImages;

        #endregion Private member data

        #region Construction

        public ImageLoader()
        {
            iLoadedImages = new ImageCollection();
        }

        #endregion Construction

        #region Public methods

        public Bitmap GetImage(string aImageName)
        {
            // -1 for both limits means an image of any size is accepted.
            return GetImage(aImageName, -1, -1);
        }

        public Bitmap GetImage(string imageName, int displayWidth, int displayHeight)
        {
            ImageSize currentImageSize = Device.Current.DisplayImageSize;
            Bitmap image = null;

            while (currentImageSize != ImageSize.None)
            {
                image = GetImage(currentImageSize, imageName, displayWidth, displayHeight);

                // && binds tighter than ||, so a found image is accepted when no limits were given
                // (both -1) or when it fits within both limits. Passing -1 for only one limit can
                // never fit, so every size is tried. If the loop reaches None, the image from the
                // last size tried is returned, which may be null or larger than the limits.
                if (image != null && displayWidth == -1 && displayHeight == -1 || image != null && image.Width <= displayWidth && image.Height <= displayHeight)
                {
                    break;
                }

                // Steps to the next lower ImageSize value.
                currentImageSize--;
            }

            return image;
        }

        #endregion Public methods

        #region Private methods

        private Bitmap GetImage(ImageSize imageSize, string imageName, int displayWidth, int displayHeight)
        {
            if (!string.IsNullOrEmpty(imageName))
            {
                string imageSizeDirectory = GetImageSizeDirectory(imageSize);


                if (!string.IsNullOrEmpty(imageSizeDirectory))
                {
                    string imagePath = Theme.Current.GetImagePath(imageName);

                    if (imagePath.Length > 0)
                    {
                        // The path joins ImagesDirectory, the size folder and the theme's relative
                        // path with the platform separator.
                        string fileName = string.Concat(FileSystem.Current.ImagesDirectory, Path.DirectorySeparatorChar, imageSizeDirectory, Path.DirectorySeparatorChar, imagePath);
                        Bitmap image = iLoadedImages[fileName];

                        if (image != null)
                        {
                            return image;
                        }

                        // Any load failure is swallowed and treated as not found, so the caller's
                        // loop moves on to the next smaller size.
                        try
                        {
                            image = OpSystem.Current.LoadBitmap(fileName);

                            if (image != null)
                            {
                                iLoadedImages.AddImage(fileName, image);
                                return image;
                            }
                        }
                        catch { }
                    }
                }
            }
            return null;
        }

        private string GetImageSizeDirectory(ImageSize aImageSize)
        {
            switch (aImageSize)
            {
                case ImageSize.Large:
                    return "Large";

                case ImageSize.Medium:
                    return "Medium";

                case ImageSize.Small:
                    return "Small";

                // Any size without a folder, including None, gives an empty string, which makes
                // the lookup return null.
                default:
                    return string.Empty;
            }
        }

        #endregion
    }
}
