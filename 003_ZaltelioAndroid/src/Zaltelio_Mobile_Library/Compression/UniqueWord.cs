/*
 * Holds a word with an occurrence count that starts at 1 and an Entropy score equal to length
 * times count. It provides two orderings for sorting lists of such words, one by entropy and one
 * by count.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Core.IO.Compression
{
    class UniqueWord : IComparable<UniqueWord>
    {
        public UniqueWord(String aWord)
        {
            this.Word = aWord;
        }

        public static List<String> ToStringList(List<UniqueWord> uniqueWords)
        {
            List<String> returnList = new List<string>(uniqueWords.Count);

            foreach (UniqueWord lWord in uniqueWords)
            {
                returnList.Add(lWord.Word);
            }

            return returnList;            
        }

        public override string ToString()
        {
            return String.Format("Entropy:{0,8} Count:{1,6} {2}", Entropy, Count, Word);
        }

        public int Entropy
        {
            // Example: "the" seen 4 times scores 3 × 4 = 12.
            get { return Word.Length * Count; }
        }

        /// <summary>
        /// Negating the comparison sorts higher entropy first; the signature fits a
        /// Comparison&lt;UniqueWord&gt; delegate.
        /// </summary>
        public static int CompareEntropy(UniqueWord a, UniqueWord b)
        {
            int temp = a.Entropy.CompareTo(b.Entropy);

            return -temp;
        }

        #region IComparable<UniqueWord> Members

        public int CompareTo(UniqueWord other)
        {
            int temp = this.Count.CompareTo(other.Count);

            //switch to alphabetical ordering if the counts are the same
            if (temp == 0)
                temp = this.Word.CompareTo(other.Word);

            // Negation puts higher counts first and, among equal counts, also reverses the string
            // comparison result.
            return -temp;
        }

        #endregion

        public readonly String Word;
        public int Count = 1;
    }
}
