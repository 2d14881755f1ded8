using System.IO;
using System.Linq;
using System.Text;
using Zaltelio.Core.Printing;
using Xunit;

namespace Zaltelio.Tests
{
    public class DeviceTests
    {
        public DeviceTests()
        {
            TestAndroid.Start();
        }

        // A 24-bit BMP, bottom row first; aBlack(x, y) for each pixel.
        private static string WriteBmp(int aWidth, int aHeight, System.Func<int, int, bool> aBlack)
        {
            int lRowSize = (aWidth * 3 + 3) / 4 * 4;
            using (MemoryStream lStream = new MemoryStream())
            using (BinaryWriter lWriter = new BinaryWriter(lStream))
            {
                lWriter.Write((byte)'B'); lWriter.Write((byte)'M');
                lWriter.Write(54 + lRowSize * aHeight); lWriter.Write(0); lWriter.Write(54);
                lWriter.Write(40); lWriter.Write(aWidth); lWriter.Write(aHeight);
                lWriter.Write((short)1); lWriter.Write((short)24);
                lWriter.Write(0); lWriter.Write(lRowSize * aHeight); lWriter.Write(2835); lWriter.Write(2835); lWriter.Write(0); lWriter.Write(0);
                for (int y = aHeight - 1; y >= 0; y--)
                {
                    for (int x = 0; x < aWidth; x++)
                    {
                        byte lValue = aBlack(x, y) ? (byte)0 : (byte)255;
                        lWriter.Write(lValue); lWriter.Write(lValue); lWriter.Write(lValue);
                    }
                    lWriter.Write(new byte[lRowSize - aWidth * 3]);
                }
                string lPath = Path.Combine(Path.GetTempPath(), "zaltelio-logo-" + System.Environment.ProcessId + ".bmp");
                File.WriteAllBytes(lPath, lStream.ToArray());
                return lPath;
            }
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

            byte[] lSent = new byte[lPrinter.Data.Available];
            lPrinter.Data.Extract(lSent);

            byte[] lRaster = { 0x1D, (byte)'v', (byte)'0', (byte)'0', 2, 0, 2, 0, 0xFF, 0x80, 0x00, 0x00 };
            Assert.Equal(lRaster.Concat(Encoding.ASCII.GetBytes("Fare 12.50\n")), lSent);
            Assert.False(lPrinter.CheckActive());
            Assert.True(lComplete);
        }

        [Fact]
        public void AMissingLogoGivesNoGraphics()
        {
            Assert.Null(PrinterGraphics.Generate(Path.Combine(Path.GetTempPath(), "no-such-logo.bmp"), PrinterProtocol.EscPos));
        }
    }
}
