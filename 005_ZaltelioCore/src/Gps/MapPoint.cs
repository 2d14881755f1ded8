/*
 * Stores a location as whole milli-arc-seconds of latitude and longitude; degrees are derived by
 * dividing by 3,600,000. FromDegrees truncates toward zero when converting. The point (0, 0)
 * doubles as the invalid marker, so Valid is false only there.
 */
namespace Zaltelio.Core.Gps
{
  public class MapPoint
  {
    private const double KMilliArcSecondsPerDegree = 3600000.0;    

    public int LongitudeMilliArcSeconds
    {
      get
      {
        return iLongitudeMilliArcSeconds;
      }
    }

    public int LatitudeMilliArcSeconds
    {
      get
      {
        return iLatitudeMilliArcSeconds;
      }
    }

    public double LongitudeDegrees
    {
      get
      {
        // Example: 18,000,000 divided by 3,600,000 gives 5.0 degrees.
        return iLongitudeMilliArcSeconds / KMilliArcSecondsPerDegree;
      }
    }

    public double LatitudeDegrees
    {
      get
      {
        return iLatitudeMilliArcSeconds / KMilliArcSecondsPerDegree;
      }
    }

    public bool Valid
    {
      get
      {
        if (0 != iLatitudeMilliArcSeconds || 0 != iLongitudeMilliArcSeconds)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    public MapPoint(int aLatitudeMilliArcSeconds, int aLongitudeMilliArcSeconds)
    {
      iLatitudeMilliArcSeconds = aLatitudeMilliArcSeconds;
      iLongitudeMilliArcSeconds = aLongitudeMilliArcSeconds;
    }

    public static MapPoint FromDegrees(double aLatitudeDegrees, double aLongitudeDegrees)
    {
      // The casts truncate; for example, 51.5000003 degrees becomes 185,400,001, dropping the
      // fraction.
      return new MapPoint(
        (int)(aLatitudeDegrees * KMilliArcSecondsPerDegree), 
        (int)(aLongitudeDegrees * KMilliArcSecondsPerDegree));
    }

    /// <summary>
    /// True if both points are the same location.
    /// </summary>
    public bool IdenticalTo(MapPoint aOther)
    {
      // Compares exact integer values, with no tolerance.
      return iLatitudeMilliArcSeconds == aOther.iLatitudeMilliArcSeconds && iLongitudeMilliArcSeconds == aOther.iLongitudeMilliArcSeconds;
    }

    /// <summary>
    /// Used to repesent an invalid location.
    /// Much quicker and tidier to use this rather than literally calling new MapPoint(0,0)
    /// </summary>
    public static readonly MapPoint Invalid = new MapPoint(0, 0);

    private int iLongitudeMilliArcSeconds;
    private int iLatitudeMilliArcSeconds;
  }
}
