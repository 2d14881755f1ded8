using System.Collections.Concurrent;
using Zaltelio.Taxi.Data.ZoneLocating;
using Xunit;

namespace Zaltelio.Tests
{
    public class TaxiDataTests
    {
        // Two square zones side by side, as the base's zone point updates build them (milliarcseconds).
        private static ZonePolygons TwoZones()
        {
            ZonePolygons lPolygons = new ZonePolygons();
            short[] lZones = { 5, 6 };
            for (int z = 0; z < 2; z++)
            {
                int lLeft = 1000 + z * 1000;
                lPolygons.Update(lZones[z], 0, 1000, lLeft, 0);
                lPolygons.Update(lZones[z], 1, 1000, lLeft + 1000, 0);
                lPolygons.Update(lZones[z], 2, 2000, lLeft + 1000, 0);
                lPolygons.Update(lZones[z], 3, 2000, lLeft, 0);
                // A point marked "ignore" leaves the polygon alone
                lPolygons.Update(lZones[z], 4, 9000, 9000, 255);
            }
            return lPolygons;
        }

        [Fact]
        public void ZoneLocatorReportsTheZoneThePositionMovesInto()
        {
            BlockingCollection<short> lChanges = new BlockingCollection<short>();
            ZoneLocator lLocator = new ZoneLocator(TwoZones());
            lLocator.ZoneChanged += aZone => lChanges.Add(aZone);
            try
            {
                lLocator.UpdatePosition(1500, 1500);
                Assert.True(lChanges.TryTake(out short lZone, 5000));
                Assert.Equal(5, lZone);

                lLocator.UpdatePosition(1500, 2500);
                Assert.True(lChanges.TryTake(out lZone, 5000));
                Assert.Equal(6, lZone);
                Assert.Equal(6, lLocator.CurrentZoneNumber);
            }
            finally
            {
                lLocator.Stop = true;
            }
        }

        [Theory]
        [InlineData(1500, 1500, 5)]
        [InlineData(1999, 2999, 6)]
        [InlineData(2500, 1500, 0)]    // north of both
        [InlineData(0, 0, 0)]          // no GPS position
        public void ZoneContainingAPoint(int aLatitude, int aLongitude, short aZone)
        {
            ZoneLocator lLocator = new ZoneLocator(TwoZones());
            lLocator.Stop = true;

            Assert.Equal(aZone, lLocator.GetZoneContainingPoint(aLatitude, aLongitude));
        }
    }
}
