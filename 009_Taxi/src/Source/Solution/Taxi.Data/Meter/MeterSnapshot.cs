/*
 * Immutable set of meter readings and flags captured together. Every field is readonly and set
 * once in the constructor, with distance held in tenths.
 */
namespace Zaltelio.Taxi.Data.Meter
{
  public class MeterSnapshot
  {
    public readonly uint Fare;
    public readonly uint Extras;
    public readonly uint DistanceTenths;
    public readonly bool Hired;
    public readonly bool Stopped;
    public readonly bool FareAvailable;

    public MeterSnapshot(uint aFare, uint aExtras, uint aDistanceTenths,
      bool aHired, bool aStopped, bool aFareAvailable)
    {
      Fare = aFare;
      Extras = aExtras;
      DistanceTenths = aDistanceTenths;
      Hired = aHired;
      Stopped = aStopped;
      FareAvailable = aFareAvailable;
    }
  }
}
