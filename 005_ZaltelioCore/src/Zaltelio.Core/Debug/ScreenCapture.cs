/*
 * Saves the current screen as an image file. Save picks the first unused name of the form
 * screen-N.png in the removable storage root, and SaveAs captures the screen into a bitmap of the
 * device's screen size and writes it in the given format.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using Zaltelio.Devices;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Debug
{
    public class ScreenCapture
    {
        public static void Save()
        {
            // Counts up from 1. The condition fails only when the counter wraps negative, so the
            // loop normally ends at the first free name. For example, if screen-1.png and
            // screen-2.png exist, the image goes to screen-3.png.
            for (int count = 1; count > 0; ++count)
            {
                // Create path to a potential new screen image
                string path = string.Format(@"{0}\screen-{1}.png", Device.Current.GetRemovableStorageRootFolder(), count);

                // Locate next 'empty' file to save to
                if (!File.Exists(path))
                {
                    SaveAs(path, ImageFormat.Png);
                    break;
                }
            }
        }

        public static void SaveAs(string aPath, ImageFormat aFormat)
        {
            ScreenLogistics logistics = Device.Current.ScreenLogistics;
            // The bitmap matches the device's screen size and is disposed once it has been saved.
            using ( Bitmap image = new Bitmap( logistics.Width, logistics.Height ) )
            {
                OpSystem.Current.CaptureScreen( image );
                image.Save( aPath, aFormat );
            }
        }
    }
}
