namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// Android contains powerful hooks for interacting with applications for which the user didn't write.
    /// 
    /// OperatingSystem contains a static property named AndroidAppService that contains a reference to an IAndroidAppService instance
    /// that should exist for the life of the app.
    /// </summary>
    public interface IAndroidAppService
    {
        /// <summary>
        /// Returns this app to the foreground, for example after another application has taken the
        /// screen.
        /// </summary>
        void BringAppToFront();
    }
}
