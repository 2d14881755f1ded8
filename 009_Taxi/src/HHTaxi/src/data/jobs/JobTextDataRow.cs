/*
 * Decodes a text-format job message into a job row. The constructor reads a zero-terminated text
 * starting two bytes after aOffset and splits off the pre-accept part marked by a no-break space.
 * It then scans the lines for the pickup summary and the first time of day, and reads the pickup
 * and destination points from fixed positions after the terminator. ExtractSequenceNumber reads
 * the two bytes just after that terminator.
 */
using System;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.CurrentJobActions;
using Zaltelio.Core.Text;
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Data.Jobs
{
    public class JobTextDataRow : JobDataRow
    {
        // -- Constants ---
        private const int TextOffset = 2;

        private string iText = string.Empty;
        private int iPreAcceptLength = 0;
        private bool iShowDetails;

        public JobTextDataRow(byte[] aData, int aOffset, bool aShowDetails)
        {
            this.iShowDetails = aShowDetails;

            int jobTextStart = aOffset + TextOffset;
            // The end is the first zero byte, or the array length when there is none.
            int jobTextEnd = FindEndOfJobText(aData, jobTextStart);
            this.iText = Configuration.Current.Identity.LanguageEncoding.GetString(aData, jobTextStart, jobTextEnd - jobTextStart);
            // Holds -1 when no marker is present, and BuildPreAcceptDetailsText then returns the
            // whole text.
            this.iPreAcceptLength = this.iText.IndexOf('\u00A0');
            if (0 <= this.iPreAcceptLength)
            {
                this.iText = this.iText.Remove(this.iPreAcceptLength, 1);
            }

            int start = 0;
            int end = this.iText.IndexOf('\n', start);
            // Only lines ended by '\n' are examined; a last line without one is skipped.
            while (0 <= end)
            {
                if (string.Compare(this.iText, start, "Fr: ", 0, "Fr: ".Length) == 0)
                {
                    this.SetShortLineText(this.iText.Substring(start + "Fr: ".Length, end - start - "Fr: ".Length));
                }
                else if (this.Time.Length == 0 && !this.TryParseTime(this.iText, start))
                {
                    this.TryParseTime(this.iText, start + 1);
                }

                start = end + 1;
                end = this.iText.IndexOf('\n', start);
            }

            // Both points sit after the terminator, eight bytes apart.
            this.Pickup = ParseMapPoint(aData, jobTextEnd + 3);
            this.Destination = ParseMapPoint(aData, jobTextEnd + 11);
        }

        // -- Methods --
        public static ushort ExtractSequenceNumber(byte[] aData)
        {
            ushort seqNo = 0;
            int jobTextEnd = FindEndOfJobText(aData, TextOffset);

            // Reads data[end+2] and then data[end+1], giving a little-endian 16-bit value: bytes
            // 0x34 and 0x12 yield 0x1234. Bytes past the array are skipped, and the text is taken
            // to start at index 2.
            for (int i = TextOffset; i > 0; --i)
            {
                if (jobTextEnd + i < aData.Length)
                {
                    seqNo = (ushort)((seqNo << 8) + aData[jobTextEnd + i]);
                }
            }

            return seqNo;
        }

        // -- Properties --
        public override string OldFormatText
        {
            get { return this.iText; }
        }

        // -- Methods ---
        public override bool IsShowDetailsBeforeAccept()
        {
            return this.iShowDetails;
        }

        public override string BuildPreAcceptDetailsText()
        {
            if (0 <= iPreAcceptLength && iPreAcceptLength <= iText.Length)
            {
                return this.iText.Substring(0, this.iPreAcceptLength);
            }
            else
            {
                return this.iText;
            }
        }

        public override bool IdenticalTo(JobDataRow aRow)
        {
            JobTextDataRow textRow = aRow as JobTextDataRow;
            return textRow != null
                && this.iShowDetails == textRow.iShowDetails
                && this.iText == textRow.iText
                && base.IdenticalTo(aRow);
        }

        private static int FindEndOfJobText(byte[] aData, int aStartOfText)
        {
            int end = aStartOfText;
            while (end < aData.Length && aData[end] != 0)
            {
                ++end;
            }

            return end;
        }

        private bool TryParseTime(string aText, int aStart)
        {
            bool rv = false;

            // Needs five characters in the form HH:MM. Parse failures are swallowed and return
            // false.
            if (aText.Length >= aStart + 5
                && aText[aStart + 2] == ':')
            {
                try
                {
                    int hour = int.Parse(aText.Substring(aStart, 2));
                    int min = int.Parse(aText.Substring(aStart + 3, 2));
                    if (0 <= hour && hour < 24 && 0 <= min && min < 60)
                    {
                        this.Time = aText.Substring(aStart, 5);
                        rv = true;
                    }
                }
                catch
                {
                }
            }

            return rv;
        }

    }
}
