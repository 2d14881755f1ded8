using Android.Content;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Data;
using Zaltelio.UI.Settings;

namespace Zaltelio.Devices.Power
{
    class AndroidPowerHandler : PowerHandler
    {
        public override void Start()
        {
        }

        public override void ShutDown()
        {
            // Finishing makes TaxiActivity.OnDestroy see IsFinishing, and it then exits the
            // process.
            AndroidAppContext.MainActivity.Finish();
        }

        public override void Restart()
        {
            AndroidAppContext.MainActivity.Finish();

            // All the context objects have to be set to null, as a complete restart of the app is required.
            TaxiDataSource.Current = null;
            // TaxiActivity.OnCreate rebuilds everything only when OpSystem.Current is null, so the
            // statics that outlive the activity must be cleared.
            OpSystem.Current = null;
            Device.Current = null;
            AndroidAppContext.Wrapper = null;
        }

        public override void TurnOn()
        {
        }

        public override void CancelRequest()
        {
        }
    }
}
