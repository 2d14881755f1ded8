using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Android.Bluetooth;
using Zaltelio.Core.Bluetooth;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Sound;
using Zaltelio.Devices;
using Zaltelio.Devices.Audio;
using Zaltelio.Devices.Modem;
using Zaltelio.UI.Controls;
using Xunit;

namespace Zaltelio.Tests
{
    /// <summary>
    /// The Android device under the tests, with a paired Bluetooth printer whose serial link is a local TCP port.
    /// </summary>
    internal static class TestDevice
    {
        public const string KPrinterAddress = "00:11:22:33:44:55";

        private static readonly object sLock = new object();
        private static TcpListener sPrinterLink;

        public static TcpListener PrinterLink
        {
            get { Start(); return sPrinterLink; }
        }

        public static void Start()
        {
            // TestAndroid.Start takes its own lock, and it is called before this one is held.
            TestAndroid.Start();
            lock (sLock)
            {
                if (sPrinterLink != null)
                {
                    return;
                }

                // Port 0 lets the OS choose a free port, and the paired printer is then mapped to
                // that port.
                sPrinterLink = new TcpListener(IPAddress.Loopback, 0);
                sPrinterLink.Start();
                BluetoothAdapter.AddPairedDevice("Printer", KPrinterAddress, ((IPEndPoint)sPrinterLink.LocalEndpoint).Port);

                UiTestDevice.Start();
                // Another fixture may already have set a Synchroniser; if so, it is kept.
                if (Window.Synchroniser == null)
                {
                    Window.Synchroniser = new Window();
                }
                Device.Current.Bluetooth.InitialiseBluetooth();
            }
        }

        /// <summary>
        /// The app's device, as TaxiActivity creates it (the class is internal to the app).
        /// </summary>
        public static Device CreateAndroidDevice()
        {
            // GetType returns null if this name no longer matches, and CreateInstance then throws.
            System.Type lType = typeof(AndroidCoreDevice).Assembly.GetType("Zaltelio.Droid.AndroidDevice");
            return (Device)System.Activator.CreateInstance(lType, new object[] { true });
        }
    }

    public class DeviceTests
    {
        public DeviceTests()
        {
            TestDevice.Start();
        }

        // A black and white 24-bit BMP file; aBlack(x, y) for each pixel.
        private static string WriteBmp(int aWidth, int aHeight, System.Func<int, int, bool> aBlack)
        {
            // There is one file per process, and each call overwrites it.
            string lPath = Path.Combine(Path.GetTempPath(), "zaltelio-logo-" + System.Environment.ProcessId + ".bmp");
            File.WriteAllBytes(lPath, UiTests.Bmp24(aWidth, aHeight, (x, y) => aBlack(x, y) ? 0 : 0xFFFFFF));
            return lPath;
        }

        [Fact]
        public void AReceiptWithTheLogoIsRenderedToEscPosBytes()
        {
            // 10 x 2 logo: a black bar in the first row's left 9 pixels, the second row white
            string lLogo = WriteBmp(10, 2, (x, y) => y == 0 && x < 9);

            PrintJob lJob = new PrintJob("Receipt");
            lJob.Append(PrinterGraphics.Generate(lLogo, PrinterProtocol.EscPos));
            lJob.Append("Fare 12.50\n");

            ExternalCardPrinter lPrinter = new ExternalCardPrinter();
            bool lComplete = false;
            lPrinter.PrintingComplete += () => lComplete = true;
            lPrinter.StartPrinting(lJob);

            // Data holds the bytes meant for the link, and Available sizes the buffer to take them
            // all.
            byte[] lSent = new byte[lPrinter.Data.Available];
            lPrinter.Data.Extract(lSent);

            byte[] lRaster = { 0x1D, (byte)'v', (byte)'0', (byte)'0', 2, 0, 2, 0, 0xFF, 0x80, 0x00, 0x00 };
            // The expected bytes are the raster command built from the logo, followed by the text
            // as ASCII.
            Assert.Equal(lRaster.Concat(Encoding.ASCII.GetBytes("Fare 12.50\n")), lSent);
            Assert.False(lPrinter.CheckActive());
            // This is checked without waiting, so PrintingComplete must be raised within
            // StartPrinting here.
            Assert.True(lComplete);
        }

        [Fact]
        public void AReceiptIsPrintedOnABluetoothPrinter()
        {
            BluetoothPrinter lPrinter = new BluetoothPrinter(new Zaltelio.Core.Bluetooth.BluetoothDevice("Printer", TestDevice.KPrinterAddress, BluetoothPort.BluetoothDeviceType.Printer));
            ManualResetEventSlim lComplete = new ManualResetEventSlim();
            lPrinter.PrintingComplete += () => lComplete.Set();

            PrintJob lJob = new PrintJob("Receipt");
            lJob.Append("Fare 12.50\n");
            // The job is queued before Start is called.
            lPrinter.StartPrinting(lJob);
            lPrinter.Start();

            using (TcpClient lLink = TestDevice.PrinterLink.AcceptTcpClient())
            {
                byte[] lReceived = new byte[11];
                int lCount = 0;
                // A TCP read may return fewer bytes than asked for, so reading continues until all
                // 11 bytes of the receipt text are in.
                while (lCount < lReceived.Length)
                {
                    lCount += lLink.GetStream().Read(lReceived, lCount, lReceived.Length - lCount);
                }
                Assert.Equal("Fare 12.50\n", Encoding.ASCII.GetString(lReceived));
                // The event may come after the bytes, so it is waited for rather than checked at
                // once.
                Assert.True(lComplete.Wait(5000));
                // The current devices list shows it as BluetoothCurrentScreen lists it: type icon, name, address.
                Assert.Equal(new[] { "BluetoothType.Printer.Icon", "Printer", TestDevice.KPrinterAddress },
                    Enumerable.Range(0, 3).Select(i => new Zaltelio.Core.Bluetooth.BluetoothDevice(lPrinter).GetTableData()[i].Value));
                lPrinter.Stop();
            }
        }

        [Fact]
        public void AScanReportsThePairedDevices()
        {
            List<string> lFound = new List<string>();
            bool lSuccess = false;
            ManualResetEventSlim lDone = new ManualResetEventSlim();
            Zaltelio.Devices.Bluetooth.BluetoothHandler.OnDeviceFoundDelegate lOnFound = (aName, aAddress) => lFound.Add(aName + " " + aAddress);
            Zaltelio.Devices.Bluetooth.BluetoothHandler.OnSearchCompleteDelegate lOnComplete = aSuccess => { lSuccess = aSuccess; lDone.Set(); };

            Device.Current.Bluetooth.DeviceFound += lOnFound;
            Device.Current.Bluetooth.SearchComplete += lOnComplete;
            Device.Current.Bluetooth.StartScan();
            Assert.True(lDone.Wait(5000));
            // Device.Current is shared by all tests, so the handlers are removed after use.
            Device.Current.Bluetooth.DeviceFound -= lOnFound;
            Device.Current.Bluetooth.SearchComplete -= lOnComplete;

            Assert.True(lSuccess);
            // Only the one paired printer is reported.
            Assert.Equal(new[] { "Printer " + TestDevice.KPrinterAddress }, lFound);
        }

        [Fact]
        public void APortToADeviceThatDoesNotAnswerFailsToOpen()
        {
            // This address was never paired, so the port cannot open.
            using (BluetoothPort lPort = Device.Current.Bluetooth.CreatePort(BluetoothPort.BluetoothDeviceType.GpsReceiver, "66:77:88:99:AA:BB", BluetoothPortType.None, 1))
            {
                int lWritten;
                Assert.False(lPort.Open());
                // A write on the unopened port fails and reports 0 bytes written.
                Assert.False(lPort.Write(new byte[] { 1 }, out lWritten));
                Assert.Equal(0, lWritten);
            }
        }

        [Fact]
        public void TheModemReportsTheSimAndNetwork()
        {
            ModemHandler lModem = Device.Current.GetModem(0);
            SubscriberIdentity lIdentity;
            SignalInfo lSignal = new SignalInfo();

            // Android 9 (the stand-in's) and later keep the SIM's identity from apps
            Assert.False(lModem.GetSubscriberIdentity(out lIdentity));
            Assert.Equal(string.Empty, lIdentity.Imsi);
            Assert.Equal(string.Empty, ((AndroidCoreDevice)Device.Current).GetModemImei());
            Assert.True(lModem.CheckGsmSignalStrength(lSignal));
            Assert.Equal("00101", lSignal.Operator);
            Assert.True(lSignal.Registered);
            Assert.Equal(1, Device.Current.NumberOfSimCards());
        }

        [Fact]
        public void TheAndroidDevicePlaysSoundsOnTheMediaPlayer()
        {
            // The app's audio player (SoundPlayer plays on Device.Current.AudioPlayer); the base player plays nothing here
            AudioPlayer lPlayer = TestDevice.CreateAndroidDevice().AudioPlayer;

            Assert.True(lPlayer.Play(Sounds.JobReceived, 60, false));
            Assert.True(lPlayer.Play(Sounds.MessageReceived, 100, true));
            Assert.True(lPlayer.Stop(Sounds.MessageReceived));
        }

        [Fact]
        public void AShutDownRequestFinishesTheApp()
        {
            Android.App.Activity lMainActivity = Zaltelio.OperatingSystems.AndroidAppContext.MainActivity;
            Android.App.Activity lApp = new Android.App.Activity();
            // A fresh activity stands in as the main one, so ShutDown finishes it and not the
            // shared one; the finally restores the shared one.
            Zaltelio.OperatingSystems.AndroidAppContext.MainActivity = lApp;
            try
            {
                TestDevice.CreateAndroidDevice().Power.ShutDown();
            }
            finally
            {
                Zaltelio.OperatingSystems.AndroidAppContext.MainActivity = lMainActivity;
            }
            Assert.True(lApp.IsFinishing);
        }

        [Fact]
        public void AMissingLogoGivesNoGraphics()
        {
            // A missing file gives null rather than an exception.
            Assert.Null(PrinterGraphics.Generate(Path.Combine(Path.GetTempPath(), "no-such-logo.bmp"), PrinterProtocol.EscPos));
        }
    }
}
