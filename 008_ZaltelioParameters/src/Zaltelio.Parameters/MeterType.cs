/*
 * Byte enum of meter kinds. The first block numbers them from 0 to 21, skipping 17 and 19. A later
 * block of names reuses those values, so one number can carry two names.
 */
namespace Zaltelio.Parameters
{
  public enum MeterType : byte
  {
    Default     = 0,
    F1          = 1,
    Gps         = 2,
    Pulse       = 3,
    Novax       = 4,
    Epsilon     = 5,
    NovaxStoredEvents = 6,
    EpsilonDisplay = 7,
    DefaultWithGpsDist = 8,
    Elektronica505K    = 9,
    Nitax57             = 10,
    Microtax06          = 11,
    GpsPrivateHire      = 12,
    GpsAndDefault       = 13,
    MiniTax             = 14,
    MiniTaxAlternate    = 15,
    Taxitronic          = 16,
    GpsFareCalculator   = 18,
    Nitax57Heartbeat   = 20,
    F1MdtExtras		=21,
    // The names TaxiDataSource.CreateExternalMeter gives these meters
    GenericOrP50Taxit      = Default,
    /// <summary>
    /// This is the only new number among the later names, and 19 stays unnamed. Enum.ToString on an
    /// aliased value may return either name.
    /// </summary>
    GenericOrP50String     = 17,
    F1WM3                  = F1MdtExtras,
    PrestrictEpsilonTaxit  = Epsilon,
    PrestrictEpsilonString = EpsilonDisplay,
    NovaxDdsTaxit          = Novax,
    NovaxDdsString         = NovaxStoredEvents,
    GenericWithGps         = DefaultWithGpsDist,
    NitaxTaxit             = Nitax57,
    NitaxM3                = Nitax57Heartbeat,
    MicrotaxMeter          = Microtax06,
    MiniTaxTaxit           = MiniTax,
    MiniTaxString          = MiniTaxAlternate,
    TaxitronicDiamond      = Taxitronic,
    NoMeter     = 100
  }
}
