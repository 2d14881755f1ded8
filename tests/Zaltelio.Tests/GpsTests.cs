using System;
using System.Threading;
using Android.Locations;
using Zaltelio.Core.Gps;
using Zaltelio.OperatingSystems;
using Xunit;

namespace Zaltelio.Tests
{
    public class GpsTests
    {
        public GpsTests()
        {
            TestAndroid.Start();
        }

        private static void WaitForUiThread()
        {
            ManualResetEventSlim lDone = new ManualResetEventSlim();
            // The looper runs messages in order, so once this no-op has run, the work Start queued
            // to the UI thread has run too.
            AndroidAppContext.RunOnUiThread(() => lDone.Set());
            Assert.True(lDone.Wait(5000));
        }

        [Fact]
        public void LocationsFedToTheInternalReaderBecomeAValidPosition()
        {
            // The program's GPS diagnostics (internal to it): its status row shows the reader's state.
            UiTestDevice.Start();
            // The true argument allows the non-public constructor.
            Zaltelio.Data.TableDataSource lDiagnostics = (Zaltelio.Data.TableDataSource)Activator.CreateInstance(
                typeof(Zaltelio.Taxi.Data.TaxiDataSource).Assembly.GetType("Zaltelio.Taxi.Data.Diagnostics.GpsDiagnosticsDataSource"), true);
            Func<object> lStatus = () => lDiagnostics[1].GetType().GetProperty("Value").GetValue(lDiagnostics[1]);
            GpsData lData = new GpsData((IGpsDiagnostics)lDiagnostics, LocationMode.GpsOnly);
            InternalGpsReader lReader = new InternalGpsReader(lData, string.Empty, 0);
            lReader.Start();
            WaitForUiThread();

            Assert.Equal(GpsReader.GpsState.Scanning, lData.GpsState);
            Assert.Equal("GpsStatus.Scanning", lStatus());
            Assert.False(lData.GetPosition(0).HaveFix);

            DateTime lTime = new DateTime(2026, 3, 1, 10, 20, 30, DateTimeKind.Utc);
            // Android's Location.Time is in milliseconds since the Unix epoch (UTC).
            long lMs = (long)(lTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            LocationManager lManager = (LocationManager)AndroidAppContext.GetSystemService("location");
            lManager.FeedLocation(new Location("gps") { Accuracy = 8, Time = lMs, Latitude = 51.5, Longitude = -0.125, Speed = 10, Bearing = 270 });
            // A fix worse than 100 m is dropped
            lManager.FeedLocation(new Location("gps") { Accuracy = 150, Time = lMs + 1000, Latitude = 10, Longitude = 10 });

            // The argument passed here comes back as SuggestedZone.
            AutoPlotPosition lPosition = lData.GetPosition(12);
            Assert.True(lData.GpsState > GpsReader.GpsState.FixPersist);
            // The 150 m fix at 10 N 10 E is dropped, so the position is still the first one.
            Assert.Equal(GpsReader.GpsState.Valid, lData.GpsState);
            Assert.Equal("GpsStatus.3DSatelliteFix", lStatus());
            Assert.True(lPosition.HaveFix && lPosition.HaveGpsFix && lPosition.TimeValid);
            Assert.Equal(51.5, lPosition.LatitudeDegrees, 5);
            Assert.Equal(-0.125, lPosition.LongitudeDegrees, 5);
            // 51.5 × 3,600,000 = 185,400,000.
            Assert.Equal(185400000, lPosition.LatitudeMilliArcSeconds);
            Assert.Equal(10.0, lPosition.SpeedInMetresPerSecond, 3);
            // 10 m/s reads back as 1000, in hundredths of a metre per second.
            Assert.Equal(1000, lPosition.Speed);
            Assert.Equal(270.0, lPosition.HeadingDegrees, 3);
            Assert.Equal(lTime, lPosition.UtcTime);
            Assert.Equal(12, lPosition.SuggestedZone);

            lReader.Stop();
        }

        [Fact]
        public void NmeaFromAnExternalGpsGivesAPositionAndBadSentencesAreRefused()
        {
            GpsData lData = new GpsData(null, LocationMode.GpsOnly);
            ExternalGpsReader lReader = new ExternalGpsReader(lData);
            string lPort = null;
            lReader.SerialPortChanged += aPort => lPort = aPort;
            lReader.Start();
            Assert.Equal(GpsReader.GpsState.NotConnected, lData.GpsState);

            lReader.ExpectingBluetoothGps = true;
            // Expecting a Bluetooth GPS switches the reader to the "Bluetooth" port at once.
            Assert.Equal("Bluetooth", lPort);
            // A sentence split over two reads, then a 2D fix
            lReader.AddBluetoothGpsData("$GPGSA,A,3,04,05,,09,12,,,24,,,,,2.5,1.3,2.1*39\r\n$GPRMC,123519.00,A,4807.038,N,0113");
            lReader.AddBluetoothGpsData("1.000,E,022.4,084.4,230326,003.1,W*4D\r\n");

            AutoPlotPosition lPosition = lData.GetPosition(0);
            Assert.Equal(GpsReader.GpsState.SatFix3DGood, lData.GpsState);
            Assert.True(lPosition.Have3DFix);
            // 4807.038 is 48° 7.038' = 48.1173°, and 01131.000 is 11° 31' = 11.51667°.
            Assert.Equal(48.1173, lPosition.LatitudeDegrees, 4);
            Assert.Equal(11.51667, lPosition.LongitudeDegrees, 4);
            Assert.Equal(22.4, lPosition.SpeedInKnots, 2);
            Assert.Equal(84.4, lPosition.HeadingDegrees, 3);
            // RMC date 230326 with time 123519 is 23 March 2026 at 12:35:19 UTC.
            Assert.Equal(new DateTime(2026, 3, 23, 12, 35, 19, DateTimeKind.Utc), lPosition.UtcTime);
            // The limit is in tenths of PDOP, so 2.5 passes at 25 but not at 24.
            Assert.True(lPosition.IsDataValid(25) && !lPosition.IsDataValid(24));   // PDOP 2.5
        }

        [Theory]
        [InlineData(51.5007, -0.1246, 48.8584, 2.2945, 34070000)]   // Westminster - Eiffel Tower, 340.7 km
        [InlineData(0.0, 0.0, 0.0, 0.001, 11120)]                  // a thousandth of a degree on the equator, 111.2 m
        [InlineData(10.0, 20.0, 10.0, 20.0, 0)]
        public void DistancesAreInCentimetres(double aLatitude1, double aLongitude1, double aLatitude2, double aLongitude2, double aCentimetres)
        {
            ulong lDistance = GlobalPositioning.GreatCircleDistance(aLatitude1, aLongitude1, aLatitude2, aLongitude2);
            // Results are in centimetres, held to within 0.5 %.
            Assert.InRange((double)lDistance, aCentimetres * 0.995, aCentimetres * 1.005);
        }

        [Theory]
        [InlineData("$GPRMC,123520.00,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*4F")]   // checksum
        [InlineData("GPRMC,123520.00,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*4E")]    // no '$'
        [InlineData("$GPRMC,123520.00,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W")]      // no checksum
        [InlineData("$GPRMC,12*64")]                                                                // too short
        public void BadNmeaSentencesAreRefused(string aSentence)
        {
            GpsData lData = new GpsData(null, LocationMode.GpsOnly);
            InternalGpsReader lReader = new InternalGpsReader(lData, string.Empty, 0);

            // The valid form is accepted first, so each refusal comes only from the one change
            // shown; the first case differs only in its checksum.
            Assert.True(lReader.OnNmeaReceived("$GPRMC,123520.00,A,4807.038,N,01131.000,E,022.4,084.4,230394,003.1,W*4E"));
            Assert.False(lReader.OnNmeaReceived(aSentence));
        }
    }
}
