using System.Collections.Concurrent;
using Zaltelio.Core.Gps;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Taxi.AutoPlotting;
using Zaltelio.Taxi.Data.Database;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.ZoneLocating;
using Xunit;

namespace Zaltelio.Tests
{
    // The parameters need Locale.Current (their groups are sorted by translated name).
    [Collection("Locale.Current")]
    public class TaxiDataTests
    {
        public TaxiDataTests()
        {
            TestAndroid.Start();
            if (Locale.Current == null)
            {
                Locale.Current = Locale.FromCountryCode(CountryCode.UK);
                Locale.Current.LoadTranslations(CountryCode.UK);
            }
            if (Configuration.Current == null)
            {
                Configuration.Current = new Configuration();
            }
        }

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

        // A user message as the base sends it: the 8-byte header (control 0x01 = ack wanted), the message id, the text.
        private static global::Comms.Packet UserMessage(byte aControl, string aText)
        {
            byte[] lText = Locale.Current.Encoding.GetBytes(aText);
            byte[] lBytes = new byte[9 + lText.Length];
            lBytes[5] = aControl;
            lBytes[8] = (byte)Globals.BaseToMobileMessage.UserMessage;
            lText.CopyTo(lBytes, 9);
            return new global::Comms.Packet(lBytes);
        }

        [Fact]
        public void TextAndUrgentMessagesAreStoredAndReadBackAfterARestart()
        {
            PersistentStorage.CreateDirectory();
            PersistentStorage.DeleteAll("IIJ");
            MessagesStorage lStorage = new MessagesStorage();

            foreach (global::Comms.Packet lPacket in new[] { UserMessage(0x00, "Call the office"), UserMessage(0x01, "Road closed at the bridge") })
            {
                MessageDataRow lMessage = MessageDataRow.ParseMessage(lPacket);
                lStorage.Add(lMessage.ToBytes());
            }

            MessageDataSource lLoaded = new MessagesStorage().Load();

            Assert.Equal(2, lLoaded.Count);
            MessageDataRow lLatest = (MessageDataRow)lLoaded[0];
            MessageDataRow lFirst = (MessageDataRow)lLoaded[1];
            Assert.Equal("Road closed at the bridge", lLatest.Message);
            Assert.Equal(MessageDataRow.MessageType.Urgent, lLatest.Type);
            Assert.Equal("Call the office", lFirst.Message);
            Assert.Equal(MessageDataRow.MessageType.Normal, lFirst.Type);
        }

        private static AutoPlotPosition At(double aLatitude)
        {
            return new AutoPlotPosition(AutoPlotPosition.FixType.Fix3D, DateTime.UtcNow, true,
                (int)(aLatitude * 3600000), 0, 0, 0, 1, 0);
        }

        [Fact]
        public void DistanceTriggerFiresOnceThePositionMovesTheRefreshDistance()
        {
            // The default refresh distance is 10 km; 0.05 degrees of latitude is about 5.6 km
            AutoPlotDistanceTrigger lTrigger = new AutoPlotDistanceTrigger();

            Assert.True(lTrigger.Check(At(51.0), true));     // the first valid position
            Assert.False(lTrigger.Check(At(51.05), true));
            Assert.False(lTrigger.Check(At(51.2), false));   // no valid GPS
            Assert.True(lTrigger.Check(At(51.1), true));     // 11 km from the last plot
            Assert.False(lTrigger.Check(At(51.15), true));   // measured from the new one
        }
    }
}
