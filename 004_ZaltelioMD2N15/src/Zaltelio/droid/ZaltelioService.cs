/*
 * Background service that the activity binds to; its binder carries this service, through which
 * callers can bring the activity to the front.
 */
using Zaltelio.OperatingSystems;
using Android.Content;
using Zaltelio.Core;
using Android.OS;
using Android.Telephony;
using Android.App;

namespace Zaltelio.Droid
{
    [Service]
    public class ZaltelioService : Android.App.Service, IAndroidAppService
    {
        public void BringAppToFront()
        {
            using (Intent lIntent = new Intent(this, typeof(TaxiActivity)))
            {
                // A service has no task of its own, so NewTask is required; with SingleTask launch
                // mode, the existing activity is brought forward.
                lIntent.SetFlags(ActivityFlags.NewTask);
                lIntent.SetAction(Intent.ActionMain);
                lIntent.AddCategory(Intent.CategoryLauncher);
                StartActivity(lIntent);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return new AndroidAppBinder { Service = this };
        }
    }
}
