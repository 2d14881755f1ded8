/*
 * Text helpers: one reads every line of a stream into a list, the other lists the distinct
 * space-separated words of some sentences in the order they first appear.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Core.Text
{
    public static class TextUtility
    {
        const char SPACE = ' ';

        /// <summary>
        /// Reads from the reader's current position to the end; any empty line comes back as an
        /// empty string and is kept.
        /// </summary>
        public static List<String> ReadLineList(StreamReader aReader)
        {
            List<String> lLines = new List<String>();
            String lLine;

            while ((lLine = aReader.ReadLine()) != null)
            {
                lLines.Add(lLine);
            }

            return lLines;
        }

        /// <summary>
        /// Returns each word of the sentences once, in the order first met.
        /// </summary>
        public static List<String> GetUniqueWords(List<String> aSentences)
        {
            List<String> lWords = new List<String>();
            HashSet<String> lSeen = new HashSet<String>();

            foreach (String lSentence in aSentences)
            {
                // Splits on single spaces only, so two spaces in a row yield an empty word, which
                // is kept once like any other.
                foreach (String lWord in lSentence.Split(SPACE))
                {
                    // HashSet.Add returns false for a word already seen, so only its first place
                    // is kept; matching is case sensitive.
                    if (lSeen.Add(lWord))
                        lWords.Add(lWord);
                }
            }

            return lWords;
        }
    }
}
