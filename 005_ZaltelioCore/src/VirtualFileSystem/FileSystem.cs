using System.IO;
using Android.Content;
using Zaltelio.OperatingSystems;

namespace Zaltelio.VirtualFileSystem
{
    /// <summary>
    /// The folders and files of the program: settings, configuration and media in the app's own files,
    /// logs, maps and updates on the removable storage.
    /// </summary>
    public class FileSystem
    {
        private static FileSystem iCurrent;

        private string iSettingsRoot;
        private string iRemovableRoot;

        public static FileSystem Current
        {
            get
            {
                if (iCurrent == null)
                {
                    iCurrent = new FileSystem();
                }

                return iCurrent;
            }
        }

        // The same roots as AndroidCoreDevice's GetSettingsRootFolder() and GetRemovableStorageRootFolder().
        private FileSystem()
        {
            Context lContext = AndroidAppContext.Wrapper.ApplicationContext;
            iSettingsRoot = lContext.FilesDir.AbsolutePath;
            iRemovableRoot = lContext.GetExternalFilesDir((string)null).AbsolutePath;
        }

        public string SettingsDirectory { get { return Path.Combine(iSettingsRoot, "Settings"); } }
        public string ConfigDirectory { get { return Path.Combine(iSettingsRoot, "Config"); } }
        public string SoundsDirectory { get { return Path.Combine(iSettingsRoot, "Sounds"); } }
        public string ImagesDirectory { get { return Path.Combine(iSettingsRoot, "Images"); } }
        public string ThemesDirectory { get { return Path.Combine(iSettingsRoot, "Themes"); } }
        public string LogsDirectory { get { return Path.Combine(iRemovableRoot, "Logs"); } }
        public string MapsDirectory { get { return Path.Combine(iRemovableRoot, "Maps"); } }
        public string NavigationVoicesDirectory { get { return Path.Combine(iRemovableRoot, "Voices"); } }
        public string RemoteUpdateDirectory { get { return Path.Combine(iRemovableRoot, "RemoteUpdate"); } }
        public string SoftwareUpdateDirectory { get { return Path.Combine(iRemovableRoot, "SoftwareUpdate"); } }

        /// <summary>
        /// While this file is present the program leaves the device's clock and time zone alone.
        /// </summary>
        public string DebugControlFile { get { return Path.Combine(iSettingsRoot, "Debug.txt"); } }

        /// <summary>
        /// The comms log, inside the logs folder (as DebugLogger.Open takes it).
        /// </summary>
        public string CommLogFile { get { return "\\Comms.log"; } }

        public string ReceiptTemplateFile { get { return Path.Combine(ConfigDirectory, "Receipt.txt"); } }
        public string ReceiptLogoFile { get { return Path.Combine(ImagesDirectory, "ReceiptLogo.bmp"); } }
        public string CradleModemSRecordFile { get { return Path.Combine(iSettingsRoot, "CradleModem.s19"); } }
        public string BtPiaFlashImage { get { return Path.Combine(iSettingsRoot, "BtPia.bin"); } }
    }
}
