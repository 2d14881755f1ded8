/*
 * Encodes a list of sentences as one unit: a local dictionary of words missing from the shared
 * global dictionary, then the sentence count, then each sentence encoded against both
 * dictionaries. Decompress reads these three parts in the same order. The padded form is what
 * CompressedFile stores as one fixed-size block.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Zaltelio.Core.Text;

namespace Zaltelio.Core.IO.Compression
{
   public class CompressedSentenceList
   {
      internal const byte NOT_IN_DICTIONARY = 255;
      /// <summary>
      /// The local dictionary holds at most 254 words, one fewer than NOT_IN_DICTIONARY.
      /// </summary>
      const int MaxItemsInLocalDictionary = NOT_IN_DICTIONARY - 1;

      int iMaxSentenceLength;

      CompresssionDictionary iGlobalDictionary;

      public CompressedSentenceList(CompresssionDictionary aGlobalDictionary)
      {
         iGlobalDictionary = aGlobalDictionary;
      }

      public int MaxSentenceLength
      {
         get
         { 
            return iMaxSentenceLength; 
         }
      }

      public void Compress(ExtendedBinaryWriter aWriter, List<string> aSentenceList)
      {
         // Words already in the global dictionary are left out of the local one.
         List<string> lUniqueWords = TextUtility.GetUniqueWords(aSentenceList);

         List<string> lOnlyWordsNotInGlobal = lUniqueWords.FindAll(NotInGlobalDictionary);

         CompresssionDictionary lDictionary = CompresssionDictionary.CreateBestDictionary(lOnlyWordsNotInGlobal, MaxItemsInLocalDictionary);

         lDictionary.Write(aWriter);

         // The count lets the decoder stop after the last sentence and ignore any zero padding
         // that follows.
         aWriter.WriteVariableLengthInt(aSentenceList.Count);

         foreach (string lSentence in aSentenceList)
         {
            // The length is counted in characters and accumulates over every call on this
            // instance.
            iMaxSentenceLength = Math.Max(iMaxSentenceLength, lSentence.Length);

            CompressedSentence.Compress(aWriter, iGlobalDictionary, lDictionary, lSentence, aWriter.Encoding);
         }
      }

      /// <summary>
      /// Returns exactly aPadToBlockSize bytes: shorter output is zero-filled, and PadByteArray
      /// cuts off any longer output.
      /// </summary>
      public byte[] Compress(List<string> aSentenceList, int aPadToBlockSize, Encoding aEncoding)
      {
         using (MemoryStream lStream = new MemoryStream())
         {
            using (ExtendedBinaryWriter lWriter = new ExtendedBinaryWriter(lStream, aEncoding))
            {
               Compress(lWriter, aSentenceList);

               byte[] lData = lStream.ToArray();
               byte[] lPadded = CompressedStringBlock.PadByteArray(lData, aPadToBlockSize);

               return lPadded;
            }
         }
      }

      public static List<string> Decompress(ExtendedBinaryReader aReader, CompresssionDictionary aGlobalDictionary, Encoding aEncoding)
      {
         CompresssionDictionary lLocalDictionary = new CompresssionDictionary(aReader);

         int lCount = aReader.ReadVariableLengthInt();
         List<string> lStringList = new List<string>(lCount);

         for (int l = 0; l < lCount; l++)
         {
            string lSentence = CompressedSentence.Decompress(aReader, aGlobalDictionary, lLocalDictionary, aEncoding);

            lStringList.Add(lSentence);
         }

         return lStringList;
      }

      public static List<string> Decompress(byte[] aCompressedData, CompresssionDictionary aGlobalDictionary, Encoding aEncoding)
      {
         ExtendedBinaryReader lReader = new ExtendedBinaryReader(new MemoryStream(aCompressedData), aEncoding);
         return CompressedSentenceList.Decompress(lReader, aGlobalDictionary, aEncoding);
      }


      bool NotInGlobalDictionary(string aWord)
      {
         return !iGlobalDictionary.Contains(aWord);
      }
   }
}
