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
    NoMeter     = 100
  }
}
