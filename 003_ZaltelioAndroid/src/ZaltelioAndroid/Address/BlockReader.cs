using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Zaltelio
{
    /// <summary>
    /// Not thread-safe! You *must* finished using the instance of this class BEFORE starting
    /// to read blocks from another instance of this class.
    /// </summary>
    internal class BlockReader
    {
        private FileStream iFileStream;

        public BlockReader(FileStream aFileStream)
        {
            iFileStream = aFileStream;
        }

        /// <summary>
        /// The byte offset is aBlockId * BlockSize, computed in int, so offsets must fit in int.
        /// </summary>
        public byte[] ReadBlock(int aBlockId)
        {            
            int pos = aBlockId * IndexBlock.BlockSize;

            // Seek to the correct position
            long newPos = iFileStream.Seek(pos, SeekOrigin.Begin);
            Trace.Assert(newPos == pos, "Disk seek failed");

            // Read in the block data
            byte[] blockData = new byte[IndexBlock.BlockSize];
            int bytesRead = iFileStream.Read(blockData, 0, blockData.Length);
            // The array is always BlockSize long; on a short read, the bytes past those read stay
            // zero.
            Trace.Assert(bytesRead == blockData.Length, "Disk block read failed");

            return blockData;
        }
        
    }
}
