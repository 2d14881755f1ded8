/*
 * Defines a per-zone detail record of four byte counters and a flags enum naming which zone
 * figures changed.
 */
using System;
using Zaltelio.Data;
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Data.Zones
{
    public struct ZoneDataDetailPage
    {
        public byte Active;
        public byte Advanced1;
        public byte Advanced2;
        public byte Vehicles;
    }

    /// <summary>
    /// The values are distinct bits and can be combined, for example Cars | Jobs equals 3.
    /// </summary>
    [Flags]
    public enum ZoneUpdateType
    {
        None = 0,
        Cars = 1 << 0,
        Jobs = 1 << 1,
        Advanced1 = 1 << 2,
        Advanced2 = 1 << 3,
    }
}
