namespace Zaltelio.Core.Gps
{
	using System;
	using System.Collections.Generic;

    /// <summary>
    /// Classes that implement this can display information about the GPS.
    /// </summary>
    public interface IGpsDiagnostics
    {
		/// <summary>
		/// Overloads resolve by argument type, so each kind of reading has its own entry point.
		/// </summary>
		void Update(GpsReader.GpsState aGpsState);
		void Update(Double aDop);
		void Update(List<SatelliteInfo> aActiveSatellites);
    }
}
