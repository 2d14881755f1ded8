using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Zaltelio.Debug;
using Zaltelio.OperatingSystems;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    /// <summary>
    /// The stand-in Android under the tests: a data folder filled from the shipped data files (as the host provisions a
    /// device), a main activity, AndroidOS and a running UI thread.
    /// </summary>
    internal static class TestAndroid
    {
        private static readonly object sLock = new object();
        private static bool sStarted;

        public static void Start()
        {
            lock (sLock)
            {
                if (sStarted)
                {
                    return;
                }

                // The folder name includes the process id, so test processes running side by side
                // get separate data folders.
                System.Environment.SetEnvironmentVariable("ANDROID_DATA", Path.Combine(Path.GetTempPath(), "zaltelio-tests-" + System.Environment.ProcessId));
                AndroidAppContext.MainActivity = new Activity();
                string lAssets = Path.Combine(System.AppContext.BaseDirectory, "Assets");
                foreach (string lFile in Directory.GetFiles(lAssets, "*", SearchOption.AllDirectories))
                {
                    // Keeps each file's path relative to Assets, so subfolders are rebuilt under
                    // FilesDir.
                    string lTo = Path.Combine(AndroidAppContext.MainActivity.FilesDir.AbsolutePath, Path.GetRelativePath(lAssets, lFile));
                    Directory.CreateDirectory(Path.GetDirectoryName(lTo));
                    File.Copy(lFile, lTo, true);
                }
                OpSystem.Current = new AndroidOS();

                // PrepareMainLooper makes this thread the main looper and Loop blocks on it,
                // serving UI work. As a background thread it does not keep the test process alive.
                Thread lUiThread = new Thread(() => { Looper.PrepareMainLooper(); Looper.Loop(); });
                lUiThread.IsBackground = true;
                lUiThread.Start();
                // Set last, so if any step above throws, the next Start tries again.
                sStarted = true;
            }
        }

        // What the program writes to the log (standard error) while it does aAction.
        public static string Logged(System.Action aAction)
        {
            TextWriter lError = System.Console.Error;
            StringWriter lLog = new StringWriter();
            System.Console.SetError(lLog);
            try
            {
                aAction();
            }
            finally
            {
                // Restored in finally, so standard error is back even when aAction throws.
                System.Console.SetError(lError);
            }
            return lLog.ToString();
        }
    }

    public class CoreOsTests
    {
        public CoreOsTests()
        {
            TestAndroid.Start();
        }

        [Fact]
        public void TimersRunTheirWork()
        {
            ManualResetEventSlim lThreadSafeRan = new ManualResetEventSlim();
            ManualResetEventSlim lUiRan = new ManualResetEventSlim();
            bool lOnUiThread = false;

            // The thread-safe timer is created with an infinite interval and disabled; the UI one
            // records whether it ran on the main looper's thread.
            using (ZaltelioTimer lThreadSafe = OpSystem.Current.CreateThreadSafeTimer(s => lThreadSafeRan.Set(), Timeout.Infinite))
            using (ZaltelioTimer lUi = OpSystem.Current.CreateUiTimer((s, e) => { lOnUiThread = Looper.MainLooper.IsCurrentThread; lUiRan.Set(); }, 20))
            {
                lThreadSafe.SetInterval(20);
                Assert.False(lThreadSafeRan.Wait(100));    // created stopped
                lThreadSafe.Enabled = true;
                lUi.Enabled = true;

                Assert.True(lThreadSafeRan.Wait(2000));
                Assert.True(lUiRan.Wait(2000));
                Assert.True(lOnUiThread);
            }
        }

        [Fact]
        public void DebugLoggerWritesUnderTheLogsFolder()
        {
            DebugLogger lLogger = new DebugLogger();
            // The leading backslash names a file directly under the logs folder, as the path read
            // below shows.
            lLogger.ForceOpen("\\CoreOsTests.log", false);
            lLogger.Log("value {0}", 42);

            string lText = File.ReadAllText(Path.Combine(FileSystem.Current.LogsDirectory, "CoreOsTests.log"));
            Assert.Contains("Software version 2.3.12", lText);
            Assert.Contains(" - value 42", lText);
        }

        [Fact]
        public void BatteryBroadcastGivesLevelAndPower()
        {
            IntentFilter lFilter = new IntentFilter();
            lFilter.AddAction(Intent.ActionBatteryChanged);
            AndroidAppContext.MainActivity.RegisterReceiver(AndroidAppContext.BroadcastReceiver, lFilter);
            // Before any battery broadcast arrives, the receiver reports external power.
            Assert.True(AndroidAppContext.BroadcastReceiver.OnExternalPower);

            AndroidAppContext.MainActivity.SendBroadcast(new Intent(Intent.ActionBatteryChanged)
                .PutExtra(BatteryManager.ExtraLevel, 30).PutExtra(BatteryManager.ExtraScale, 50));
            AndroidAppContext.MainActivity.UnregisterReceiver(AndroidAppContext.BroadcastReceiver);

            Assert.Equal(60, AndroidAppContext.BroadcastReceiver.BatteryLevel);
            Assert.False(AndroidAppContext.BroadcastReceiver.OnExternalPower);
        }

        [Fact]
        public void ConfigSecurityDataIsBoundToDeviceAndParameters()
        {
            byte[] lDevice = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            byte[] lOther = (byte[])lDevice.Clone();
            // Differs from lDevice only in its last byte, enough to be another device.
            lOther[15] = 0;
            byte[] lData = new byte[33];

            // An all-zero 33-byte block counts as never programmed.
            Assert.Equal(ConfigSecurityError.DeviceNotProgrammed, OpSystem.Current.ValidateConfigSecurityData(lData, lDevice, 0x1234));
            OpSystem.Current.CreateConfigSecurityData(lDevice, 0x1234, lData);
            Assert.Equal(ConfigSecurityError.None, OpSystem.Current.ValidateConfigSecurityData(lData, lDevice, 0x1234));
            Assert.Equal(ConfigSecurityError.NotIntendedDevice, OpSystem.Current.ValidateConfigSecurityData(lData, lOther, 0x1234));
            // A different program value (0x1235) is reported as a modified program.
            Assert.Equal(ConfigSecurityError.ProgramModified, OpSystem.Current.ValidateConfigSecurityData(lData, lDevice, 0x1235));
            // A 4-byte block is the wrong size and counts as invalid.
            Assert.Equal(ConfigSecurityError.InvalidData, OpSystem.Current.ValidateConfigSecurityData(new byte[4], lDevice, 0x1234));
        }

        [Fact]
        public void LocalTimeFollowsTheSetZoneAndClock()
        {
            AndroidOS lOs = new AndroidOS();
            // Moscow is UTC+3 with no daylight saving, so 15:00 local is 12:00 system time. The 5
            // s tolerance allows for the clock running between set and read.
            lOs.SetTimeZone(TimeZoneId.Moscow);
            lOs.SetLocalTime(new System.DateTime(2030, 1, 2, 15, 0, 0));

            Assert.Equal(new System.DateTime(2030, 1, 2, 12, 0, 0), lOs.GetSystemTime(), System.TimeSpan.FromSeconds(5));
            Assert.Equal(new System.DateTime(2030, 1, 2, 15, 0, 0), lOs.GetLocalTime(), System.TimeSpan.FromSeconds(5));
        }
    }
}
