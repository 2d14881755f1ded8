using System.Text;
using Xunit;
using Zaltelio.Taxi.Data.CreditCard;
using Zaltelio.Taxi.Data.CreditCard.Messages;
using Zaltelio.Taxi.Data.Database;
using Zaltelio.Taxi.Data.PulseCalibration;
using Zaltelio.Taxi.Data.Meter;

namespace Zaltelio.Tests;

// The meter side's messages to and from the base (009).
[Collection("Locale.Current")]
public class MeterTests
{
    public MeterTests() => CommsTestHost.Init();

    [Fact]
    public void FareFromTheMeterGoesToBaseAsTheFareMessage()
    {
        // Fare 7.56 with 1.00 extras over 1.2 km, docket 00000: the fare without the extras, and (UK) the distance in tenths of a mile.
        var command = new ExternalMeterCommand(true);
        command.Fare.SetFare(756);
        command.Fare.SetExtras(100);
        command.Fare.SetDistance(12);

        byte[] message = command.ToFareMessage();

        Assert.Equal("656\0\0" + "7\0\0\0" + "0\0\0\0" + "00000" + "100\0\0", Encoding.ASCII.GetString(message));
        // A value too long for its field goes as 0xFF and its low bytes.
        Assert.Equal(new byte[] { 0xFF, 0xA0, 0x86, 0x01, 0x00 }, ExternalMeterCommand.BuildFareMessage(100000, 0, 0, 0, new byte[5], null)[..5]);
    }

    [Fact]
    public void CreditCardReplyFromBaseIsShownToTheDriver()
    {
        // Date and time, then (complete) the reference and the amount, or (failed) the base's text.
        byte[] time = { 10, 12, 26, 19, 5, 0 };
        var complete = new CCMessageComplete(new BinaryReader(new MemoryStream(time.Concat(BitConverter.GetBytes(4711)).Concat(BitConverter.GetBytes(1250)).ToArray())));
        var failed = new CCMessageFailed(new BinaryReader(new MemoryStream(time.Concat("Declined\0\0"u8.ToArray()).ToArray())));

        Assert.Equal("10/12/26 19:05:00", complete.GetTimeString());
        Assert.Contains(": 4711", complete.ToString());
        Assert.Contains("12.50", complete.ToString());
        Assert.Equal("10/12/26 19:05:00\nDeclined", failed.ToString());
    }

    [Fact]
    public void CardTypedInGoesToBaseAsCardAndMoneyMessages()
    {
        var card = new CreditCardDataSource { SwipeDataType = CreditCardDataSource.SwipeType.ManualCredit };
        card.CardNumber = "4111111111111111";
        card.ExpiryDate = "1226";
        card[card.Count - 1].Value = "1250";

        // Sub id "manual", connection 1, then the track 2 data made from the card, encrypted.
        byte[] info = card.BuildCardInformationMessage("");
        byte[] track = info[2..];
        global::Comms.Encryption.Encrypt(track);
        Assert.Equal((0x10, 1, ";4111111111111111=2612101??"), (info[0], info[1], Encoding.ASCII.GetString(track)));
        // The amount follows on the same connection.
        Assert.Equal(new byte[] { 0x02, 1, 0xE2, 0x04, 0, 0 }, card.BuildMoneyMessage());
        Assert.Equal("4111********1111", CreditCardDataSource.MakeCardNumberPrivate(card.CardNumber));
    }

    class Pulses : Zaltelio.Devices.Pulse.PulseHandler
    {
        public ulong Counted = 1000;
        public override ulong Count() => Counted;
    }

    [Fact]
    public void PulsesAreCountedForCalibrationAndItIsKeptForItsCradle()
    {
        // The calibration screen's recorder counts from its start until it is stopped.
        var pulses = new Pulses();
        var device = Zaltelio.Devices.Device.Current.Pulse;
        Zaltelio.Devices.Device.Current.Pulse = pulses;
        try
        {
            var recorder = new PulseRecorder();
            recorder.Reset();
            recorder.Start();
            pulses.Counted = 3500;
            Assert.True(recorder.Record());
            recorder.Stop();
            pulses.Counted = 4000;
            Assert.False(recorder.Record());
            Assert.Equal(2500ul, recorder.PulseCount);
        }
        finally { Zaltelio.Devices.Device.Current.Pulse = device; }

        var storage = new PulseCalibrationStorage();
        Assert.True(storage.Save(2.5, 77));
        Assert.True(storage.Save(3.25, 78));

        Assert.Equal((2.5, 3.25, -1.0), (new PulseCalibrationStorage().Load(77), storage.Load(78), storage.Load(79)));
        byte[] data = PulseEncryption.Encrypt(77, 2.5);
        data[9] ^= 1;
        Assert.Equal(-1.0, PulseEncryption.Decrypt(data));
    }
}
