/*
 * Holds the BTPIA firmware image while it is being flashed. Start loads up to 120 pages of 256
 * bytes from the configured file, and Programming stays true until Stop clears the image. GetPage
 * builds the message for one page. CalculateChecksum gives the 16-bit value the device's reported
 * checksum must match before programming.
 */
using System;
using System.IO;
using Zaltelio.OperatingSystems;
using Zaltelio.VirtualFileSystem;

namespace Zaltelio.Core.Bluetooth.Pia
{
    internal class BtPiaProgrammer
    {
        private const int KFlashPages = 120;
        private const int KFlashPageSize = 256;

        private byte[] iFlashImage;
        public bool Programming { get { return (null != iFlashImage); } }
        /// <summary>
        /// Whole pages only. A 1000-byte image gives 3 pages, and its last 232 bytes are never sent
        /// by page.
        /// </summary>
        public int Pages { get { return iFlashImage.Length / KFlashPageSize; } }
        public bool Start()
        {
            try
            {
                string filename = FileSystem.Current.BtPiaFlashImage;
                using (Stream fileStream = OpSystem.Current.GetIOStream(filename))
                {
                    if (null != fileStream)
                    {
                        byte[] imageTemp = new byte[KFlashPages * KFlashPageSize];
                        // A single Read can return fewer bytes than are available. The image is
                        // sized to what this call returned, and anything past 30720 bytes is
                        // ignored.
                        int size = fileStream.Read(imageTemp, 0, imageTemp.Length);
                        iFlashImage = new byte[size];

                        Buffer.BlockCopy(imageTemp, 0, iFlashImage, 0, size);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = ex.Message;
            }
            // Returns false when no stream opens or reading throws. The existing image is left
            // unchanged in that case.
            return false;
        }
        public void Stop()
        {
            iFlashImage = null;
        }
        public byte[] GetPage(byte aCommand, int aPage)
        {
            // Each message is 259 bytes: the command, the page number high byte, the page number
            // low byte, then 256 image bytes. aPage must be below Pages.
            byte[] data = new byte[KFlashPageSize + 3];
            data[0] = aCommand;
            data[1] = (byte)(aPage >> 8);
            data[2] = (byte)aPage;
            Buffer.BlockCopy(iFlashImage, aPage * KFlashPageSize, data, 3, KFlashPageSize);
            return data;
        }
        public int CalculateChecksum()
        {
            int pages = iFlashImage.Length / KFlashPageSize;
            int checksum = 0;
            for (int loop = 0; loop < (pages * KFlashPageSize); loop++)
            {
                checksum += iFlashImage[loop];
            }
            // Every page slot beyond the image counts as 0xFF bytes, so the sum always covers all
            // 120 × 256 positions.
            for (int loop = pages * KFlashPageSize; loop < (KFlashPages * KFlashPageSize); loop++)
            {
                checksum += 0xff;
            }

            // The result is the 16-bit sum subtracted from 0x10000. For example, a sum ending in
            // 0x1234 gives 0xEDCC, and a sum whose low 16 bits are zero gives 0x10000.
            checksum = (0x10000 - (checksum & 0xffff));

            return checksum;
        }

        public bool VerifyChecksum(byte[] aMessage, int aLength)
        {
            if (aLength > 2)
            {
                int checksum = CalculateChecksum();
                // Byte 1 is the high byte and byte 2 the low byte of the reported checksum.
                if (aMessage[2] + (aMessage[1] << 8) == checksum)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
