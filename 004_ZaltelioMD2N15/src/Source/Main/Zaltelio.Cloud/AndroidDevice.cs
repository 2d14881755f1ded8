/*
 * Supplies the Android device layer. It plugs in the Android audio, backlight and power handlers,
 * reports battery state from the shared broadcast receiver, answers version queries from the
 * platform build information, and hands package installs to the system installer.
 */
using Android.Content;
using System;
using Zaltelio.OperatingSystems;
using Android.OS;
using Zaltelio.Devices.Power;
using Zaltelio.Taxi.Data;
using Zaltelio.Devices.Audio;
using Zaltelio.Devices.Backlight;
using Android.Net;

namespace Zaltelio.Droid
{
    internal class AndroidDevice : Zaltelio.Devices.AndroidCoreDevice
    {
        public AndroidDevice(bool aIsCloudApp) : base(aIsCloudApp)
        {
            iAudioPlayer = new AndroidAudioPlayer();
            iBacklightHandler = new AndroidBacklightHandler();
            iPowerHandler = new AndroidPowerHandler();
        }

        public override bool UsingBattery()
        {
            return true;
        }

        public override int BatteryChargePercentage()
        {
            // Reading the charge also updates the inherited external-power flag from the same
            // receiver, so that flag is only as current as the last call to this method.
            iOnExternalPower = (Zaltelio.OperatingSystems.AndroidAppContext.BroadcastReceiver.OnExternalPower);
            return Zaltelio.OperatingSystems.AndroidAppContext.BroadcastReceiver.BatteryLevel;
        }

        public override string GetVersionString(string aCategory)
        {
            // Only these four category names are answered here; any other name, including null,
            // goes to the base implementation.
            switch (aCategory)
            {
                case "ModelAndManufacturer":
                    return Build.Model;
                case "FirmwareVersion":
                    return Build.Display;
                case "ModemImei":
                    return GetModemImei();
                case "OsVersion":
                    return Build.VERSION.Release;
                default:
                    return base.GetVersionString(aCategory);
            }
        }

        public override void InstallSoftwarePackage(string aPackagePath)
        {
            // Builds a file-scheme URI from the path and opens it with the package-archive MIME
            // type, so the system package installer handles it; the method returns without waiting
            // for the install.
            using (Android.Net.Uri.Builder lBuilder = new Android.Net.Uri.Builder())
            {
                lBuilder.Path(aPackagePath);
                lBuilder.Scheme("file");

                using (Intent lIntent = new Intent(Intent.ActionView))
                {
                    lIntent.SetDataAndType(lBuilder.Build(), "application/vnd.android.package-archive");
                    lIntent.SetFlags(ActivityFlags.NewTask);
                    AndroidAppContext.MainActivity.StartActivity(lIntent);
                }
            }
        }

    }
}
