/*
 * Binds the generic Android navigation controller to the com.google.android.apps.maps package, so
 * its launch and geo: intents target that app.
 */
using System.Reflection.Emit;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Map;
using Zaltelio.UI.Controls;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;


namespace Zaltelio.Navigation
{
    public class GoogleMapsAppController : AndroidNavigationAppController
    {
        public GoogleMapsAppController() : base("com.google.android.apps.maps")
        {
        }
    }
}
