/*
 * Stores the backlight and LED brightness levels, pushes each change to the device hardware, and
 * saves or restores the levels as Int32 values through binary streams.
 */
using System.IO;
using Zaltelio.Devices;

namespace Zaltelio.Core.UI.Settings
{
    public class Brightness
    {
        #region Static members

        public static Brightness Current;

        #endregion Static members

        #region Private member data

        private int[] iValues;

        #endregion Private member data

        #region Construction

        static Brightness()
        {
        }

        /// <summary>
        /// Two slots, indexed by the BrightnessSetting value; each starts at 50 and is sent to the
        /// device during construction.
        /// </summary>
        public Brightness()
        {
            iValues = new int[2];

            for (int i = 0; i < iValues.Length; i++)
            {
                iValues[i] = 50;
                Set((BrightnessSetting)i, 50);
            }
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// A setting outside the stored slots reads as 0.
        /// </summary>
        public int Get(BrightnessSetting aSetting)
        {
            int index = (int)aSetting;

            if (0 <= index && index < iValues.Length)
            {
                return iValues[index];
            }

            return 0;
        }

        /// <summary>
        /// Values are stored and sent as given, with no range check. A setting outside the slots is
        /// not stored but still reaches the switch.
        /// </summary>
        public void Set(BrightnessSetting aSetting, int aValue)
        {
            // Store the value
            int index = (int)aSetting;

            if (0 <= index && index < iValues.Length)
            {
                iValues[index] = aValue;
            }

            // Set the value
            switch (aSetting)
            {
                case BrightnessSetting.Backlight:
                    Device.Current.Backlight.Set(aValue);
                    break;

                case BrightnessSetting.Led:
                    Device.Current.LED.SetBrightness(aValue);
                    break;
            }
        }

        /// <summary>
        /// Reads a count and then that many key and value pairs, the mirror of Write. Each pair is
        /// applied through Set, so the device is updated while reading.
        /// </summary>
        public void Read(BinaryReader aReader)
        {
            int count = aReader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                BrightnessSetting key = (BrightnessSetting)aReader.ReadInt32();
                int value = aReader.ReadInt32();

                Set(key, value);
            }
        }

        public void Write(BinaryWriter aWriter)
        {
            // Layout is the slot count, then an index and a value per slot; with two slots that is
            // five Int32s, 20 bytes.
            aWriter.Write(iValues.Length);

            for (int i = 0; i < iValues.Length; i++)
            {
                aWriter.Write(i);
                aWriter.Write(iValues[i]);
            }
        }

        #endregion Public methods
    }
}
