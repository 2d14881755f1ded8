/*
 * Provides the operating system's services on Android. The clock is kept as an offset from the
 * device's UTC clock, with an optional time zone, and file access accepts paths that use '\'. The
 * class also handles text-to-speech and media volume, builds and checks the config and pulse
 * calibration security blocks, and answers adapter and memory queries. Many WinCE members return a
 * fixed value or do nothing. Speech needs InitialiseTextToSpeech first, and Speak returns false
 * until the engine's init callback has set the language. From the moment SetLocalTime or
 * SetTimeZone is called, it changes what GetSystemTime and GetLocalTime return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Android.Speech.Tts;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// The Android implementation of the operating system's services. The WinCE services (Bluetooth PIN and
    /// audio, ECR, TomTom/Navitel) do nothing here:
    /// Android's own handlers (AndroidBluetoothHandler, AndroidAudioPlayer, ...) do that work.
    /// </summary>
    public partial class AndroidOS : OpSystem
    {
        /// <summary>
        /// The block layout is 4 + 16 + 8 + 4 + 1 = 33 bytes, and a shorter block fails validation
        /// as InvalidData.
        /// </summary>
        private const int KSecurityDataSize = 33;
        /// <summary>
        /// At most this many bytes of the device ID are written into the block and compared; a
        /// longer ID is cut to 16.
        /// </summary>
        private const int KDeviceIdSize = 16;

        /// <summary>
        /// Guards iClockOffset, so that reads in GetSystemTime and writes in SetLocalTime do not
        /// tear.
        /// </summary>
        private object iClockLock = new object();
        /// <summary>
        /// Added to the device's UTC time on every read. It stays zero until SetLocalTime is
        /// called.
        /// </summary>
        private TimeSpan iClockOffset = TimeSpan.Zero;
        /// <summary>
        /// Null until SetTimeZone finds a zone. While it is null, GetLocalTime uses the device's
        /// own local zone.
        /// </summary>
        private TimeZoneInfo iTimeZone;

        /// <summary>
        /// Shared by InitialiseTextToSpeech and the engine's init callback, which can run on
        /// different threads.
        /// </summary>
        private object iSpeechLock = new object();
        private TextToSpeech iSpeech;
        private Java.Util.Locale iSpeechLocale;
        /// <summary>
        /// False until OnInit reports success and the chosen language is available. Speak checks
        /// this flag before using iSpeech.
        /// </summary>
        private bool iSpeechReady;

        public AndroidOS()
        {
            // Registering the code-page provider lets GetEncoding return code pages such as 1252,
            // which .NET does not supply by default.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        #region Time

        public override ZaltelioTimer CreateUiTimer(EventHandler aHandler, int aInterval)
        {
            return new UiThreadTimer(aHandler, aInterval);
        }

        public override ZaltelioTimer CreateThreadSafeTimer(TimerCallback aCallback, int aInterval)
        {
            return new ThreadPoolTimer(aCallback, aInterval);
        }

        public override DateTime GetSystemTime()
        {
            lock (iClockLock)
            {
                // Example: if SetLocalTime moved the clock 90 seconds ahead, every call returns
                // the device's UTC time plus 90 seconds.
                return DateTime.UtcNow + iClockOffset;
            }
        }

        public override DateTime GetLocalTime()
        {
            DateTime lUtc = GetSystemTime();
            TimeZoneInfo lZone = iTimeZone;

            // The time zone is read once into a local, so a SetTimeZone call on another thread
            // cannot change it between the null check and the conversion.
            return (lZone != null) ? TimeZoneInfo.ConvertTimeFromUtc(lUtc, lZone) : lUtc.ToLocalTime();
        }

        /// <summary>
        /// Sets the clock (the app's own: an app cannot set Android's clock).
        /// </summary>
        public override void SetLocalTime(DateTime aTime)
        {
            DateTime lUtc;
            // A time with no Kind is taken to be in the chosen zone. For example, 12:00 with
            // Europe/Paris in winter (UTC+1) becomes 11:00 UTC. Local times use the device's zone,
            // and UTC times pass through unchanged.
            if (aTime.Kind == DateTimeKind.Unspecified && iTimeZone != null)
            {
                lUtc = TimeZoneInfo.ConvertTimeToUtc(aTime, iTimeZone);
            }
            else
            {
                lUtc = aTime.ToUniversalTime();
            }

            lock (iClockLock)
            {
                // The offset is measured against the current moment. For example, a target of
                // 11:00:00 with the device at 10:58:30 UTC gives +1:30, and this offset then holds
                // however far the device clock runs on.
                iClockOffset = lUtc - DateTime.UtcNow;
            }
        }

        public override void SetTimeZone(TimeZoneId aTimeZone)
        {
            string lId;
            // An id with no entry in the map leaves the current zone unchanged.
            if (KTimeZones.TryGetValue(aTimeZone, out lId))
            {
                try
                {
                    iTimeZone = TimeZoneInfo.FindSystemTimeZoneById(lId);
                }
                catch (Exception)
                {
                    // Not known on this device: keep the device's own zone.
                }
            }
        }

        /// <summary>
        /// Maps the program's zone ids to IANA names, which FindSystemTimeZoneById accepts on
        /// Android.
        /// </summary>
        private static readonly Dictionary<TimeZoneId, string> KTimeZones = new Dictionary<TimeZoneId, string>
        {
            { TimeZoneId.WesternEuropean, "Europe/London" },
            { TimeZoneId.CentralEuropean, "Europe/Paris" },
            { TimeZoneId.EasternEuropean, "Europe/Bucharest" },
            { TimeZoneId.MiddleEast, "Asia/Beirut" },
            { TimeZoneId.Dubai, "Asia/Dubai" },
            { TimeZoneId.Arabia, "Asia/Riyadh" },
            { TimeZoneId.Kaliningrad, "Europe/Kaliningrad" },
            { TimeZoneId.Moscow, "Europe/Moscow" },
            { TimeZoneId.Samara, "Europe/Samara" },
            { TimeZoneId.Yekaterinburg, "Asia/Yekaterinburg" },
            { TimeZoneId.Omsk, "Asia/Omsk" },
            { TimeZoneId.Krasnoyarsk, "Asia/Krasnoyarsk" },
            { TimeZoneId.Irkutsk, "Asia/Irkutsk" },
            { TimeZoneId.Yakutsk, "Asia/Yakutsk" },
            { TimeZoneId.Vladivostok, "Asia/Vladivostok" },
            { TimeZoneId.Srednekolymsk, "Asia/Srednekolymsk" },
            { TimeZoneId.Kamchatka, "Asia/Kamchatka" },
            { TimeZoneId.Perth, "Australia/Perth" },
            { TimeZoneId.Adelaide, "Australia/Adelaide" },
            { TimeZoneId.Darwin, "Australia/Darwin" },
            { TimeZoneId.Sydney, "Australia/Sydney" },
            { TimeZoneId.Brisbane, "Australia/Brisbane" },
            { TimeZoneId.PacificNA, "America/Los_Angeles" },
            { TimeZoneId.MountainNA, "America/Denver" },
            { TimeZoneId.CentralNA, "America/Chicago" },
            { TimeZoneId.EasternNA, "America/New_York" },
            { TimeZoneId.Atlantic, "America/Halifax" },
            { TimeZoneId.PacificMexico, "America/Mazatlan" },
            { TimeZoneId.MountainMexico, "America/Chihuahua" },
            { TimeZoneId.CentralMexico, "America/Mexico_City" },
            { TimeZoneId.PacificSA, "America/Bogota" },
            { TimeZoneId.Cuiaba, "America/Cuiaba" },
            { TimeZoneId.Brasilia, "America/Sao_Paulo" },
            { TimeZoneId.Argentina, "America/Argentina/Buenos_Aires" },
            { TimeZoneId.Venezuela, "America/Caracas" },
            { TimeZoneId.WesternSA, "America/La_Paz" },
            { TimeZoneId.Chile, "America/Santiago" },
            { TimeZoneId.Uruguay, "America/Montevideo" },
            { TimeZoneId.CentralAmerica, "America/Guatemala" },
            { TimeZoneId.MalayPeninsula, "Asia/Singapore" },
            { TimeZoneId.Pakistan, "Asia/Karachi" },
        };

        #endregion

        #region Files and text

        public override Encoding GetEncoding(int aCodePage)
        {
            // Depends on the provider registered in the constructor. An unknown code page makes
            // Encoding.GetEncoding throw.
            return Encoding.GetEncoding(aCodePage);
        }

        /// <summary>
        /// A reader of the file, or null when there is none; '\' in the path is taken as the separator.
        /// </summary>
        public override StreamReader GetStreamReader(string aPath)
        {
            string lPath = LocalPath(aPath);
            // The existence check turns a missing file into null rather than a
            // FileNotFoundException.
            return File.Exists(lPath) ? new StreamReader(lPath) : null;
        }

        public override Stream GetIOStream(string aPath)
        {
            string lPath = LocalPath(aPath);
            // A raw read stream over the file. The caller owns it and must dispose it.
            return File.Exists(lPath) ? File.OpenRead(lPath) : null;
        }

        public override void Unzip(Stream aStream, string aDirectory)
        {
            // leaveOpen is true, so the caller's stream stays usable after the archive is
            // disposed. Existing files in the directory are overwritten.
            using (ZipArchive lArchive = new ZipArchive(aStream, ZipArchiveMode.Read, true))
            {
                lArchive.ExtractToDirectory(aDirectory, true);
            }
        }

        public override string GetClipboardText()
        {
            Android.Content.ClipboardManager lClipboard = (Android.Content.ClipboardManager)AndroidAppContext.GetSystemService(Android.Content.Context.ClipboardService);
            // Returns an empty string when there is no clipboard service or no primary clip. Only
            // the text of the clip's first item is read.
            return (lClipboard != null && lClipboard.HasPrimaryClip) ? lClipboard.PrimaryClip.GetItemAt(0).Text : string.Empty;
        }

        private static string LocalPath(string aPath)
        {
            // Example: "Data\Routes.txt" becomes "Data/Routes.txt" on Android.
            return aPath.Replace('\\', Path.DirectorySeparatorChar);
        }

        #endregion

        #region Bluetooth (WinCE)

        // Android pairs devices itself.
        public override void BluetoothSetPin(string aAddress, string aPin)
        {
        }

        public override bool BluetoothPinRequired
        {
            // No PIN is ever needed, because Android handles pairing itself.
            get { return false; }
        }

        public override HResult BtStartAudio()
        {
            // Audio over Bluetooth is not started through this layer, so callers always get
            // ErrorPortClosed.
            return HResult.ErrorPortClosed;
        }

        public override void BtStopAudio()
        {
        }

        public override void BtSetAudioDevice(string aAddress)
        {
        }

        #endregion

        #region Sound, speech and backlight (AndroidAudioPlayer and AndroidBacklightHandler do sound and backlight)

        public override void AudioMaxVolume(uint aVolumeMask)
        {
        }

        public override bool SoundStart(string aFilename, int aVolume, bool aLoop)
        {
            // Sound is not played through this layer, so starting and stopping always report
            // false.
            return false;
        }

        public override bool SoundStop(string aFilename)
        {
            return false;
        }

        public override bool IsAudioPlaying()
        {
            return false;
        }

        // Android's speech engine, in the locale's language, on the media stream.
        public override bool IsInitialised()
        {
            // Reflects the engine's callback. It stays false for a while after
            // InitialiseTextToSpeech returns, until OnInit has run.
            return iSpeechReady;
        }

        public override bool InitialiseTextToSpeech(string aVoice, string aLanguage, uint aVolume)
        {
            lock (iSpeechLock)
            {
                // The voice string is parsed as a language tag, such as "en-GB", and kept so
                // OnInit can apply it once the engine is ready.
                iSpeechLocale = Java.Util.Locale.ForLanguageTag(aVoice);
                // Building the engine starts its initialisation asynchronously, and the listener
                // receives the result later. This replaces iSpeech for any later Speak.
                iSpeech = new TextToSpeech(AndroidAppContext.Wrapper, new SpeechInitListener(this));
            }

            // The volume is set on the media stream straight away, before the engine is ready, so
            // this call always returns true.
            return SetVolume(aVolume);
        }

        public override bool Speak(string aText)
        {
            // Flush drops any speech still queued, so the new text starts at once. The result is
            // false while speech is not ready or when the engine rejects the request.
            return iSpeechReady && iSpeech.Speak(aText, QueueMode.Flush, null, null) == OperationResult.Success;
        }

        public override bool SetVolume(uint aVolume)
        {
            Android.Media.AudioManager lAudioManager = (Android.Media.AudioManager)AndroidAppContext.GetSystemService(Android.Content.Context.AudioService);
            // Scales a percentage to the stream's range. For example, 50 with a stream maximum of
            // 15 gives 50 * 15 / 100 = 7 after integer division. Flags of 0 show no volume UI.
            lAudioManager.SetStreamVolume(Android.Media.Stream.Music, (int)aVolume * lAudioManager.GetStreamMaxVolume(Android.Media.Stream.Music) / 100, 0);
            return true;
        }

        public override uint GetVolume()
        {
            Android.Media.AudioManager lAudioManager = (Android.Media.AudioManager)AndroidAppContext.GetSystemService(Android.Content.Context.AudioService);
            // The reverse scaling. For example, 7 * 100 / 15 = 46, so a volume set to 50 reads
            // back as 46.
            return (uint)(lAudioManager.GetStreamVolume(Android.Media.Stream.Music) * 100 / lAudioManager.GetStreamMaxVolume(Android.Media.Stream.Music));
        }

        // Sets the language once the engine is ready (on the UI thread); speech is ready if the engine has it.
        private class SpeechInitListener : Java.Lang.Object, TextToSpeech.IOnInitListener
        {
            private AndroidOS iOs;

            public SpeechInitListener(AndroidOS aOs)
            {
                iOs = aOs;
            }

            public void OnInit(OperationResult aStatus)
            {
                lock (iOs.iSpeechLock)
                {
                    // SetLanguage returns Available, CountryAvailable or CountryVarAvailable (0 or
                    // more) when the language can be spoken. Missing data and not-supported
                    // results are negative, and they leave speech not ready.
                    iOs.iSpeechReady = aStatus == OperationResult.Success && iOs.iSpeech.SetLanguage(iOs.iSpeechLocale) >= LanguageAvailableResult.Available;
                }
            }
        }

        #endregion

        #region Security data

        // Layout (Security.KConfigSecurityDataSize): CRC (4), device ID (16), nonce (8), reserved (4), source (1).
        public override void CreateConfigSecurityData(byte[] aDeviceId, ushort aCrc, byte[] aSecurityData)
        {
            // Clearing the whole buffer first leaves the reserved bytes and the source byte at
            // zero.
            Array.Clear(aSecurityData, 0, aSecurityData.Length);
            // The 16-bit CRC is widened to 4 bytes in machine byte order, which is the same order
            // ValidateConfigSecurityData reads it back in.
            BitConverter.GetBytes((uint)aCrc).CopyTo(aSecurityData, 0);
            // The device ID starts at offset 4. An ID shorter than 16 bytes leaves the rest of the
            // field zero.
            Array.Copy(aDeviceId, 0, aSecurityData, 4, Math.Min(aDeviceId.Length, KDeviceIdSize));
            // Bytes 20 to 27 get a random nonce, so two blocks for the same device and CRC differ.
            RandomNumberGenerator.Fill(new Span<byte>(aSecurityData, 4 + KDeviceIdSize, 8));
        }

        public override ConfigSecurityError ValidateConfigSecurityData(byte[] aSecurityData, byte[] aDeviceId, ushort aCrc)
        {
            try
            {
                // The checks run in a fixed order and the first failure wins: size, then a blank
                // block, then the device ID, then the CRC.
                if (aSecurityData.Length < KSecurityDataSize)
                {
                    return ConfigSecurityError.InvalidData;
                }

                if (Array.TrueForAll(aSecurityData, b => b == 0))
                {
                    return ConfigSecurityError.DeviceNotProgrammed;
                }

                // Only the first 16 bytes of the ID are compared, or fewer if the ID is shorter. A
                // longer ID therefore matches on its first 16 bytes.
                for (int i = 0; i < Math.Min(aDeviceId.Length, KDeviceIdSize); i++)
                {
                    if (aSecurityData[4 + i] != aDeviceId[i])
                    {
                        return ConfigSecurityError.NotIntendedDevice;
                    }
                }

                // The CRC is read back as 4 bytes at offset 0, mirroring CreateConfigSecurityData.
                if (BitConverter.ToUInt32(aSecurityData, 0) != aCrc)
                {
                    return ConfigSecurityError.ProgramModified;
                }

                return ConfigSecurityError.None;
            }
            catch (Exception)
            {
                // Bad input, such as a null array, gives UnexpectedException instead of throwing.
                return ConfigSecurityError.UnexpectedException;
            }
        }

        // Pulse calibration layout: cradle ID (8), pulses per metre (8), hash of these (16), version (1).
        // Results as PulseEncryption.PulseCalibrationError: 0 None, 2 HashMissMatch, 3 UnexpectedValidateException,
        // 4 ZeroPulsesPerMeter. The cradle is already matched by the storage's row ID.
        public override int ValidatePulseCalibrationData(byte[] aData)
        {
            try
            {
                // The hash covers bytes 0 to 15, which hold the cradle ID and the pulses per
                // metre. Changing either value therefore breaks the match with the 16 bytes stored
                // at offset 16.
                byte[] lHash = PulseHash(aData);
                for (int i = 0; i < 16; i++)
                {
                    if (aData[16 + i] != lHash[i])
                    {
                        return 2;
                    }
                }

                // A value of zero or less returns 4. NaN also returns 4, because NaN > 0.0 is
                // false.
                return (ReadPulsesPerMetre(aData) > 0.0) ? 0 : 4;
            }
            catch (Exception)
            {
                // For example, a null array or one shorter than 32 bytes throws inside the checks
                // and returns 3.
                return 3;
            }
        }

        public override double ReadPulsesPerMetre(byte[] aData)
        {
            // The pulses per metre are stored as an 8-byte double in machine order at offset 8.
            return BitConverter.ToDouble(aData, 8);
        }

        public override void CreatePulseCalibrationData(ulong aUniqueId, double aPulsesPerMetre, byte[] aData)
        {
            BitConverter.GetBytes(aUniqueId).CopyTo(aData, 0);
            BitConverter.GetBytes(aPulsesPerMetre).CopyTo(aData, 8);
            // The hash must be computed after both fields are written, because it covers them.
            // Only 16 of the 32 SHA-256 bytes are kept.
            Array.Copy(PulseHash(aData), 0, aData, 16, 16);
            // The version byte is at offset 32, so aData needs at least 33 bytes or this write
            // throws.
            aData[32] = 1;
        }

        private static byte[] PulseHash(byte[] aData)
        {
            // SHA-256 of the first 16 bytes, which always gives a 32-byte result.
            return SHA256.HashData(new ReadOnlySpan<byte>(aData, 0, 16));
        }

        #endregion

        #region System

        public override bool GetCpuLoadPercentage(ref int aPercentage)
        {
            // Android gives no CPU load here. The method returns false without writing
            // aPercentage, so the caller's value is left as it was.
            return false;
        }

        public override string GetMemoryUse()
        {
            // Both figures are divided by 1024. For example, a working set of 52428800 bytes shows
            // as 51200 KB.
            return string.Format("Memory used {0} KB, managed {1} KB", System.Environment.WorkingSet / 1024, GC.GetTotalMemory(false) / 1024);
        }

        /// <summary>
        /// The IPv4 address of the named network adapter, or "" when it has none.
        /// </summary>
        public override string GetAdapterIpAddress(string aAdapterName)
        {
            foreach (NetworkInterface lAdapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only an adapter that is up is used, and only its first IPv4 address; IPv6
                // addresses are skipped.
                if (lAdapter.Name == aAdapterName && lAdapter.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (UnicastIPAddressInformation lAddress in lAdapter.GetIPProperties().UnicastAddresses)
                    {
                        if (lAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            return lAddress.Address.ToString();
                        }
                    }
                }
            }

            return string.Empty;
        }

        // A hotspot needs a system app's permission.
        public override void EnableWifiAp()
        {
        }

        #endregion

        #region ECR, navigation software and WinCE

        public override void RemoveEcr()
        {
        }

        public override void SendMessage(IntPtr aWindow, int aMessage, int aWParam, int aLParam)
        {
        }

        // Android has no window messages: the handler gets none.
        public override AddressLookup.WinMessageHandler CreateMessageHandler()
        {
            // The handler's window handle is always IntPtr.Zero.
            return new NoMessageHandler();
        }

        private class NoMessageHandler : AddressLookup.WinMessageHandler
        {
            public override IntPtr GetHandle()
            {
                return IntPtr.Zero;
            }
        }

        public override void ShowWaitCursor(bool aShow)
        {
        }

        public override string GetProgramFilesPath()
        {
            // There is no program files folder on Android, so the path is always empty.
            return string.Empty;
        }

        public override void BringTomTomToFront()
        {
        }

        public override void NavigateToTomTomRoute(double aLatitude, double aLongitude)
        {
        }

        public override bool NavitelGoToLocation(double aLatitude, double aLongitude)
        {
            // Navitel is not driven from here, so this always reports false.
            return false;
        }

        public override Dictionary<string, object> LoadNavigationImages()
        {
            // A new empty dictionary is returned on each call, so callers can add to it without
            // affecting other callers.
            return new Dictionary<string, object>();
        }

        // Android's touch screen needs no calibration.
        public override void StartTouchScreenCalibration()
        {
        }

        #endregion
    }
}
