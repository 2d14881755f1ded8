/*
 * Round-trip tests for the compression formats: each test compresses known input, checks the sizes
 * or layout it can see, then decompresses and compares with the input. The file test writes
 * Index.dat, Global.dat and Data.dat into a temporary directory. It then reads back the block
 * starts and the global dictionary and builds a request per block of string offsets for
 * Decompress. The zip-file test asks for a few strings spread over blocks, and the number and
 * point tests run a set of sequences through Compress and Decompress.
 */
using System.Drawing;
using System.Text;
using Xunit;
using Zaltelio.Core.IO;
using Zaltelio.Core.IO.Compression;

namespace Zaltelio.Tests;

public class CompressionTests
{
    [Fact]
    public void CompressedFileRoundTrip()
    {
        // On .NET Core code page 1252 is only available once the code-pages provider is
        // registered, so GetEncoding would fail without this line.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        Encoding encoding = Encoding.GetEncoding(1252);
        string directory = Directory.CreateTempSubdirectory("zaltelio-compressed").FullName;
        const int BlockSize = 256;

        // More distinct words (300 house numbers) than the global dictionary holds, so blocks keep local ones;
        // a line of more than five words; words outside ASCII in the file's code page
        string[] streets = { "HIGH STREET", "MILL LANE", "STATION ROAD", "CHURCH ROAD", "PARK AVENUE" };
        // Worked: i = 1 gives "1 MILL LANE TOWN" since 1 % 5 is 1, and i = 5 gives "5 HIGH STREET
        // TOWN".
        List<string> lines = Enumerable.Range(1, 300).Select(i => $"{i} {streets[i % 5]} TOWN").ToList();
        lines.Add("FLAT 2 THE OLD MILL 7 MILL LANE TOWN");
        // Inserted after the 300 lines are built, so the list holds 302 lines and every later line
        // moves down one; the final comparison is against this list.
        lines.Insert(150, "1 CAFÉ ROYAL PLACE GÖTEBORG");

        // The returned length must equal blocks times BlockSize, so each block takes exactly
        // BlockSize bytes in Data.dat.
        int length = CompressedFile.CompressToFile(directory, lines, encoding, BlockSize);

        // Block starts, as Index.dat keeps them
        List<int> firstStrings = new List<int>();
        using (ExtendedBinaryReader reader = new ExtendedBinaryReader(File.OpenRead(Path.Combine(directory, "Index.dat"))))
        {
            // Index.dat holds a variable-length count followed by that many Int32 values, each the
            // index of a block's first string.
            for (int count = reader.ReadVariableLengthInt(); count > 0; count--)
                firstStrings.Add(reader.ReadInt32());
        }
        Assert.True(firstStrings.Count > 1);
        Assert.Equal(firstStrings.Count * BlockSize, length);

        CompresssionDictionary global;
        using (ExtendedBinaryReader reader = new ExtendedBinaryReader(File.OpenRead(Path.Combine(directory, "Global.dat")), encoding))
            global = new CompresssionDictionary(reader);

        // Ask for every string, blocks given out of order
        CompressedZipFileLocations locations = new CompressedZipFileLocations();
        for (int block = firstStrings.Count - 1; block >= 0; block--)
        {
            // A block's string count is the next block's first index minus its own, and the last
            // block runs to lines.Count; e.g. starts {0, 120} with 302 lines give 120 and 182
            // strings.
            int end = block + 1 < firstStrings.Count ? firstStrings[block + 1] : lines.Count;
            CompressedZipFileBlockLocation location = new CompressedZipFileBlockLocation { Block = block };
            location.Offsets.AddRange(Enumerable.Range(0, end - firstStrings[block]));
            locations.Add(location);
        }
        // The locations were added last block first; comparing the result with lines in order
        // shows strings come back in the order of the sorted locations and their offsets.
        locations.Sort();

        List<string> result = CompressedFile.Decompress(Path.Combine(directory, "Data.dat"), locations, BlockSize, global, encoding);

        Assert.Equal(lines, result);
        Directory.Delete(directory, true);
    }

    [Fact]
    public void CompressedZipFileRoundTrip()
    {
        // GetTempFileName makes an empty file, which File.Create below truncates and reuses.
        string path = Path.GetTempFileName();
        const int BlockSize = 128;
        List<string> lines = Enumerable.Range(1, 200).Select(i => $"{i} HIGH STREET TOWN").ToList();
        CompressedFileIndexes firstStrings = new CompressedFileIndexes();

        using (ExtendedBinaryWriter writer = new ExtendedBinaryWriter(File.Create(path)))
            CompressedZipFile.Compress(writer, lines, BlockSize, ref firstStrings);

        Assert.True(firstStrings.Count > 1);
        Assert.Equal(firstStrings.Count * BlockSize, new FileInfo(path).Length);

        // The first and last string of the last block, and the second string of the first
        int last = firstStrings.Count - 1;
        CompressedZipFileLocations locations = new CompressedZipFileLocations
        {
            new CompressedZipFileBlockLocation { Block = last, Offsets = { 0, lines.Count - 1 - firstStrings[last] } },
            new CompressedZipFileBlockLocation { Block = 0, Offsets = { 1 } },
        };

        List<string> result = CompressedZipFile.Decompress(path, locations, BlockSize);

        // Block 0's string comes first although its location was listed second, so strings come
        // back in block order, not in the order the locations were given.
        Assert.Equal(new[] { lines[1], lines[firstStrings[last]], lines[^1] }, result);
        File.Delete(path);

        // A block made empty keeps the data it is given, whether its size is set before or after
        Assert.Equal(new byte[] { 1, 2, 0, 0 }, new CompressedStringBlock { Data = new byte[] { 1, 2 }, BlockSize = 4 }.Data);
        Assert.Equal(new byte[] { 1, 2, 0, 0 }, new CompressedStringBlock { BlockSize = 4, Data = new byte[] { 1, 2 } }.Data);
    }

    /// <summary>
    /// Cases cover an empty sequence, a single value above 65535, repeats, equal rising and falling
    /// steps, and large jumps mixed with small ones.
    /// </summary>
    public static TheoryData<uint[]> NumberSequences => new TheoryData<uint[]>
    {
        new uint[0],
        new uint[] { 70000 },
        new uint[] { 5, 5, 5, 5 },
        new uint[] { 10, 310, 610, 910 },
        new uint[] { 900, 600, 300, 0 },
        new uint[] { 1, 2, 4, 4, 70000 },
        new uint[] { 70000, 69000, 500, 499 },
        new uint[] { 1000, 1200, 900, 100000, 5 },
    };

    [Theory]
    [MemberData(nameof(NumberSequences))]
    public void CompressedNumberSequenceRoundTrip(uint[] aNumbers)
    {
        byte[] data = CompressedNumberSequence.Compress(aNumbers.ToList());

        Assert.Equal(aNumbers, CompressedNumberSequence.Decompress(data));
    }

    [Theory]
    [InlineData(1000)]    // steps within 12 bits: X and Y together, 24 bits a step
    [InlineData(5000)]    // larger steps: X and Y as separate number sequences
    public void CompressedPointSequenceRoundTrip(int aStep)
    {
        // Worked: i = 0 gives (300000, 200000) and i = 1 gives (300000 + aStep, 200000 - aStep); X
        // cycles through three values and Y through two, so a step is at most 2 * aStep, which is
        // 2000 for the first case and 10000 for the second.
        List<Point> points = Enumerable.Range(0, 20)
            .Select(i => new Point(300000 + (i % 3) * aStep, 200000 - (i % 2) * aStep)).ToList();

        byte[] data = CompressedPointSequence.Compress(points);

        Assert.Equal(points, CompressedPointSequence.Decompress(data));
        // An empty list must also come back empty.
        Assert.Empty(CompressedPointSequence.Decompress(CompressedPointSequence.Compress(new List<Point>())));
    }
}
