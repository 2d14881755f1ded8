using Android.OS;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// The binder that the app's service returns to the activity that binds it.
    /// </summary>
    public class AndroidAppBinder : Binder
    {
        public IAndroidAppService Service { get; set; }
    }
}
