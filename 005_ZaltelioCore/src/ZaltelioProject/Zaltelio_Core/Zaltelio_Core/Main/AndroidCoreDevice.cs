/*
 * Android version of Device, supplying folders, storage checks, SIM count, payment app launch,
 * screen layout and identity values. The constructor replaces the base Bluetooth, modem and input
 * handlers with Android ones. The serial number, IMEI and device GUID are shared state guarded by
 * iImeiLock. SetDeviceFingerprint stores them and GetModemImei can fill the IMEI from the modem.
 * GetDeviceFingerprint reads them back, and ReallyGetSecurityUniqueId merges them into the raw
 * bytes that the base class pads to 20 bytes and checksums.
 */
using System;
using System.Text;
using global::Android.App;
using global::Android.Content;
using global::Android.Content.PM;
using global::Android.Media;
using global::Android.OS;
using global::Android.Provider;
using Zaltelio.Devices.Bluetooth;
using Zaltelio.Devices.Modem;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Devices
{
	/// <summary>
	/// All platform-specific code for the Android Core MDT implementation
	/// </summary>
	public class AndroidCoreDevice : Device
	{
		private const int KImeiTimeout = 10000;

        /// <summary>
        /// Guards iSerialNumber, iImei and iDeviceGuid, which are read and written by GetModemImei,
        /// GetHardwareId, both fingerprint methods and the security ID fallback.
        /// </summary>
        private object iImeiLock = new object();

        private string iSerialNumber;
        private string iImei;
        private byte[] iDeviceGuid;

		public AndroidCoreDevice(bool aIsCloudApp)
		{
            iIsCloudApp = aIsCloudApp;
            iBluetoothHandler = new AndroidBluetoothHandler();
            iModemHandler = new AndroidModemHandler();
            iInputMonitor = new Core.Bluetooth.Pia.BtPiaInputMonitor();
            // With this set, SerialPortToBeIgnoredForGps returns true for every port, whatever
            // names have been added to the ignore list.
            iIgnoreAllSerialPortsForGps = true;
        }

        public override string GetInstallationRootFolder()
        {
            // A relative name, not an absolute path; ExternalCardHandlerConfig appends its own
            // subfolder and file name to it.
            return "Root";
        }

        public override string GetSettingsRootFolder()
        {
            return AndroidAppContext.Wrapper.ApplicationContext.FilesDir.AbsolutePath;
        }

        public override string GetRemovableStorageRootFolder()
        {
            return AndroidAppContext.Wrapper.ApplicationContext.GetExternalFilesDir((string)null).AbsolutePath;
        }

		public override bool IsRemovableStorageAvailable(bool aForWriting, bool aWait)
		{
			// The loop only repeats while the state is MediaChecking and aWait is true, polling
			// once a second with no time limit; every other state returns on the first pass.
			while (true)
			{
				switch (Android.OS.Environment.ExternalStorageState)
				{
					case Android.OS.Environment.MediaChecking:
						if (!aWait) return false;
						break;

					case Android.OS.Environment.MediaMounted:
						return true;

					case Android.OS.Environment.MediaMountedReadOnly:
						// Read-only media counts as available only when the caller does not need
						// to write.
						return !aForWriting;

					default:
						return false;
				}

				System.Threading.Thread.Sleep(1000);
			}
		}

        public override int NumberOfSimCards()
        {
            // Override base class implementation with value determined from device config
            if (!((AndroidModemHandler)iModemHandler).SimSwitchPossible)
            {
                // Without SIM switching this falls back to the base class count of 1.
                return base.NumberOfSimCards();
            }

            return 2;
        }

		public override void Configure(DeviceConfig aConfig)
		{
            // Switching is only ever enabled here; a later config with the flag off does not
            // disable it.
            if (aConfig.EnableAndroidSimSwitch)
            {
                ((AndroidModemHandler)iModemHandler).EnableSimSwitch();
            }

			base.Configure(aConfig);
		}

		public override void LaunchGSoftPaymentApp(string aVehicle, long aJobNumber)
		{
			PackageManager packageManager = AndroidAppContext.Wrapper.PackageManager;

            // Android returns no launch intent when the package is not installed, so the method
            // quietly does nothing in that case.
            using (Intent i = packageManager.GetLaunchIntentForPackage("uy.gsoft.cpatu2"))
			{
                if (i == null)
                    return;
                if (!String.IsNullOrEmpty(aVehicle))
				    i.PutExtra("nroMovil", aVehicle);
			    // A job number of 0 means no job, so no extra is sent.
			    if (aJobNumber != 0)
					i.PutExtra("nroServicio", aJobNumber.ToString());
				AndroidAppContext.Wrapper.StartActivity(i);
			}
		}

        /// <summary>
        /// Brings the app forward through the app's bound service
        /// </summary>
        public override bool RestoreApp(IntPtr aHwnd)
        {
            IAndroidAppService service = AndroidAppContext.AndroidAppService;
            // No bound service yet means the app cannot be raised, and false tells the caller so.
            if (service == null)
                return false;

            service.BringAppToFront();
            return true;
        }

        /// <summary>
        /// Lays the screen out for the display's size in the given orientation
        /// </summary>
        public override void FixScreenOrientation(bool aPortrait)
        {
            using (Android.Util.DisplayMetrics metrics = new Android.Util.DisplayMetrics())
            {
                ((Android.Views.IWindowManager)AndroidAppContext.GetSystemService("window")).DefaultDisplay.GetMetrics(metrics);

                // Using long and short sides makes the layout independent of the current rotation;
                // a 1280x720 display reported either way gives Create(720, 1280) for portrait and
                // Create(1280, 720) for landscape.
                int longSide = Math.Max(metrics.WidthPixels, metrics.HeightPixels);
                int shortSide = Math.Min(metrics.WidthPixels, metrics.HeightPixels);

                iScreenLogistics = aPortrait ? ScreenLogistics.Create(shortSide, longSide) : ScreenLogistics.Create(longSide, shortSide);
            }
        }

        public override bool GprsCapable
        {
            get { return true; }
        }

        public override GprsType GprsCreationType
        {
            get { return GprsType.Android; }
        }

        public override bool SupportsSoftwareUpdate
        {
            get { return true; }
        }

        public override ProgramMethod ProgrammerType
        {
            get { return ProgramMethod.TCP; }
        }

        /// <summary>
        /// Gets the modem's IMEI (kept once the modem has reported it), empty if it cannot be read
        /// </summary>
        public string GetModemImei()
        {
            lock (iImeiLock)
            {
                // A null or empty IMEI makes every call query the modem again until it reports
                // one; the lock is held during the query, so concurrent callers wait for it.
                if (String.IsNullOrEmpty(iImei))
                {
                    SubscriberIdentity identity;
                    iModemHandler.GetSubscriberIdentity(out identity);
                    iImei = identity.Imei;
                }

                return iImei;
            }
        }

        public override string GetHardwareId()
        {
            lock (iImeiLock)
            {
                // Uses only an IMEI already cached, never querying the modem; Trim covers an empty
                // manufacturer or model.
                if (!String.IsNullOrEmpty(iImei))
                    return iImei;
            }

            // Return the device model as a whole
            return (Build.Manufacturer + " " + Build.Model).Trim();
        }

        protected override TerminalType GetTerminalType()
        {
            return TerminalType.AndroidDriverApp;
        }

        protected override byte[] ReallyGetDeviceUniqueId()
        {
            // WARNING - this value is used as the cradle ID on the
            // back office server and must not be changed inadvertently
            // as this will create a new entry in the server database.
            string id = Settings.Secure.GetString(AndroidAppContext.Wrapper.ContentResolver, Settings.Secure.AndroidId);
            // GetDeviceUniqueId caches this result for the life of the Device.
            return Encoding.ASCII.GetBytes(id);
        }

        protected override byte[] ReallyGetSecurityUniqueId()
        {
            string fingerprint1;
            string fingerprint2;
            byte[] guid;
            GetDeviceFingerprint(out fingerprint1, out fingerprint2, out guid);

            // The fingerprints only come from SetDeviceFingerprint, so both are empty until
            // something has been stored.
            if (String.IsNullOrEmpty(fingerprint1) && String.IsNullOrEmpty(fingerprint2))
            {
                // No device info available, use our local (non-sticky) guid
                lock (iImeiLock)
                {
                    // The 18-byte value (2 prefix bytes plus 16 GUID bytes) is made once and
                    // reused; a non-empty GUID from SetDeviceFingerprint replaces it.
                    if (iDeviceGuid == null || iDeviceGuid.Length == 0)
                    {
                        Guid guidObj = Guid.NewGuid();
                        byte[] guidBytes = guidObj.ToByteArray();
                        iDeviceGuid = new byte[guidBytes.Length + 2];
                        iDeviceGuid[0] = 0xc0;
                        iDeviceGuid[1] = 0xd8;
                        System.Buffer.BlockCopy(guidBytes, 0, iDeviceGuid, 2, guidBytes.Length);
                    }

                    return iDeviceGuid;
                }
            }

            // The shorter fingerprint is padded with zero characters by CharFromString. Each pair
            // of characters is summed and truncated to a byte: 'A' (65) + '1' (49) gives 114,
            // while 200 + 100 gives 300, stored as 44.
            int length = Math.Max(fingerprint1.Length, fingerprint2.Length);
            byte[] id = new byte[length];
            for (int loop = 0; loop < length; loop++)
            {
                int value = CharFromString(fingerprint1, loop) + CharFromString(fingerprint2, loop);
                id[loop] = (byte)value;
            }

            return id;
        }

        public override void GetDeviceFingerprint(out string aFingerprint1, out string aFingerprint2, out byte[] aGuid)
        {
            lock (iImeiLock)
            {
                // Nulls are reported as empty strings, so ReallyGetSecurityUniqueId can read
                // Length without null checks; the GUID may still be null.
                aFingerprint1 = iSerialNumber ?? String.Empty;
                aFingerprint2 = iImei ?? String.Empty;
                aGuid = iDeviceGuid;
            }
        }

        public override void SetDeviceFingerprint(string aFingerprint1, string aFingerprint2, byte[] aGuid)
        {
            lock (iImeiLock)
            {
                // Null or empty values leave the stored ones unchanged, so this can add or replace
                // data but never clear it.
                if (!String.IsNullOrEmpty(aFingerprint1))
                    iSerialNumber = aFingerprint1;
                if (!String.IsNullOrEmpty(aFingerprint2))
                    iImei = aFingerprint2;
                if (aGuid != null && aGuid.Length > 0)
                    iDeviceGuid = aGuid;
            }
        }

        protected override int MapExternalComPort(int aNumber)
        {
            // NB Map IQ Tyre Pressure Monitor (COM1) onto BT_PIA1
            if (aNumber == 1)
            {
                // Port 1 becomes 21, which ExternalComPortName turns into "BT-PIA1" because it is
                // above 20; other numbers pass through, e.g. 3 gives "COM3".
                return 20 + aNumber;
            }

            return aNumber;
        }

        private char CharFromString(string aText, int aIndex)
        {
            if (aText != null && aIndex < aText.Length)
                return aText[aIndex];
            
            // Returned past the end of a string so that the missing characters add zero to the
            // sum.
            return '\0';
        }
    }
}
