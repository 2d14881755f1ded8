/*
 * Pairs a geodetic origin with a false-origin grid reference and stores them as a key=value text
 * file. Save writes four lines: origin latitude, origin longitude, false easting and false
 * northing. FromFile gathers every line into a dictionary, then reads the origin as degrees and
 * the false origin as integers to rebuild the system.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Zaltelio.Geographic
{
    /// <summary>
    /// Describes a transformation between a false origin and a real origin.
    /// The false origin consists of a eastings/northings grid reference, and the
    /// real origin is specified in geodetic coordinates.
    ///
    /// A grid reference system can also be described by a text file.
    /// </summary>
    public class GridReferenceSystem
    {
        public readonly GeodeticCoordinate Origin;
        public readonly GridReference FalseOrigin;

        public GridReferenceSystem(GeodeticCoordinate aOrigin, GridReference aFalseOrigin)
        {
            Origin = aOrigin;
            FalseOrigin = aFalseOrigin;
        }

        public GridReferenceSystem(double aOriginLatInDegrees, double aOriginLonInDegrees,
                                   int aFalseEasting, int aFalseNorthing)
            : this(GeodeticCoordinate.FromDegrees(aOriginLatInDegrees, aOriginLonInDegrees),
                   new GridReference(aFalseEasting, aFalseNorthing)) {}


        public void Save(string aFilename)
        {
            using (StreamWriter writer = new StreamWriter(aFilename))
            {
                Save(writer, KeyOriginLatitude, Origin.Latitude);
                Save(writer, KeyOriginLongitude, Origin.Longitude);
                Save(writer, KeyFalseEasting, FalseOrigin.X);
                Save(writer, keyFalseNorthing, FalseOrigin.Y);
            }
        }

        /// <summary>
        /// The value is written through its ToString. A Latitude therefore appears in degrees with
        /// five decimals, for example OriginLatitude=51.50000, so reloading keeps latitude only to
        /// that precision.
        /// </summary>
        private void Save(StreamWriter aWriter, string aKey, object aValue)
        {
            aWriter.WriteLine("{0}={1}", aKey, aValue);
        }

        public static GridReferenceSystem FromFile(string aFilename)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            using (StreamReader reader = new StreamReader(aFilename))
            {
                string textLine;
                while ((textLine = reader.ReadLine()) != null)
                {
                    // key=value
                    string[] arr = textLine.Split('=');
                    // A line must split into exactly two parts. A blank line or a value that
                    // contains '=' fails this assertion.
                    Trace.Assert(arr.Length == 2, "Invalid grid reference data");

                    string key = arr[0].Trim();
                    string value = arr[1].Trim();

                    // Keys and values are trimmed, so spaces around '=' are allowed; a repeated
                    // key keeps its last value.
                    keyValues[key] = value;
                }
            }

            // A missing key throws KeyNotFoundException. Parsing uses the current culture, the
            // same culture Save used for formatting.
            double originLat = double.Parse(keyValues[KeyOriginLatitude]);
            double originLon = double.Parse(keyValues[KeyOriginLongitude]);
            int falseEasting = int.Parse(keyValues[KeyFalseEasting]);
            int falseNorthing = int.Parse(keyValues[keyFalseNorthing]);

            return new GridReferenceSystem(originLat, originLon, falseEasting, falseNorthing);
        }


        private const string KeyFalseEasting = "FalseEasting";
        private const string keyFalseNorthing = "FalseNorthing";
        private const string KeyOriginLatitude = "OriginLatitude";
        private const string KeyOriginLongitude = "OriginLongitude";
    }
}
