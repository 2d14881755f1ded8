/*
 * Round-trips parameter data through the Configuration and DeviceSecurity types. The tests share
 * the "Locale.Current" collection, so they do not run in parallel with other tests that set that
 * global. The constructor starts the test Android host and installs the UK locale with its
 * translations only if none is set yet. One test copies every parameter of a configuration into a
 * fresh one as id and value strings. Another edits the user password through its numeric
 * formatting. The third writes device security to a stream, reads it back and installs it as
 * DeviceSecurity.Current to see its system settings override a vehicle parameter.
 */
using Xunit;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Printing;
using Zaltelio.Core.Text;
using Zaltelio.Devices;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;

namespace Zaltelio.Tests;

// The parameter groups are sorted by their translated names: Locale.Current.
[Collection("Locale.Current")]
public class ParametersTests
{
    public ParametersTests()
    {
        TestAndroid.Start();
        // Only set when missing, so a locale that another test in the collection installed stays
        // in place.
        if (Locale.Current == null)
        {
            Locale.Current = Locale.FromCountryCode(CountryCode.UK);
            Locale.Current.LoadTranslations(CountryCode.UK);
        }
    }

    [Fact]
    public void ConfigurationIsSavedAndLoadedBack()
    {
        var saved = new Configuration();
        saved.SetParameter((ushort)ParameterIds.Comm_RemoteHostAddress, "127.0.0.1");
        saved.SetParameter((ushort)ParameterIds.AckRetry_MessageRetries, "5");

        // Saved as the parameter file keeps it: each parameter's id and value.
        var values = new List<(ushort, string)>();
        // Walks groups and then their parameters by index, so values holds one entry per parameter
        // in group order; the count check below ties this to ParameterCount.
        for (int group = 0; group < saved.Count; group++)
            for (int i = 0; i < saved[group].Parameters.Count; i++)
                values.Add(((ushort)saved[group].Parameters[i].Id, saved[group].Parameters[i].GetValueString()));

        // A fresh Configuration starts from its own defaults, so the checks show that the strings
        // set here replace them.
        var loaded = new Configuration();
        foreach (var (id, value) in values)
            loaded.SetParameter(id, value);

        Assert.Equal(saved.ParameterCount(), values.Count);
        Assert.All(values, v => Assert.Equal(v.Item2, loaded.GetParameter(v.Item1).GetValueString()));
        // The typed properties show the strings were parsed, not just stored: "5" comes back as
        // the byte 5 on AckRetry.
        Assert.Equal(("127.0.0.1", (byte)5), (loaded.Comm.RemoteHostAddress, loaded.AckRetry.MessageRetries));
    }

    [Fact]
    public void ParameterIsEditedThroughItsTypeAndABadValueRefused()
    {
        var configuration = new Configuration();
        Parameter password = configuration.GetParameter((ushort)ParameterIds.Misc_UserPassword);
        NumericFormatting format = password.CreateNumericFormatting();

        // ValidateKeyPress takes the text so far and the new key: seven digits plus one more is
        // accepted, eight plus one is refused.
        Assert.True(format.ValidateKeyPress("1234567", "8"));
        Assert.False(format.ValidateKeyPress("12345678", "9"));     // more than its 8 digits
        // SetValueByString writes through to the typed Configuration property that the next
        // assertion reads.
        password.SetValueByString("12345678");
        Assert.Equal("12345678", configuration.Misc.UserPassword);
    }

    [Fact]
    public void DeviceSecurityIsReadFromWhatItWrites()
    {
        UiTestDevice.Start();
        // System settings from the base (version 8): vehicle parameters overridden, a Novax meter, roof light
        // reversed; no-GPS speed 55.0; a Woosim printer; locations from the network too.
        byte[] settings = { 8, 0x4C, (byte)MeterType.Novax, 55, 0x20, 0x00, 2, 1, 0 };
        // SystemSettings is filled by Read from the byte array rather than field by field, so
        // ToBytes can later be compared with the same array.
        var security = new DeviceSecurity { SystemId = 42, Country = CountryCode.Germany, WebApiHost = "127.0.0.1", WebApiPort = 8080, CloudAppMdtId = 7 };
        security.SystemSettings.Read(new BinaryReader(new MemoryStream(settings)));

        var stream = new MemoryStream();
        security.Write(new BinaryWriter(stream));
        // The second DeviceSecurity is built only from the written bytes, so every value asserted
        // below has passed through Write and the reading constructor.
        var read = new DeviceSecurity(new BinaryReader(new MemoryStream(stream.ToArray())));

        Assert.Equal((42, CountryCode.Germany, "127.0.0.1", 8080, 7), (read.SystemId, read.Country, read.WebApiHost, read.WebApiPort, read.CloudAppMdtId));
        SystemSettings s = read.SystemSettings;
        // The byte 55 comes back as 550, the 55.0 of the comment held in tenths.
        Assert.Equal((MeterType.Novax, 550, PrinterProtocol.Woosim, LocationMode.GpsAndNetwork), (s.MeterType, s.NoGpsSpeed, s.PrinterProtocol, s.LocationMode));
        Assert.Equal(settings, s.ToBytes());

        // The system settings take the place of the vehicle parameters.
        DeviceSecurity old = DeviceSecurity.Current;
        DeviceSecurity.Current = read;
        // The Configuration is created after the swap, so it is built while the read device
        // security is the current one.
        Assert.Equal(MeterRoofLightPolarity.ActiveLow, new Configuration().Meter.MeterRoofLightPolarity);
        DeviceSecurity.Current = old;
    }
}
