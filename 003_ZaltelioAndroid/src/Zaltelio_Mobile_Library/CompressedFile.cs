/*
 * Encodes a sentence, split on single spaces, as a header byte followed by one entry per word, and
 * decodes it back. Each of the first five words may be replaced by a one-byte index into the
 * global or local CompresssionDictionary, with a per-word flag in the header choosing which; every
 * other word is written literally. Compress builds the word entries in a separate buffer because
 * the header, which must come first in the output, is only complete after all lookups. Writer and
 * reader must share the same encoding and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zaltelio.Core.Bits;

namespace Zaltelio.Core.IO.Compression
{
    class CompressedSentence
    {
        const int MaxNumberOfIndexedWords = 5;

        static readonly BitFieldSection NumberOfWordsSection = new BitFieldSection(5, 3);
        static readonly BitFieldSection DictionaryIdSection = new BitFieldSection(0, 5);

        const char SPACE = ' ';

        internal static void Compress(ExtendedBinaryWriter aWriter, CompresssionDictionary aGlobalDictionary, CompresssionDictionary aLocalDictionary, String aSentence, Encoding aEncoding)
        {
            // Get a list of words
            String[] lWords = aSentence.Split(SPACE);

            // Write the words using indexes into dictionaries when possible
            BufferBinaryWriter lBufferWriter = new BufferBinaryWriter(aEncoding);
            BitField8 numberOfWordsBitField = new BitField8();

            for (int i = 0; i < lWords.Length; i++)
            {
                // 0xFF marks a literal word, so a word whose dictionary index is 255 still ends up
                // written literally and decodes correctly.
                byte lIndex = 0xFF;
                String lWord = lWords[i];

                // Try to look up the id from a dictionary
                if (i < MaxNumberOfIndexedWords)
                {
                    if (aGlobalDictionary.Contains(lWord))
                    {
                        // Flags start false, so a false flag means either the local dictionary or
                        // a literal word; the index byte tells the two apart.
                        numberOfWordsBitField[i] = true;
                        lIndex = (byte)aGlobalDictionary[lWord];
                    }
                    else if (aLocalDictionary.Contains(lWord))
                    {
                        numberOfWordsBitField[i] = false;
                        lIndex = (byte)aLocalDictionary[lWord];
                    }
                }

                lBufferWriter.Write(lIndex);

                if (lIndex == 0xFF)
                {
                    // The literal form is a varint character count followed by the characters in
                    // the buffer's encoding. An empty sentence splits into one empty word and is
                    // written as 0xFF followed by a zero length.
                    lBufferWriter.WriteVariableLengthInt(lWord.Length);
                    lBufferWriter.Write(lWord.ToCharArray());
                }
            }

            // Write number of words and bits saying if they were indexed
            if (lWords.Length <= MaxNumberOfIndexedWords)
            {
                // Example: for "the cat", with "the" at global index 3 and "cat" in neither
                // dictionary, the header holds count 2 with the first flag set, followed by 0x03,
                // 0xFF, 0x03 and the three characters.
                numberOfWordsBitField.SetValue(NumberOfWordsSection, lWords.Length);
                aWriter.Write(numberOfWordsBitField);
            }
            else
            {
                // Longer sentences store the section's maximum as an escape, which Decompress
                // detects with > 5, then write the real count as a varint. The flags still cover
                // only the first five words.
                numberOfWordsBitField.SetValue(NumberOfWordsSection, NumberOfWordsSection.MaxValue);
                aWriter.Write(numberOfWordsBitField);
                // The word bytes follow with no length prefix, so the decoder finds where they end
                // from the word count alone.
                aWriter.WriteVariableLengthInt(lWords.Length);
            }

            // Write words
            aWriter.Write(lBufferWriter.ToByteArray());
        }

        internal static String Decompress(ExtendedBinaryReader aReader, CompresssionDictionary aGlobalDictionary, CompresssionDictionary aLocalDictionary, Encoding aEncoding)
        {
            BitField8 numberOfWordsBitField = aReader.ReadBitField8();
            int lNumberOfWords = numberOfWordsBitField.GetValue(NumberOfWordsSection);
            if (lNumberOfWords > 5)
            {
                lNumberOfWords = aReader.ReadVariableLengthInt();
            }

            StringBuilder lBuilder = new StringBuilder(0xFF);

            for (int i = 0; i < lNumberOfWords; i++)
            {
                // Joining with single spaces restores the original text, including the empty words
                // that come from repeated spaces.
                if (i > 0) lBuilder.Append(SPACE);

                byte lIndex = aReader.ReadByte();
                if (lIndex == 0xFF)
                {
                    // New word with no reference
                    int lWordLength = aReader.ReadVariableLengthInt();
                    lBuilder.Append(aReader.ReadChars(lWordLength));
                }
                else
                {
                    // Dictionary reference
                    bool lUseGlobalDictionary = numberOfWordsBitField[i];

                    // The header flag for this position picks the dictionary. Only the first five
                    // words can reach this branch, because Compress writes every later word
                    // literally.
                    if (lUseGlobalDictionary)
                        lBuilder.Append(aGlobalDictionary[(int)lIndex]);
                    else
                        lBuilder.Append(aLocalDictionary[(int)lIndex]);
                }
            }

            return lBuilder.ToString();
        }
    }
}
