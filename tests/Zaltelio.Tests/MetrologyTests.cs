/*
 * Drives the metrology library through a temporary data directory and a fake client that keeps the
 * cradle in memory and reports cradle id 42. Tariff timetables and tariffs are built as raw bytes
 * and fed to MeterLogic, while distance comes from a speedometer whose only input is Drive. The
 * tests then check the fares charged, the signed totals on disk, how a hire is rebuilt from the
 * journey log, and how a signed calibration is verified against the cradle id. The constructor
 * initialises MetrologyLib before each test, and Dispose removes the whole directory.
 */
using System.Text;
using Xunit;
using Zaltelio.Metrology;
using Zaltelio.Metrology.Calibration;
using Zaltelio.Metrology.Logic;
using Zaltelio.Metrology.SpeedDistance;
using Zaltelio.Metrology.Storage;
using Zaltelio.Metrology.Tariffs;
using Method = Zaltelio.Metrology.Tariffs.TariffTimetable.ChargingMethods;

namespace Zaltelio.Tests;

public class MetrologyTests : IDisposable
{
    class Client : IMetrologyClient
    {
        public byte[] Cradle;
        /// <summary>
        /// Must equal the 42 appended to the calibration record before it is signed, or WriteCradle
        /// cannot verify that record.
        /// </summary>
        public ulong GetCradleId() => 42;
        public byte[] ReadCradleData() => Cradle;
        /// <summary>
        /// Keeps what was written, so a later ReadCradleData returns the calibration that
        /// WriteCradle accepted.
        /// </summary>
        public bool WriteCradleData(byte[] aData) { Cradle = aData; return true; }
        public byte[] GetHeadId() => new byte[] { 1, 2, 3, 4 };
        public void StartPulseCount() { }
        public ulong GetPulseCount() => 0;
        public GpsSample GetGpsSample() => null;
        public void SetVehicleMoving(bool aMoving) { }
        public bool OnMeterDisplayChanged(MeterChangeFlags aFlags) => true;
        public void OnTotalsChanged(TotalsItem aItem, ITotals aShiftTotals, ITotals aTotals) { }
        public void Log(string aMessage) { }
    }

    // Distance reaches the meter through the speedometer's event, as from the pulses or the GPS.
    class Road : Speedometer
    {
        public void Drive(ulong aCentimetres, double aSpeed) { iSpeed = aSpeed; TravelledDistance(aCentimetres); }
        /// <summary>
        /// Left empty so nothing but Drive sets the speed or adds distance.
        /// </summary>
        protected override void CalculateSpeedAndDistance() { }
    }

    /// <summary>
    /// Each test instance gets its own new directory, so totals and logs from one test never reach
    /// another.
    /// </summary>
    readonly string iRoot = Directory.CreateTempSubdirectory("metrology").FullName;
    readonly Client iClient = new Client();

    public MetrologyTests() => MetrologyLib.Initialise(iRoot, iClient, null);
    public void Dispose() => Directory.Delete(iRoot, true);

    // Timetable of class 1, WELMEC compliant: tariff 1 ("T1") all week.
    static byte[] TimetableData(Method aMethod)
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        // The charging method is shifted into bits 4 and up of the flags word, and 0x8000 is ORed
        // in above it.
        w.Write((byte)1); w.Write((byte)0); w.Write((ushort)(0x8000 | (int)aMethod << 4)); w.Write((ushort)0);
        w.Write((byte)1); w.Write((byte)0); w.Write((byte)1);
        w.Write((ushort)0); w.Write((byte)1);
        w.Write((byte)1); w.Write("T1\0"u8); w.Write((byte)0);
        return s.ToArray();
    }

    // Tariff 1, times in tenths: 2.50 for the first 10 m, then 0.20 per 10 m (or per second); waiting 0.05 per second.
    static byte[] TariffData()
    {
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write((byte)1); w.Write("T1\0"u8); w.Write((byte)2); w.Write((byte)64); w.Write((ushort)0);
        // The second band's limit of uint.MaxValue makes it run for the rest of the hire; the last
        // two bands are all zero.
        foreach (var (next, dist, cost) in new (uint, uint, ushort)[] { (1000, 1000, 250), (uint.MaxValue, 1000, 20), (0, 0, 0), (0, 0, 0) })
        {
            w.Write(next); w.Write(dist); w.Write((ushort)10); w.Write(cost); w.Write((ushort)10); w.Write((ushort)5);
        }
        return s.ToArray();
    }

    /// <summary>
    /// Every timetable is read with the current UTC time, so it starts in effect at once.
    /// </summary>
    MeterLogic Create(Method aMethod, byte[] aTimetable, Speedometer aSpeedometer) =>
        MeterLogic.Create(TariffTimetable.Create(1, new BinaryReader(new MemoryStream(aTimetable)), Encoding.ASCII, TariffTimetable.KInvalidTariffId, DateTime.UtcNow),
            new MeterConfig(false, false), iClient, aSpeedometer);

    // A hire of 30 m above the changeover speed (10 m/s).
    MeterLogic Hire(Method aMethod, Road aRoad)
    {
        MeterLogic logic = Create(aMethod, TimetableData(aMethod), aRoad);
        logic.Tariff = new Tariff(TariffData(), Encoding.ASCII);
        // The tariff has to be set before StartFare, and the 30 m is driven only after the fare
        // has started, so all of it is charged.
        logic.StartFare();
        aRoad.Drive(3000, 1500);
        return logic;
    }

    [Theory]
    [InlineData(Method.DistanceOnly, 310)]
    [InlineData(Method.DistanceAndTime, 315)]
    [InlineData(Method.DistanceOrWaitingTime, 330)]
    [InlineData(Method.TimeOnly, 270)]
    public void HireIsChargedAsTheTariffSays(Method aMethod, ulong aFare)
    {
        var road = new Road();
        MeterLogic logic = Hire(aMethod, road);
        // Speed falls to zero, so the next tick can find the vehicle waiting.
        road.Drive(0, 0);
        // Waits 1.5 s so that at least one whole second has passed before OnTick checks.
        Thread.Sleep(1500);     // one second standing
        logic.OnTick();
        Assert.True(logic.Waiting);
        logic.EndFare();
        Assert.Equal(aFare, logic.LastFare);
    }

    [Fact]
    public void TotalsAreSignedAndReadBack()
    {
        // This is the same hire as the DistanceOnly case, so the totals hold one fare of 310 and
        // 3000 of distance from Drive.
        Hire(Method.DistanceOnly, new Road()).EndFare();

        // Initialising again reloads the totals from disk instead of the copy in memory.
        MetrologyLib.Initialise(iRoot, iClient, null);
        ITotals totals = MetrologyLib.GetTotals(false);
        Assert.Equal((true, 1u, 310ul, 3000ul), (totals.Secure, totals.NumberOfHirings, totals.Fares, totals.HiredDistance));

        string file = Path.Combine(iRoot, "Meter", "Totals.dat");
        byte[] data = File.ReadAllBytes(file);
        // Flipping one bit in the stored file must make the loaded totals fail their signature
        // check.
        data[20] ^= 1;
        File.WriteAllBytes(file, data);
        MetrologyLib.Initialise(iRoot, iClient, null);
        Assert.False(MetrologyLib.GetTotals(false).Secure);
    }

    [Fact]
    public void JourneyLogRecoversTheHire()
    {
        var log = new JourneyLog(iRoot, true);
        log.SaveTimetable(1, TimetableData(Method.DistanceOrWaitingTime));
        log.SaveTariff(1, TariffData());
        log.Open(true);
        log.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Tariff, 0, (byte)1));
        log.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Distance, 0, 3000ul));
        log.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Waiting, 0, true));
        log.WriteEntry(new JourneyLogEntry(JourneyLogEntry.Tag.Charging, 2500, false));
        // The entries carry a tariff id, 3000 of distance, a waiting flag and, at time 2500,
        // charging turned off.
        log.Close(false);

        // After a restart the hire is rebuilt from the log, as MeterData.RecoverFromJourneyLog does.
        log = new JourneyLog(iRoot, true);
        MeterLogic logic = Create(Method.DistanceOrWaitingTime, log.LoadTimetable(1), new Road());
        Assert.True(log.Open(false));
        int time = 0;
        for (JourneyLogEntry entry; (entry = log.ReadEntry()) != null;)
        {
            if (entry.Type == JourneyLogEntry.Tag.Tariff)
            {
                logic.Tariff = new Tariff(log.LoadTariff(entry.Id), Encoding.ASCII);
                logic.StartFare();
                continue;
            }
            // Each entry's time passes through RecoverTime together with the time carried over
            // from the entry before, so any time-based charge builds up before that entry is
            // applied.
            time = logic.RecoverTime(time, entry.Time);
            if (entry.Type == JourneyLogEntry.Tag.Distance) logic.RecoverDistance(entry.Value);
            if (entry.Type == JourneyLogEntry.Tag.Waiting) logic.RecoverWaiting(entry.Flag);
            if (entry.Type == JourneyLogEntry.Tag.Charging) logic.SetCharging(entry.Flag);
        }
        log.Close(true);
        Assert.Equal((350ul, false), (logic.DisplayFare, logic.MeterCharging));
    }

    [Fact]
    public void CalibrationIsVerifiedAndAFalseOneRefused()
    {
        // The calibration agent signs the record with the cradle's id, with the key the metrology signs with.
        var sign = typeof(MetrologyLib).Assembly.GetType("Zaltelio.Metrology.Storage.Signature").GetMethod("Sign");
        byte[] record = new CalibrationData(false, "CAB 1", 7, 2.5, DateTime.UtcNow).ToBytes();
        // The signature covers the record followed by the 8-byte cradle id, so it is cut from the
        // signed output after those bytes, and the id itself is not stored in the cradle.
        byte[] signedWithId = (byte[])sign.Invoke(null, new object[] { record.Concat(BitConverter.GetBytes(42ul)).ToArray() });
        byte[] cradle = record.Concat(signedWithId.Skip(record.Length + 8)).ToArray();

        Assert.Equal(CalibrationError.None, MetrologyLib.WriteCradle(cradle));
        Assert.Equal(2.5, MetrologyLib.GetCalibration().CradleData.PulsesPerMetre);
        MetrologyLib.LogCalibration(DateTime.UtcNow, "Agent");
        Assert.Equal("Agent", MetrologyLib.GetLogEntries().Last().Info);

        // Changing one bit of the stored cradle makes the signature no longer match, so
        // WriteCradle refuses it.
        cradle[17] ^= 1;
        Assert.Equal(CalibrationError.BadSignature, MetrologyLib.WriteCradle(cradle));
    }
}
