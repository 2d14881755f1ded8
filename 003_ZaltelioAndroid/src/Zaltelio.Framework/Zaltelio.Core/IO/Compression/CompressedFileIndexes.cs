using System;
using System.Collections.Generic;
using System.IO;

namespace Zaltelio.Core.IO.Compression
{
    /// <summary>
    /// The index of the first string of each block of a compressed file.
    /// </summary>
    public class CompressedFileIndexes : List<int>
    {
        public void Write(string aFilename)
        {
            using (FileStream lFileStream = new FileStream(aFilename, FileMode.Create, FileAccess.Write))
            {
                using (ExtendedBinaryWriter lWriter = new ExtendedBinaryWriter(lFileStream))
                {
                    lWriter.WriteVariableLengthInt(Count);

                    foreach (int lFirstStringIndex in this)
                    {
                        lWriter.Write(lFirstStringIndex);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The strings wanted from one block of a compressed file: their offsets within the block.
    /// </summary>
    public class CompressedZipFileBlockLocation : IComparable<CompressedZipFileBlockLocation>
    {
        public int Block;
        public List<int> Offsets = new List<int>();

        public int CompareTo(CompressedZipFileBlockLocation aOther)
        {
            return Block.CompareTo(aOther.Block);
        }
    }

    public class CompressedZipFileLocations : List<CompressedZipFileBlockLocation>
    {
    }

    /// <summary>
    /// What a reader must know of a compressed file besides its dictionary and indexes.
    /// </summary>
    public class CompressedFileMetaData
    {
        public byte Version;
        public byte CodePageId;
        public ushort DiskBlockSize;
        public ushort MaxSentenceLength;

        public void Save(string aFilename)
        {
            using (FileStream lFileStream = new FileStream(aFilename, FileMode.Create, FileAccess.Write))
            {
                using (ExtendedBinaryWriter lWriter = new ExtendedBinaryWriter(lFileStream))
                {
                    lWriter.Write(Version);
                    lWriter.Write(CodePageId);
                    lWriter.Write(DiskBlockSize);
                    lWriter.Write(MaxSentenceLength);
                }
            }
        }
    }
}
