/*
 * Maps words to their index and indexes to their word. A dictionary is either read from a stream
 * (a variable-length count, then each word as a string) or built by CreateBestDictionary from
 * text. Write puts out the same format the reader constructor reads.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Core.IO.Compression
{
    /// <summary>
    /// Words that compressed sentences refer to by their index (one byte).
    /// </summary>
    public class CompresssionDictionary
    {
        const char SPACE = ' ';

        /// <summary>
        /// Index to word; a word's index is its position here.
        /// </summary>
        List<String> iWords;
        /// <summary>
        /// Word to index, built from iWords in the constructor.
        /// </summary>
        Dictionary<String, int> iIndexes = new Dictionary<String, int>();

        CompresssionDictionary(List<String> aWords)
        {
            iWords = aWords;

            for (int i = 0; i < iWords.Count; i++)
            {
                // If a word appears twice, the later index wins here, while iWords keeps both
                // entries.
                iIndexes[iWords[i]] = i;
            }
        }

        public CompresssionDictionary(ExtendedBinaryReader aReader)
            : this(ReadWords(aReader))
        {
        }

        static List<String> ReadWords(ExtendedBinaryReader aReader)
        {
            int lCount = aReader.ReadVariableLengthInt();
            List<String> lWords = new List<String>(lCount);

            for (int i = 0; i < lCount; i++)
            {
                lWords.Add(aReader.ReadString());
            }

            return lWords;
        }

        /// <summary>
        /// Takes the words of the given text (or words) that save most: the longest and most used.
        /// </summary>
        public static CompresssionDictionary CreateBestDictionary(List<String> aTextOrWords, int aMaxItems)
        {
            Dictionary<String, UniqueWord> lUniqueWords = new Dictionary<String, UniqueWord>();

            foreach (String lText in aTextOrWords)
            {
                // Splits on single spaces, so double spaces give an empty word that is counted
                // like any other.
                foreach (String lWord in lText.Split(SPACE))
                {
                    UniqueWord lUniqueWord;
                    // The first time a word is met, a new UniqueWord is made; later times raise
                    // its Count.
                    if (lUniqueWords.TryGetValue(lWord, out lUniqueWord))
                        lUniqueWord.Count++;
                    else
                        lUniqueWords[lWord] = new UniqueWord(lWord);
                }
            }

            List<UniqueWord> lBest = new List<UniqueWord>(lUniqueWords.Values);
            // The order comes from UniqueWord.CompareEntropy; only the first aMaxItems after
            // sorting are kept.
            lBest.Sort(UniqueWord.CompareEntropy);

            // For example, 300 distinct words with a limit of 255 lose the last 45.
            if (lBest.Count > aMaxItems)
                lBest.RemoveRange(aMaxItems, lBest.Count - aMaxItems);

            return new CompresssionDictionary(UniqueWord.ToStringList(lBest));
        }

        public void Write(ExtendedBinaryWriter aWriter)
        {
            aWriter.WriteVariableLengthInt(iWords.Count);

            foreach (String lWord in iWords)
            {
                aWriter.Write(lWord);
            }
        }

        public bool Contains(String aWord)
        {
            return iIndexes.ContainsKey(aWord);
        }

        public int this[String aWord]
        {
            // Throws KeyNotFoundException for a word not held; call Contains first.
            get { return iIndexes[aWord]; }
        }

        public String this[int aIndex]
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to Count − 1.
            get { return iWords[aIndex]; }
        }
    }
}
