/*
 * Turns a bitmap file into the byte stream a monochrome thermal printer prints as an image. The
 * static Generate loads the bitmap and picks a subclass by protocol. The instance Generate clamps
 * the size, works out bytes per row into shared fields, and lets the subclass's Write put command
 * bytes around the pixel data. That data is packed row by row by WriteRowData or column by column
 * in strips by WriteRowsData, with IsPixelBlack deciding dark or light.
 */
using System;
using System.Drawing;
using System.IO;

using Zaltelio.OperatingSystems;

using GpcBitmap = System.Drawing.Bitmap;


namespace Zaltelio.Core.Printing
{
  public abstract class PrinterGraphics
  {
    // Support for printing monochrome bitmap graphics.
    // Currently set-up for Woosim WSP-R240 and Caps & Able ILPR-1000 thermal printers.

    // BITMAP data is typically stored in 1-bpp monochrome with width up to 382 pixels.

    private const Int32 KBitsPerByte = 8;

    /// <summary>
    /// iWidth, iHeight and iBytesPerRow are set by Generate before Write runs, so Write and the row
    /// helpers read them for the current bitmap only.
    /// </summary>
    protected Int32 iWidth;
    protected Int32 iHeight;
    protected Int32 iBytesPerRow;
    private Int32 iMaxWidth;
    private Int32 iMaxHeight;

    protected PrinterGraphics (Int32 aMaxWidth, Int32 aMaxHeight)
    {
      iMaxWidth = aMaxWidth;
      iMaxHeight = aMaxHeight;
    }

    /// <summary>
    /// Returns null when the bitmap cannot be loaded or the protocol has no graphics subclass here.
    /// </summary>
    public static Byte[] Generate (String aBitmapPath, PrinterProtocol aProtocol)
    {
      using (GpcBitmap lBitmap = OpSystem.Current.LoadBitmap (aBitmapPath))
      {
        if (lBitmap != null)
        {
          switch (aProtocol)
          {
            case PrinterProtocol.EscPos:
            {
              return new PrinterGraphicsEscPos().Generate (lBitmap);
            }

            case PrinterProtocol.Woosim:
            {
              return new PrinterGraphicsWoosim().Generate (lBitmap);
            }

            case PrinterProtocol.Able:
            {
              return new PrinterGraphicsAble().Generate (lBitmap);
            }
          }
        }
      }

      return null;
    }

    public Byte[] Generate (GpcBitmap aBitmap)
    {
      // Clamping to the bitmap's own size keeps every GetPixel coordinate inside the bitmap;
      // anything past the printer maximum is cropped, not scaled.
      iWidth = Math.Min (aBitmap.Width, iMaxWidth);
      iHeight = Math.Min (aBitmap.Height, iMaxHeight);
      // Rounds up to whole bytes: a width of 382 gives (382 + 7) / 8 = 48 bytes, the last holding
      // 6 pixels and 2 zero bits.
      iBytesPerRow = (iWidth + KBitsPerByte - 1) / KBitsPerByte;

      using (MemoryStream lStream = new MemoryStream())
      {
        using (BinaryWriter lWriter = new BinaryWriter (lStream))
        {
          // Write the monochrome data.
          Write (lWriter, aBitmap);

          return lStream.ToArray();
        }
      }
    }

    protected abstract void Write (BinaryWriter aWriter, GpcBitmap aBitmap);

    /// <summary>
    /// Packs one pixel row left to right, the leftmost pixel in the top bit of each byte; bits past
    /// iWidth stay 0, so they print white.
    /// </summary>
    protected virtual void WriteRowData (BinaryWriter aWriter, GpcBitmap aBitmap, Int32 aY)
    {
      Int32 lX = 0;

      for (Int32 i = 0; i < iBytesPerRow; i++)
      {
        Byte lDat = 0x00;
        Byte lMask = 0x80;

        for (Int32 j = 0; j < KBitsPerByte && lX < iWidth; j++)
        {
          if (aBitmap.IsPixelBlack (lX, aY))
          {
            lDat = (Byte)(lDat | lMask);
          }

          lX++;

          lMask = (Byte)(lMask >> 1);
        }

        aWriter.Write (lDat);
      }
    }

    protected virtual void WriteRowsData (BinaryWriter aWriter, GpcBitmap aBitmap, Int32 aTop, Int32 aRows)
    {
      // Each column gets enough bytes for aRows pixels: 24 rows gives 3 bytes per column, so a
      // strip is iWidth * 3 bytes.
      Int32 lBytes = (aRows + KBitsPerByte - 1) / KBitsPerByte;

      // The pixel data is stored vertically.
      for (Int32 i = 0; i < iWidth; i++)
      {
        Int32 lY = aTop;

        for (Int32 j = 0; j < lBytes; j++)
        {
          Byte lDat = 0x00;
          Byte lMask = 0x80;

          // Rows at or past iHeight stay 0 bits, so the last strip of an image whose height is not
          // a multiple of the strip height still writes full bytes, padded white.
          for (Int32 k = 0; k < KBitsPerByte && lY < iHeight; k++)
          {
            if (aBitmap.IsPixelBlack (i, lY))
            {
              lDat = (Byte)(lDat | lMask);
            }

            lY++;

            lMask = (Byte)(lMask >> 1);
          }

          aWriter.Write (lDat);
        }
      }
    }
  }

  internal class PrinterGraphicsEscPos : PrinterGraphics
  {
    public PrinterGraphicsEscPos() : base (382, 4095)
    {
    }

    protected override void Write (BinaryWriter aWriter, GpcBitmap aBitmap)
    {
      // Write the escape commands.
      aWriter.Write ((Byte)0x1D);
      aWriter.Write ((Byte)'v');
      aWriter.Write ((Byte)'0');
      aWriter.Write ((Byte)'0');      // NORMAL
      // BinaryWriter writes these Int16 values low byte first.
      aWriter.Write ((Int16)iBytesPerRow);
      aWriter.Write ((Int16)iHeight);

      // Write the monochrome data.
      for (Int32 i = 0; i < iHeight; i++)
      {
        WriteRowData (aWriter, aBitmap, i);
      }
    }
  }

  internal class PrinterGraphicsWoosim : PrinterGraphics
  {
    public PrinterGraphicsWoosim() : base (384, 4800)
    {
    }

    protected override void Write (BinaryWriter aWriter, GpcBitmap aBitmap)
    {
      Int32 lStripHeight = 24;
      Byte lStripMode = 0x21;

      // Enter pass through escape sequence.
      aWriter.Write ((Byte)0x1B);
      aWriter.Write ((Byte)'3');    // set the row height
      aWriter.Write ((Byte)0x00);

      // One strip of 24 rows per pass: a height of 50 gives strips at 0, 24 and 48, the last
      // holding 2 real rows.
      for (Int32 i = 0; i < iHeight; i += lStripHeight)
      {
        // Write the escape commands.
        aWriter.Write ((Byte)0x1B);
        aWriter.Write ((Byte)'*');
        aWriter.Write ((Byte)lStripMode);
        // The count sent is columns, each followed by the bytes WriteRowsData writes for it.
        aWriter.Write ((Int16)iWidth);

        // Write the monochrome data.
        WriteRowsData (aWriter, aBitmap, i, lStripHeight);

        aWriter.Write ((Byte)0x0A);
      }

      // Exit pass through escape sequence.
      aWriter.Write ((Byte)0x1B);
      aWriter.Write ((Byte)'2');
    }
  }

  internal class PrinterGraphicsAble : PrinterGraphics
  {
    public PrinterGraphicsAble() : base (384, 4800)
    {
    }

    protected override void Write (BinaryWriter aWriter, GpcBitmap aBitmap)
    {
      Int32 lStripHeight = 24;

      // Select font B.
      aWriter.Write ((Byte)0x1B);
      aWriter.Write ((Byte)'!');
      aWriter.Write ((Byte)0x03);

      // Select word spacing.
      aWriter.Write ((Byte)0x0A);

      // Strips are built as in PrinterGraphicsWoosim, with a different mode byte and no
      // pass-through wrapper.
      for (Int32 i = 0; i < iHeight; i += lStripHeight)
      {
        // Write the escape commands.
        aWriter.Write ((Byte)0x1B);
        aWriter.Write ((Byte)'*');
        aWriter.Write ((Byte)0x20);     // Horizontal
        aWriter.Write ((Int16)iWidth);

        // Write the monochrome data.
        WriteRowsData (aWriter, aBitmap, i, lStripHeight);

        aWriter.Write ((Byte)0x0A);
      }

      // Select normal mode. NEED this to flush the buffer.
      aWriter.Write ((Byte)0x1B);
      aWriter.Write ((Byte)'!');
      aWriter.Write ((Byte)0x00);
    }
  }

  internal static class GpcBitmapPixels
  {
    /// <summary>
    /// Whether a pixel prints black: opaque and darker than mid grey.
    /// </summary>
    public static Boolean IsPixelBlack (this GpcBitmap aBitmap, Int32 aX, Int32 aY)
    {
      Color lColour = aBitmap.GetPixel (aX, aY);

      // Alpha under 128 counts as white. The weighted sum is integer luminance: pure red (255, 0,
      // 0) gives 76245 / 1000 = 76, below 128, so it prints black.
      return lColour.A >= 128 && (lColour.R * 299 + lColour.G * 587 + lColour.B * 114) / 1000 < 128;
    }
  }
}
