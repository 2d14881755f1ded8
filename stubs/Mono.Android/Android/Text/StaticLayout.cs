// Stand-in for Android.Text.Layout and StaticLayout: breaks a text into lines of a width, with the Paint's simple proportional sizes.
using System;
using System.Collections.Generic;

namespace Android.Text
{
    public abstract class Layout : IDisposable
    {
        public enum Alignment
        {
            AlignNormal
        }

        // Start of each line in the text, and its end (exclusive, without the line break).
        protected readonly List<int> iStarts = new List<int>();
        protected readonly List<int> iEnds = new List<int>();
        protected int iLineHeight;

        public int Height
        {
            get { return iStarts.Count * iLineHeight; }
        }

        public int LineCount
        {
            get { return iStarts.Count; }
        }

        public int GetLineStart(int line)
        {
            return iStarts[line];
        }

        public int GetLineEnd(int line)
        {
            // Ends here leave out the line break and the spaces after a wrap; Android's GetLineEnd
            // returns the start of the next line, which includes them.
            return iEnds[line];
        }

        public void Dispose()
        {
        }
    }

    public class StaticLayout : Layout
    {
        /// <summary>
        /// align and includepad are ignored, and every line gets one height, so Android's extra top
        /// and bottom padding never appears.
        /// </summary>
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            iLineHeight = (int)Math.Ceiling((paint.Descent() - paint.Ascent()) * spacingmult + spacingadd);
            int start = 0;
            while (true)
            {
                int newLine = source.IndexOf('\n', start);
                int paragraphEnd = newLine < 0 ? source.Length : newLine;
                BreakParagraph(source, start, paragraphEnd, paint, width);
                if (newLine < 0)
                {
                    break;
                }
                start = newLine + 1;
            }
        }

        // Greedy word wrap; a word wider than the line is broken between characters.
        private void BreakParagraph(string text, int start, int end, TextPaint paint, int width)
        {
            do
            {
                int lineEnd = start;
                int lastSpace = -1;
                while (lineEnd < end && paint.MeasureText(text.Substring(start, lineEnd - start + 1)) <= width)
                {
                    if (text[lineEnd] == ' ')
                    {
                        lastSpace = lineEnd;
                    }
                    lineEnd++;
                }
                if (lineEnd < end)
                {
                    if (text[lineEnd] == ' ')
                    {
                        lastSpace = lineEnd;
                    }
                    if (lastSpace > start)
                    {
                        lineEnd = lastSpace;
                    }
                    else if (lineEnd == start)
                    {
                        lineEnd = start + 1;
                    }
                }
                iStarts.Add(start);
                iEnds.Add(lineEnd);
                start = lineEnd;
                while (start < end && text[start] == ' ')
                {
                    start++;
                }
            }
            while (start < end);
        }
    }
}
