/*
 * Declares the abstract set of platform services that the rest of the program calls. These cover
 * timers and the clock, files and text encodings, bitmap drawing and text layout, Bluetooth, sound
 * and speech, and security data for the parameters and the pulse calibration. They also cover
 * system information, window messaging and hand-off to navigation. A platform supplies a subclass
 * and stores it in the static Current property, and callers reach the services through that
 * property. Nothing here sets Current, so it stays null until a platform assigns it. Timers are
 * returned as ZaltelioTimer objects, which are created stopped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;

namespace Zaltelio.OperatingSystems
{
    /// <summary>
    /// The operating system's services; Current is the platform's implementation.
    /// </summary>
    public abstract partial class OpSystem
    {
        /// <summary>
        /// Static with a public setter: one implementation serves the whole process.
        /// </summary>
        public static OpSystem Current { get; set; }

        /// <summary>
        /// Result codes returned by platform calls such as BtStartAudio. Ok and S_OK are aliases of
        /// Success. The two error values have their high bit set, so they are negative ints. They
        /// need unchecked because the hex literals exceed int.MaxValue.
        /// </summary>
        public enum HResult : int
        {
            Success = 0,
            Ok = Success,
            S_OK = Success,
            ErrorPortClosed = unchecked((int)0x80040001),
            E_ERROR_SERIAL_NO_DATA = unchecked((int)0x80040002),
        }

        // Same order as Painting.Alignment and Painting.FillDirection, which are cast to these.
        public enum Alignment
        {
            /// <summary>
            /// The nine members form a 3 by 3 grid read row by row: value / 3 gives the row and
            /// value % 3 the column. For example, BottomRight = 8 is row 2, column 2. Reordering
            /// the members would change what the casts from the Painting enums mean.
            /// </summary>
            TopLeft,
            Top,
            TopRight,
            Left,
            Centre,
            Right,
            BottomLeft,
            Bottom,
            BottomRight
        }

        public enum FillDirection
        {
            LeftToRight,
            TopToBottom
        }

        // Time
        public abstract ZaltelioTimer CreateUiTimer(EventHandler aHandler, int aInterval);
        /// <summary>
        /// Takes a TimerCallback, unlike CreateUiTimer's EventHandler. ThreadPoolTimer, a
        /// ZaltelioTimer, is built from exactly these two arguments.
        /// </summary>
        public abstract ZaltelioTimer CreateThreadSafeTimer(TimerCallback aCallback, int aInterval);
        public abstract DateTime GetSystemTime();
        public abstract DateTime GetLocalTime();
        public abstract void SetLocalTime(DateTime aTime);
        public abstract void SetTimeZone(TimeZoneId aTimeZone);

        // Files and text
        public abstract Encoding GetEncoding(int aCodePage);
        public abstract StreamReader GetStreamReader(string aPath);
        public abstract Stream GetIOStream(string aPath);
        public abstract void Unzip(Stream aStream, string aDirectory);
        public abstract string GetClipboardText();

        // Bitmaps and drawing (UI)
        public abstract Bitmap LoadBitmap(string aFileName);
        public abstract bool GradientFill(Graphics aGraphics, Rectangle aRect, Color aStart, Color aEnd, FillDirection aDirection);
        public abstract void DrawRoundedRectangle(Graphics aGraphics, Rectangle aRect, int aArcSize, int aFrameThickness, Color aFrameColour, bool aFill, Color aFillColour);
        public abstract void DrawString(Graphics aGraphics, Font aFont, Color aColour, string aText, RectangleF aRect, Alignment aAlignment, bool aSingleLine);
        public abstract void DrawEndEllipsisString(Graphics aGraphics, Font aFont, Color aColour, string aText, RectangleF aRect, Alignment aAlignment, bool aSingleLine);
        public abstract void DrawStringToFit(Graphics aGraphics, Font aFont, Color aColour, string aText, RectangleF aRect, Alignment aAlignment, bool aSingleLine);
        public abstract Size MeasureString(Graphics aGraphics, Font aFont, string aText, int aLineWidth, bool aSingleLine);

        // Bluetooth
        public abstract void BluetoothSetPin(string aAddress, string aPin);
        public abstract bool BluetoothPinRequired { get; }
        public abstract HResult BtStartAudio();
        public abstract void BtStopAudio();
        public abstract void BtSetAudioDevice(string aAddress);

        // Sound and speech
        public abstract void AudioMaxVolume(uint aVolumeMask);
        public abstract bool SoundStart(string aFilename, int aVolume, bool aLoop);
        public abstract bool SoundStop(string aFilename);
        public abstract bool IsAudioPlaying();
        public abstract bool IsInitialised();
        public abstract bool InitialiseTextToSpeech(string aVoice, string aLanguage, uint aVolume);
        public abstract bool Speak(string aText);
        public abstract bool SetVolume(uint aVolume);
        public abstract uint GetVolume();

        // Security data of the parameters and of the pulse calibration
        public abstract void CreateConfigSecurityData(byte[] aDeviceId, ushort aCrc, byte[] aSecurityData);
        /// <summary>
        /// Checks security data against a device id and a CRC and reports the outcome as a
        /// ConfigSecurityError, where None, alias SecurityOk, means success.
        /// CreateConfigSecurityData writes into the caller's aSecurityData array from the same two
        /// inputs.
        /// </summary>
        public abstract ConfigSecurityError ValidateConfigSecurityData(byte[] aSecurityData, byte[] aDeviceId, ushort aCrc);
        /// <summary>
        /// Returns an int, not a ConfigSecurityError. ReadPulsesPerMetre and
        /// CreatePulseCalibrationData read and fill the same kind of byte array.
        /// </summary>
        public abstract int ValidatePulseCalibrationData(byte[] aData);
        public abstract double ReadPulsesPerMetre(byte[] aData);
        public abstract void CreatePulseCalibrationData(ulong aUniqueId, double aPulsesPerMetre, byte[] aData);

        // System
        public abstract bool GetCpuLoadPercentage(ref int aPercentage);
        public abstract string GetMemoryUse();
        public abstract string GetAdapterIpAddress(string aAdapterName);
        public abstract void EnableWifiAp();

        // ECR, navigation software and WinCE
        public abstract void RemoveEcr();
        public abstract void SendMessage(IntPtr aWindow, int aMessage, int aWParam, int aLParam);
        public abstract AddressLookup.WinMessageHandler CreateMessageHandler();
        public abstract void ShowWaitCursor(bool aShow);
        public abstract string GetProgramFilesPath();
        public abstract void BringTomTomToFront();
        public abstract void NavigateToTomTomRoute(double aLatitude, double aLongitude);
        public abstract bool NavitelGoToLocation(double aLatitude, double aLongitude);
        public abstract Dictionary<string, object> LoadNavigationImages();
        public abstract void StartTouchScreenCalibration();
    }
}
