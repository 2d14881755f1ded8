/*
 * Writes a tiny binary address file with the program's own record writers, then walks
 * AddressLookup.Interface through two selection orders. At each step the tests check the names
 * offered, and the destination computed from a house's place along its road. A decoy older-version
 * file beside it must not be the one opened. The file's section offsets are taken from the stream
 * position as each section is written, and they go into a header written last over zeros reserved
 * at the start. A second class checks that the data preparation's unique-name table survives a
 * save and load.
 */
using Xunit;
using System.Text;
using AddressLookup;
using AddressQuery;
using MobileAddressFileInterface;

namespace Zaltelio.Tests;

/// <summary>
/// Destination lookup through AddressLookup.Interface over a small address file laid out with the
/// program's own record writers: Town with local areas Centre (High Street 1-9, Mill Lane 2-10) and
/// North (Mill Lane 1-5); one straight road path per street, house numbers spread along it.
/// </summary>
public class AddressLookupTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own folder and file, and
    /// Dispose removes them.
    /// </summary>
    readonly string iDirectory = Directory.CreateTempSubdirectory("zaltelio-address").FullName;
    readonly Interface iLookup = new Interface();
    (double Latitude, double Longitude)? iDestination;

    public AddressLookupTests()
    {
        // Without the code-page provider, Encoding.GetEncoding(1252) throws on .NET Core.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        WriteAddressFile(Path.Combine(iDirectory, "AddressData_v2.35.bin"));
        // Create must pick the v2.35 file over this one, whose text is no address data; the
        // assertion on Filepath below checks it.
        File.WriteAllText(Path.Combine(iDirectory, "AddressData_v2.20.bin"), "older, never opened");

        CreationResults results = iLookup.Create(iDirectory, null);
        Assert.True(results.Created && results.AllowPostcodeSearch && results.AllowCompositeAreaSearch);
        Assert.EndsWith("AddressData_v2.35.bin", results.Filepath);

        // The town's list of local areas starts with this text, as the second test expects.
        iLookup.AnywhereText = "Anywhere";
        iLookup.DestinationSelected += (lat, lon) => iDestination = (lat, lon);
    }

    public void Dispose() => Directory.Delete(iDirectory, true);

    static string[] Names(List<SearchResult> aResults) => aResults.Select(r => r.ToString()).ToArray();

    /// <summary>
    /// Converts milliarcseconds to degrees (3,600,000 to a degree), compared to 9 decimals; e.g.
    /// 185501000 gives 51.528055556.
    /// </summary>
    void AssertDestination(int aLatitudeMas, int aLongitudeMas)
    {
        Assert.NotNull(iDestination);
        Assert.Equal(aLatitudeMas / 3600000.0, iDestination.Value.Latitude, 9);
        Assert.Equal(aLongitudeMas / 3600000.0, iDestination.Value.Longitude, 9);
    }

    [Fact]
    public void StreetThenAreaThenHouse()
    {
        iLookup.Initialise(SelectionOrderType.StreetAreaHouse, 10);

        Assert.Empty(iLookup.Search("Nosuch"));

        // Mill Lane is the last street name: found by its first letters
        List<SearchResult> streets = iLookup.Search("mill");
        Assert.Equal(new[] { "Mill Lane" }, Names(streets));

        // Mill Lane has a road in Centre (2-10) and one in North (1-5), so both areas are offered.
        List<SearchResult> areas = iLookup.Confirm(streets[0].ID, "mill", 0);
        Assert.Equal(new[] { "Centre", "North" }, Names(areas));

        // areas[1] is North; its only road holds odd houses 1-5 and carries the third postcode.
        List<SearchResult> houses = iLookup.Confirm(areas[1].ID, "", 1);
        Assert.Equal(new[] { "1 - 5 ( AB5 6GH )" }, Names(houses));

        // House 3 is the 2nd of 1, 3, 5: half way along the road
        iLookup.Confirm(houses[0].ID, "3", 0);
        AssertDestination(185501000, -340000);
    }

    [Fact]
    public void TownThenLocalAreaThenStreetThenHouse()
    {
        iLookup.Initialise(SelectionOrderType.CompositeAreaStreetHouse, 10);

        List<SearchResult> towns = iLookup.Reset();
        Assert.Equal(new[] { "Town" }, Names(towns));

        List<SearchResult> areas = iLookup.Confirm(towns[0].ID, "", 0);
        // Anywhere comes first, then the town's local areas; so areas[1] below is Centre, not
        // North.
        Assert.Equal(new[] { "Anywhere", "Centre", "North" }, Names(areas));
        // Matching ignores case, since Texts writes each name as an upper-case search form beside
        // its display form.
        Assert.Equal(new[] { "North" }, Names(iLookup.Search("NOR")));

        // Centre holds both the High Street road and the Mill Lane 2-10 road.
        List<SearchResult> streets = iLookup.Confirm(areas[1].ID, "", 1);
        Assert.Equal(new[] { "High Street", "Mill Lane" }, Names(streets));

        List<SearchResult> houses = iLookup.Confirm(streets[0].ID, "", 0);
        Assert.Equal(new[] { "1 - 9 ( AB1 2CD )" }, Names(houses));

        // House 5 is the 3rd of 1, 3, 5, 7, 9
        iLookup.Confirm(houses[0].ID, "5", 0);
        AssertDestination(185400500, -359000);
    }

    internal static void WriteAddressFile(string aPath)
    {
        Encoding encoding = Encoding.GetEncoding(1252);
        // Must match the 8-byte postcode lengths set in the header below, or the records would not
        // line up with what the header states.
        PostcodeRecord.InitialiseMetaData(8, 8);
        PostcodeSearchRecord.InitialiseMetaData(8, 8);

        Header header = new Header(2, 1252);
        using BinaryWriter w = new BinaryWriter(File.Create(aPath));
        uint At() => (uint)w.BaseStream.Position;
        void Ints(params int[] aValues) { foreach (int v in aValues) w.Write(v); }
        void Texts(params string[] aNames) { foreach (string n in aNames) new TextRecord(encoding, n.ToUpper(), n).Write(w); }

        // Zero bytes hold the header's place; header.Write fills them at offset 0 once every
        // section offset is known.
        w.Write(new byte[Header.HeaderSize]);

        header.GreaterAreasOffset = At();
        GreaterAreaRecord town = new GreaterAreaRecord(0, 0, 0);
        town.CountStreets(2, false);
        town.CountStreets(1, false);
        town.Write(w);

        header.LocalAreasOffset = At();
        new LocalAreaRecord(0, 2, 0).Write(w);
        new LocalAreaRecord(14, 1, 8).Write(w);

        header.StreetsOffset = At();
        // One street record per road, in road order: High Street, Mill Lane in Centre, then Mill
        // Lane in North.
        new StreetRecord(1, 0, 0, -1).Write(w);
        new StreetRecord(2, 1, 24, -1).Write(w);
        new StreetRecord(2, 2, 48, -1).Write(w);

        header.StreetNamesOffset = At();
        new StreetNameRecord(0, 1, 0).Write(w);
        new StreetNameRecord(24, 2, 4).Write(w);

        header.PostcodesOffset = At();
        header.PostcodeNormalisedLength = header.PostcodeDisplayLength = 8;
        new PostcodeRecord(encoding, "AB12CD", "AB1 2CD").Write(w);
        new PostcodeRecord(encoding, "AB34EF", "AB3 4EF").Write(w);
        new PostcodeRecord(encoding, "AB56GH", "AB5 6GH").Write(w);

        header.PostcodeSearchOffset = At();
        header.FullPostcodeNormalisedLength = header.FullPostcodeDisplayLength = 8;
        new PostcodeSearchRecord(encoding, 1, 185400000, -360000, "AB12CD", "AB1 2CD").Write(w);
        new PostcodeSearchRecord(encoding, 2, 185410000, -350000, "AB34EF", "AB3 4EF").Write(w);

        header.LocalAreaListOffset = At();
        Ints(0, 1);
        header.GreaterAreaStreetsListOffset = At();
        Ints(0, 1, 2);
        header.LocalAreaStreetsListOffset = At();
        Ints(0, 1, 2);
        header.StreetLocalAreaListOffset = At();
        Ints(0, 0, 1);

        header.GreaterAreaTextOffset = At();
        Texts("Town");
        header.LocalAreaTextOffset = At();
        Texts("Centre", "North");
        header.StreetTextOffset = At();
        Texts("High Street", "Mill Lane");

        // (odd 3 / even 2, first, last house; road start in milliarcseconds; road end relative to it)
        var roads = new[] { (3, 1, 9, 185400000, -360000, 1000, 2000),
                            (2, 2, 10, 185410000, -350000, 0, 4000),
                            (3, 1, 5, 185500000, -340000, 2000, 0) };
        // The size each road path record takes in the file; address record i points at byte i * 21
        // of the road paths section.
        const int RoadPathRecordSize = 21;

        header.AddressesOffset = At();
        for (int i = 0; i < roads.Length; i++)
        {
            // Each address record holds its road's first and last house and the offset of that
            // road's path record.
            AddressRecord address = new AddressRecord(roads[i].Item2, roads[i].Item3, i * RoadPathRecordSize);
            address.AddPath(roads[i].Item2, roads[i].Item3);
            address.Write(w);
        }

        header.RoadPathsOffset = At();
        foreach (var (structure, first, last, lat, lon, dLat, dLon) in roads)
        {
            // The first byte packs the number structure (3 odd, 2 even) into the high nibble and
            // the blob type into the low one. The first and last house follow as single bytes.
            byte[] houses = { (byte)(structure << 4 | (int)HouseNumberBlobType.Byte), (byte)first, (byte)last };
            MemoryStream road = new MemoryStream();
            BinaryWriter roadWriter = new BinaryWriter(road);
            // The start point is written as two Int32 milliarcsecond values and the end as Int16
            // offsets from it, so each offset must stay within ±32767.
            roadWriter.Write((byte)RoadPathBlobType.Short);
            roadWriter.Write((byte)1);
            roadWriter.Write(lat);
            roadWriter.Write(lon);
            roadWriter.Write((short)dLat);
            roadWriter.Write((short)dLon);
            new RoadPathRecord(houses, road.ToArray()).Write(w);
        }

        // Writes the header over the reserved zeros at offset 0; on failure the diagnostic text
        // becomes the assertion message.
        Assert.True(header.Write(w, 0, out string diagnostic), diagnostic);
    }
}

/// <summary>
/// The address data preparation's tables of unique names, kept as gzipped text.
/// </summary>
public class UniqueStringListTests
{
    [Fact]
    public void PersistentUniqueStringListSaveAndLoad()
    {
        // A new GUID file name in the temp folder, so runs don't collide.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt.gz");
        Zaltelio.Data.Address.Database.PersistentUniqueStringList names = new(path);
        // Ids start at 1, and a second insert of the same name returns its existing id.
        Assert.Equal(1u, names.Insert("MILL LANE"));
        // The comma and apostrophe check that such names survive the gzipped text.
        Assert.Equal(2u, names.Insert("ST. JOHN'S ROAD, NORTH"));
        Assert.Equal(1u, names.Insert("MILL LANE"));
        names.Save();

        Zaltelio.Data.Address.Database.PersistentUniqueStringList loaded = new(path);
        // The file is deleted right after loading; everything checked below comes from the loaded
        // list in memory.
        File.Delete(path);

        Assert.Equal(2, loaded.Count);
        Assert.Equal(2u, loaded.GetId("ST. JOHN'S ROAD, NORTH"));
        Assert.Equal("MILL LANE", loaded.GetName(1));
        // An id that no name holds gives "?".
        Assert.Equal("?", loaded.GetName(7));
        // A new name after loading gets the next id after the loaded ones.
        Assert.Equal(3u, loaded.Insert("HIGH STREET"));

        // Renumbers by name order, so HIGH, MILL and ST. become 1, 2 and 3.
        loaded.ReAssignIdsInAlphabeticOrder();
        Assert.Equal(new uint[] { 1, 2, 3 }, new[] { "HIGH STREET", "MILL LANE", "ST. JOHN'S ROAD, NORTH" }.Select(loaded.GetId));
    }
}
