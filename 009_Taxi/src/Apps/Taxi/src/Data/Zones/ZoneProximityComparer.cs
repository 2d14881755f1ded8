/*
 * Orders zone rows by how near their polygon vertices are to the vehicle. InitPoints loads every
 * vertex once and merges vertices shared by several zones. InitCompare measures each vertex from
 * the current GPS fix and sorts the vertices nearest first. Compare then ranks each zone by the
 * position of its nearest vertex in that list, with the suggested current zone ahead of all others
 * and zone number breaking ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Data;
using Zaltelio.Taxi.Data.Zones;

using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Data.Zones
{
  public class ZoneProximityComparer : IComparer<TableDataRow>
  {    
    private class PointInfo
    {
      public double iLatitude;
      public double iLongitude;
      public double iDistance;

      private List<short> iZones = new List<short>();

      public void AddZone(short aZone)
      {
        iZones.Add(aZone);
      }

      public bool IsInZone(short aZone)
      {
        return iZones.Contains(aZone);
      }
    }

    private List<PointInfo> iPointList = new List<PointInfo>();
    private double iLongitudeScaleFactor = 1.0;
    private short iCurrentZone;
    /// <summary>
    /// Set on the first fix and never cleared, so later calls without a fix reuse the last vertex
    /// order. Before any fix, Compare orders by zone number alone.
    /// </summary>
    private bool iGpsValid;
    private bool iSortAscending = true;

    public void InitPoints(ZonePolygons aZonePolygons)
    {
      iPointList.Clear();

      double lat; double lon;
      foreach(ZonePolygon zone in aZonePolygons)
      {
        foreach (ZonePoint point in zone)
        {
          // Polygon points store latitude in Y and longitude in X, both in milliarcseconds.
          lat = GlobalPositioning.MilliArcSecondsToDegrees(point.Y);
          lon = GlobalPositioning.MilliArcSecondsToDegrees(point.X);
          AddPoint(zone.ZoneNumber, lat, lon);
        }
      }
    }

    public void InitCompare(bool aSortAscending, AutoPlotPosition aPosition)
    {
      iSortAscending = aSortAscending;
      iCurrentZone = aPosition.SuggestedZone;

      if(aPosition.HaveFix)
      {
        double gpsLatitude = aPosition.LatitudeDegrees;
        double gpsLongitude = aPosition.LongitudeDegrees;

        // Ratio of one degree of longitude to one degree of latitude at the fix. Near latitude 60
        // it is about 0.5, so longitude differences are halved before Pythagoras.
        double unitsOfLatitude = GlobalPositioning.GreatCircleDistance(gpsLatitude, gpsLongitude, gpsLatitude + 1.0, gpsLongitude);
        double unitsOfLongitude = GlobalPositioning.GreatCircleDistance(gpsLatitude, gpsLongitude, gpsLatitude, gpsLongitude + 1.0);

        iLongitudeScaleFactor = unitsOfLongitude/unitsOfLatitude;
 
        SortPoints(gpsLatitude, gpsLongitude);

        iGpsValid = true;
      }
    }

    public int Compare(TableDataRow aRow1, TableDataRow aRow2)
    {
      short zoneNum1 = (aRow1 as ZoneDataRow).Number;
      short zoneNum2 = (aRow2 as ZoneDataRow).Number;

      int sortValue = 0;

      if (iGpsValid)
      {
        // Both indexes lie between 0 and int.MaxValue, so their difference cannot overflow.
        sortValue = ZoneIndex(zoneNum1) - ZoneIndex(zoneNum2);
      }

      if(sortValue == 0)
      {
        sortValue = zoneNum1 - zoneNum2;
      }

      if (!iSortAscending)
        sortValue = -sortValue;

      return sortValue;
    }

    private static int CompareDistance(PointInfo x, PointInfo y)
    {
      return x.iDistance.CompareTo(y.iDistance);
    }

    private void AddPoint(short aZone, double aLatitude, double aLongitude)
    {
      foreach(PointInfo point in iPointList)
      {
        // An exact coordinate match merges a vertex shared by neighbouring zones into one entry
        // that lists each of them.
        if(point.iLatitude == aLatitude && point.iLongitude == aLongitude)
        {
          point.AddZone(aZone);
          return;
        }
      }

      PointInfo newPoint = new PointInfo();
      newPoint.iLatitude = aLatitude;
      newPoint.iLongitude = aLongitude;
      newPoint.AddZone(aZone);
      iPointList.Add(newPoint);
    }

    private void SortPoints(double aLatitude, double aLongitude)
    {
      foreach(PointInfo point in iPointList)
      {
        point.iDistance = ApproximateGreatCircleDistance(aLatitude, aLongitude, point.iLatitude, point.iLongitude);
      }

      iPointList.Sort(CompareDistance);
    }

    /// <summary>
    /// Returns 0 for the suggested current zone; otherwise 1 plus the index of the zone's nearest
    /// vertex. A zone with no vertices gets int.MaxValue and sorts last when ascending.
    /// </summary>
    private int ZoneIndex(short aZone)
    {
      if (aZone == iCurrentZone)
      {
        return 0;
      }

      int count = iPointList.Count;
      PointInfo point;
      for (int loop = 0; loop < count; loop++)
      {
        point = iPointList[loop];
        if(point.IsInZone(aZone))
        {
          return loop + 1;
        }
      }

      return int.MaxValue;
    }

    private double ApproximateGreatCircleDistance(double aLatitude1, double aLongitude1, double aLatitude2, double aLongitude2)
    {
      // (use Pythagoras' theorem instead of the asinh version)
      double xDist = (aLongitude1 - aLongitude2) * iLongitudeScaleFactor;
      // The result is in degrees of latitude and is used only to order vertices.
      double yDist = (aLatitude1 - aLatitude2);

      return Math.Sqrt(xDist*xDist + yDist*yDist);
    }
  }
}
