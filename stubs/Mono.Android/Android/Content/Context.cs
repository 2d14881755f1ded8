// Stand-in for Android.Content.Context: the app's environment; its files are folders under the host's
// data folder (environment variable ANDROID_DATA, else a folder in the temporary folder).
using System.IO;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext
        {
            get { return this; }
        }

        public virtual string PackageName
        {
            get { return "com.zaltelio.taxi"; }
        }

        public virtual Java.IO.File FilesDir
        {
            get { return Folder("files"); }
        }

        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            return Folder(type == null ? Path.Combine("external", "files") : Path.Combine("external", "files", type));
        }

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return null;
        }

        private static Java.IO.File Folder(string relative)
        {
            string data = global::System.Environment.GetEnvironmentVariable("ANDROID_DATA");
            if (string.IsNullOrEmpty(data))
            {
                data = Path.Combine(Path.GetTempPath(), "zaltelio-android");
            }

            string path = Path.Combine(data, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}
