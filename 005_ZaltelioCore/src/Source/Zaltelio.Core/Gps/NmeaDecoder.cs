/*
 * Turns NMEA 0183 sentences into updates of one GpsData. Decode checks the frame and checksum,
 * splits the body on commas and routes on the three letters after the talker, so RMC, GSA and GSV
 * are handled from any talker and other valid types are accepted unchanged. GSV sentences collect
 * satellites until a cycle completes, and the whole cycle then replaces the in-view list. Each GSA
 * selects from that list the satellites whose PRNs it names as active. The fix mode from the last
 * GSA decides whether an RMC fix is reported as 2D or 3D. Format and overflow errors while parsing
 * fields make Decode return false instead of throwing.
 */
namespace Zaltelio.Core.Gps.NmeaParser
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Decodes NMEA 0183 sentences ($xxRMC, $xxGSA, $xxGSV) into a GpsData.
    /// Sentences with a bad form or checksum are refused.
    /// </summary>
    public class NmeaDecoder
    {
        private GpsData iGpsData;
        private bool iDecodePositions;
        /// <summary>
        /// Starts at 3, so RMC fixes are reported as 3D until a GSA says otherwise; only the value
        /// 2 changes that.
        /// </summary>
        private int iFixMode = 3;
        /// <summary>
        /// PRNs listed in the latest GSA; each GSA clears and refills the list.
        /// </summary>
        private List<short> iActivePrns = new List<short>();
        /// <summary>
        /// Satellites from the last complete GSV cycle; replaced, not merged, when a new cycle
        /// completes.
        /// </summary>
        private List<SatelliteInfo> iSatellitesInView = new List<SatelliteInfo>();
        /// <summary>
        /// Satellites gathered from the GSV sentences of the cycle still in progress.
        /// </summary>
        private List<SatelliteInfo> iSatellitesInCycle = new List<SatelliteInfo>();

        /// <param name="aDecodePositions">false when positions come from elsewhere (the platform's location service)</param>
        public NmeaDecoder(GpsData aGpsData, bool aDecodePositions)
        {
            iGpsData = aGpsData;
            iDecodePositions = aDecodePositions;
        }

        /// <summary>
        /// Checks the sentence's form and checksum and gives its body (from the talker to before the '*').
        /// </summary>
        public static bool Validate(string aSentence, out string aBody)
        {
            aBody = null;

            if (aSentence == null)
            {
                return false;
            }

            aSentence = aSentence.Trim();
            int star = aSentence.LastIndexOf('*');

            // The sentence must start with '$', have exactly two characters after the last '*',
            // and be at least 7 characters long. "$ABC*40" is the shortest form that passes.
            if (aSentence.Length < 7 || aSentence[0] != '$' || star < 0 || star + 3 != aSentence.Length)
            {
                return false;
            }

            byte checksum = 0;
            // The checksum is the XOR of every character between '$' and '*'. For "$ABC*40" this
            // is 0x41 ^ 0x42 ^ 0x43 = 0x40, which matches the value after the '*'.
            for (int i = 1; i < star; i++)
            {
                checksum ^= (byte)aSentence[i];
            }

            byte expected;
            // HexNumber accepts the two digits in either case; a non-hex pair fails TryParse, and
            // the sentence is refused.
            if (!byte.TryParse(aSentence.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out expected) || expected != checksum)
            {
                return false;
            }

            // The body keeps the leading '$', so fields[0] is "$" followed by the five-letter
            // address.
            aBody = aSentence.Substring(0, star);
            return true;
        }

        /// <summary>
        /// Decodes one sentence; false if it is refused.
        /// </summary>
        public bool Decode(string aSentence)
        {
            string body;
            if (!Validate(aSentence, out body))
            {
                return false;
            }

            string[] fields = body.Split(',');
            // Six characters means '$', a two-letter talker and a three-letter type, as in
            // "$GPRMC"; Substring(3) then leaves only the type.
            if (fields[0].Length != 6)
            {
                return false;
            }

            try
            {
                switch (fields[0].Substring(3))
                {
                    case "RMC":
                        return DecodeRmc(fields);

                    case "GSA":
                        return DecodeGsa(fields);

                    case "GSV":
                        // Gpgsv parses the whole body itself rather than the split fields.
                        return DecodeGsv(body);

                    default:
                        return true;
                }
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }

        // $GPRMC,hhmmss.ss,A,ddmm.mm,N,dddmm.mm,E,knots,course,ddmmyy,...
        private bool DecodeRmc(string[] aFields)
        {
            if (aFields.Length < 10)
            {
                return false;
            }

            // When positions come from elsewhere, an RMC is still checked for length and accepted,
            // but it changes nothing.
            if (!iDecodePositions)
            {
                return true;
            }

            // Any status other than "A" reports NoSatFix and leaves the stored location untouched.
            if (aFields[2] != "A")
            {
                iGpsData.SetState(GpsReader.GpsState.NoSatFix);
                return true;
            }

            DateTime utc = ParseDateTime(aFields[9], aFields[1]);
            double latitude = ParseCoordinate(aFields[3], aFields[4], "S");
            double longitude = ParseCoordinate(aFields[5], aFields[6], "W");
            // An empty speed or course field counts as 0.
            double knots = aFields[7].Length > 0 ? ParseDouble(aFields[7]) : 0.0;
            double course = aFields[8].Length > 0 ? ParseDouble(aFields[8]) : 0.0;

            iGpsData.SetLocation(utc, latitude, longitude, knots / AutoPlotPosition.KKnotsPerMetrePerSecond, course);
            iGpsData.SetState(iFixMode == 2 ? GpsReader.GpsState.SatFix2DGood : GpsReader.GpsState.SatFix3DGood);
            return true;
        }

        // $GPGSA,A,3,prn1..prn12,pdop,hdop,vdop
        private bool DecodeGsa(string[] aFields)
        {
            if (aFields.Length < 16)
            {
                return false;
            }

            // An empty mode field keeps the previous fix mode.
            if (aFields[2].Length > 0)
            {
                iFixMode = int.Parse(aFields[2], CultureInfo.InvariantCulture);
                iGpsData.SetFixMode(iFixMode);
            }

            iActivePrns.Clear();
            // Fields 3 to 14 are the twelve PRN slots; empty slots are skipped.
            for (int i = 3; i < 15; i++)
            {
                if (aFields[i].Length > 0)
                {
                    iActivePrns.Add(short.Parse(aFields[i], CultureInfo.InvariantCulture));
                }
            }

            // Only field 15, the PDOP in the layout above, is passed on as the DOP; HDOP and VDOP
            // are not used.
            if (aFields[15].Length > 0)
            {
                iGpsData.SetDop(ParseDouble(aFields[15]));
            }

            // Active satellites come only from the last complete GSV cycle, so a PRN named here
            // but not in that cycle is left out.
            iGpsData.SetActiveSatellites(GetActiveSatellites());
            return true;
        }

        private bool DecodeGsv(string aBody)
        {
            Gpgsv gsv = new Gpgsv(aBody);
            if (!gsv.SuccessfulyParsed)
            {
                return false;
            }

            // Satellites accumulate across all the sentences of one cycle, in arrival order.
            iSatellitesInCycle.AddRange(gsv.Satellites);

            if (gsv.Complete)
            {
                // The collecting list itself becomes the in-view list and a fresh one is started,
                // so nothing is copied.
                iSatellitesInView = iSatellitesInCycle;
                iSatellitesInCycle = new List<SatelliteInfo>();
            }

            return true;
        }

        private List<SatelliteInfo> GetActiveSatellites()
        {
            List<SatelliteInfo> active = new List<SatelliteInfo>();

            foreach (SatelliteInfo satellite in iSatellitesInView)
            {
                if (iActivePrns.Contains(satellite.PrnNumber))
                {
                    active.Add(satellite);
                }
            }

            return active;
        }

        private static double ParseDouble(string aValue)
        {
            return double.Parse(aValue, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // ddmm.mmmm or dddmm.mmmm
        private static double ParseCoordinate(string aValue, string aHemisphere, string aNegativeHemisphere)
        {
            double value = ParseDouble(aValue);
            // ddmm.mm packs degrees and minutes together. For example, 5130.50 gives 51 degrees
            // plus 30.50 / 60 = 0.508333, so 51.508333; a matching negative hemisphere negates the
            // result.
            double degrees = Math.Floor(value / 100.0);
            double result = degrees + (value - degrees * 100.0) / 60.0;

            return aHemisphere == aNegativeHemisphere ? -result : result;
        }

        private static DateTime ParseDateTime(string aDate, string aTime)
        {
            int day = int.Parse(aDate.Substring(0, 2), CultureInfo.InvariantCulture);
            int month = int.Parse(aDate.Substring(2, 2), CultureInfo.InvariantCulture);
            // Two-digit years are read as 2000 to 2099.
            int year = 2000 + int.Parse(aDate.Substring(4, 2), CultureInfo.InvariantCulture);
            int hour = int.Parse(aTime.Substring(0, 2), CultureInfo.InvariantCulture);
            int minute = int.Parse(aTime.Substring(2, 2), CultureInfo.InvariantCulture);
            // Seconds keep their fraction: time "123456.78" gives 12:34 plus 56.78 seconds.
            double seconds = ParseDouble(aTime.Substring(4));

            return new DateTime(year, month, day, hour, minute, 0, DateTimeKind.Utc).AddSeconds(seconds);
        }
    }
}
