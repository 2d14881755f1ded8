using Xunit;
using Zaltelio.Geographic;
using Zaltelio.Geographic.Projections;

namespace Zaltelio.Tests;

public class GeographicTests
{
    /// <summary>
    /// This is 3600 arcseconds to a degree times 1000 milliarcseconds to an arcsecond.
    /// </summary>
    const int MasPerDegree = 3600000;

    [Fact]
    public void MapInfoSaveAndLoad()
    {
        string path = Path.GetTempFileName();
        // A map of London: 51.3 to 51.7 N, 0.5 W to 0.3 E
        MapInfo saved = new MapInfo(184680000, 186120000, -1800000, 1080000);

        saved.Save(path);
        MapInfo loaded = MapInfo.Load(path);
        // The projection is read from the saved file before the file is deleted.
        Projection projection = ProjectionFactory.Instance.CreateFromFile(path);   // as the map control reads it
        File.Delete(path);

        Assert.Equal(saved.ToString(), loaded.ToString());
        Assert.Equal(saved.OriginOfProjection, loaded.OriginOfProjection);
        Assert.Equal(saved.BottomRight, loaded.BottomRight);
        Assert.Equal(saved.MaxLongitude.MilliarcSeconds, loaded.MaxLongitude.MilliarcSeconds);

        // The false origin moves the whole map to positive eastings and northings, 20 km clear of the edges
        Assert.InRange(saved.BottomLeft.X, 20000, 22000);
        Assert.InRange(saved.BottomLeft.Y, 20000, 22000);
        // About 0.8 degrees of longitude at 51.5 N (55.7 km) by 0.4 degrees of latitude (44.5 km)
        Assert.InRange(saved.BottomRight.X - saved.BottomLeft.X, 55000, 56000);
        Assert.InRange(saved.TopLeft.Y - saved.BottomLeft.Y, 44000, 45000);

        GeodeticCoordinate topLeft = new GeodeticCoordinate(186120000, -1800000);
        // Both overloads, one taking a coordinate and one taking two doubles in milliarcseconds,
        // must give the map's top-left grid point.
        Assert.Equal(saved.TopLeft, projection.ToGridReference(topLeft));
        Assert.Equal(saved.TopLeft, projection.ToGridReference(186120000.0, -1800000.0));
    }

    [Fact]
    public void LambertConicConformalMatchesWorkedExample()
    {
        // EPSG Guidance Note 7-2, Lambert Conic Conformal (2SP): NAD27 / Texas South Central on Clarke 1866.
        // False origin 27 50'N 99 00'W at 2,000,000 US survey feet east; standard parallels 28 23'N and 30 17'N.
        // The point 28 30'N 96 00'W lies at E 2,963,503.91 ftUS, N 254,759.80 ftUS: 903,277.80 m, 77,650.94 m.
        const double UsFoot = 1200.0 / 3937.0;
        // Minutes times 60000 milliarcseconds: 27°50' is 1,670 × 60,000 = 100,200,000.
        LambertConicConformal2 projection = new LambertConicConformal2(
            new GeodeticCoordinate((27 * 60 + 50) * 60000, -99 * MasPerDegree),
            new Latitude((28 * 60 + 23) * 60000), new Latitude((30 * 60 + 17) * 60000),
            new GridReference((int)Math.Round(2000000 * UsFoot), 0), Ellipsoid.Clark1866);
        // 28.5 × 3,600,000 = 102,600,000 exactly, so the cast loses nothing.
        GeodeticCoordinate point = new GeodeticCoordinate((int)(28.5 * MasPerDegree), -96 * MasPerDegree);

        GridReference grid = projection.ToGridReference(point);

        // The false easting is held to the metre: 609,601 for 609,601.22
        Assert.Equal(new GridReference(903278, 77651), grid);

        // Back again to within a metre (about 40 milliarcseconds)
        GeodeticCoordinate back = projection.ToLatLong(grid);
        Assert.InRange(back.Latitude.MilliarcSeconds - point.Latitude.MilliarcSeconds, -40, 40);
        Assert.InRange(back.Longitude.MilliarcSeconds - point.Longitude.MilliarcSeconds, -40, 40);
    }

    [Fact]
    public void GridReferenceSystemSaveAndLoad()
    {
        string path = Path.GetTempFileName();
        // Degrees go in and milliarcseconds come out: 51.5 × 3,600,000 = 185,400,000 and -0.125 ×
        // 3,600,000 = -450,000.
        new GridReferenceSystem(51.5, -0.125, 530000, 180000).Save(path);

        GridReferenceSystem loaded = GridReferenceSystem.FromFile(path);
        File.Delete(path);

        Assert.Equal(185400000, loaded.Origin.Latitude.MilliarcSeconds);
        Assert.Equal(-450000, loaded.Origin.Longitude.MilliarcSeconds);
        Assert.Equal(new GridReference(530000, 180000), loaded.FalseOrigin);
    }
}
