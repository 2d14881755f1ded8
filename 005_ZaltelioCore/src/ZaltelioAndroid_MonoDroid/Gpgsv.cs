/*
 * Turns one comma-separated GPGSV sentence into a satellites-in-view count, a list of
 * SatelliteInfo entries and two flags: whether parsing failed and whether this sentence ends its
 * message cycle. The string constructor runs ParseGpgsvSentence, which reads the header fields,
 * then calls SetSatellitesInView and AddSatellite for each satellite block present. All of the
 * state is set during construction and exposed through read-only properties. The copy constructor
 * builds a new list of cloned satellite entries.
 */
using System;
using System.Collections.Generic;

namespace Zaltelio.Core.Gps
{
    public class Gpgsv
    {
        #region Members
        const string GpgsvCommandWord = "$GPGSV";
        /// <summary>
        /// Eight fields cover the command word, the three header fields and exactly one satellite
        /// block, indices 0 to 7.
        /// </summary>
        const int RequiredNmeaFields = 8;

        /// <summary>
        /// Starts true and is only ever set to false, so a sentence that is skipped still reports
        /// success.
        /// </summary>
        private bool iSuccessfulyParsed;
        private bool iComplete;
        private byte iMessagesInCycle;
        private byte iSatellitesInView;
        private List<SatelliteInfo> iSatellites;
        #endregion Members

        #region Properties
        public bool SuccessfulyParsed
        {
            get { return iSuccessfulyParsed; }
        }

        public bool Complete
        {
            get { return iComplete; }
        }

        public byte MessagesInCycle
        {
            get { return iMessagesInCycle; }
        }

        public byte SatellitesInView
        {
            get { return iSatellitesInView; }
        }

        /// <summary>
        /// Returns the internal list itself, so a caller that changes it changes this object.
        /// </summary>
        public List<SatelliteInfo> Satellites
        {
            get { return iSatellites; }
        }
        #endregion Properties

        /// <summary>
        /// Values are indices into the split field array: after the four header fields, each
        /// satellite has four consecutive fields.
        /// </summary>
        private enum GpgsvField
        {
            CommandWord = 0,
            MessageCount,
            MessageNumber,
            SatellitesInView,
            Sat1_SvPrnNumber,
            Sat1_ElevationDegrees,
            Sat1_Azimuth,
            Sat1_SignalToNoiseRatio,
            Sat2_SvPrnNumber,
            Sat2_ElevationDegrees,
            Sat2_Azimuth,
            Sat2_SignalToNoiseRatio,
            Sat3_SvPrnNumber,
            Sat3_ElevationDegrees,
            Sat3_Azimuth,
            Sat3_SignalToNoiseRatio,
            Sat4_SvPrnNumber,
            Sat4_ElevationDegrees,
            Sat4_Azimuth,
            Sat4_SignalToNoiseRatio,
        }

        /// <summary>
        /// An empty instance reports a successful parse, is not complete and has no satellites.
        /// </summary>
        public Gpgsv()
        {
            iSuccessfulyParsed = true;
            iComplete = false;
            iMessagesInCycle = 0;
            iSatellitesInView = 0;
            iSatellites = new List<SatelliteInfo>();
        }

        public Gpgsv(string aGpgsvSentence)
        {
            iSuccessfulyParsed = true;
            iComplete = false;
            iMessagesInCycle = 0;
            iSatellitesInView = 0;
            iSatellites = new List<SatelliteInfo>();
            ParseGpgsvSentence(aGpgsvSentence);
        }

        /// <summary>
        /// The flags and counts are copied directly, and the satellites are copied into a new list.
        /// A null argument throws.
        /// </summary>
        public Gpgsv(Gpgsv aGpgsv)
        {
            iSuccessfulyParsed = aGpgsv.SuccessfulyParsed;
            iComplete = aGpgsv.Complete;
            iMessagesInCycle = aGpgsv.MessagesInCycle;
            iSatellitesInView = aGpgsv.SatellitesInView;
            iSatellites = new List<SatelliteInfo>();
            foreach (SatelliteInfo satelliteInDuplicate in aGpgsv.Satellites)
            {
                iSatellites.Add(satelliteInDuplicate.Clone());
            }
        }

        private void ParseGpgsvSentence(string aGpgsvSentence)
        {
            try
            {
                // A null sentence throws here, and the catch below turns that into a failed parse.
                string[] parsedFields = aGpgsvSentence.Split(',');
                // The first field is checked only by its length against the six characters of the
                // command word. A sentence that fails this test, or has fewer than eight fields,
                // is left untouched, so the defaults stay in place.
                if((parsedFields.Length >= RequiredNmeaFields) && (parsedFields[(int)GpgsvField.CommandWord].Length == GpgsvCommandWord.Length))
                {
                    string msgCountString = parsedFields[(int)GpgsvField.MessageCount];
                    string msgNumString = parsedFields[(int)GpgsvField.MessageNumber];

                    int msgCount = int.Parse(msgCountString);
                    int msgNum = int.Parse(msgNumString);

                    // A message number above the count, for example 4 of 3, marks a failure and
                    // adds no satellites.
                    if(msgNum <= msgCount)
                    {
                        //Check and set the total number of satellites in view
                        SetSatellitesInView(parsedFields[(int)GpgsvField.SatellitesInView]);

                        //This will always be included
                        AddSatellite(parsedFields[(int)GpgsvField.Sat1_SvPrnNumber],
                            parsedFields[(int)GpgsvField.Sat1_ElevationDegrees], parsedFields[(int)GpgsvField.Sat1_Azimuth],
                            parsedFields[(int)GpgsvField.Sat1_SignalToNoiseRatio]);

                        //Add the 2nd satellite if it has been included
                        if(parsedFields.Length > (int)GpgsvField.Sat2_SignalToNoiseRatio)
                        {
                            // Each further block is parsed only when its last field exists. For
                            // example, 12 fields are needed to reach index 11 for the second
                            // satellite.
                            AddSatellite(parsedFields[(int)GpgsvField.Sat2_SvPrnNumber],
                                parsedFields[(int)GpgsvField.Sat2_ElevationDegrees], parsedFields[(int)GpgsvField.Sat2_Azimuth],
                                parsedFields[(int)GpgsvField.Sat2_SignalToNoiseRatio]);
                        }

                        //Add the 3rd satellite if it has been included
                        if (parsedFields.Length > (int)GpgsvField.Sat3_SignalToNoiseRatio)
                        {
                            AddSatellite(parsedFields[(int)GpgsvField.Sat3_SvPrnNumber],
                                parsedFields[(int)GpgsvField.Sat3_ElevationDegrees], parsedFields[(int)GpgsvField.Sat3_Azimuth],
                                parsedFields[(int)GpgsvField.Sat3_SignalToNoiseRatio]);
                        }

                        //Add the 4th satellite if it has been included
                        if (parsedFields.Length > (int)GpgsvField.Sat4_SignalToNoiseRatio)
                        {
                            AddSatellite(parsedFields[(int)GpgsvField.Sat4_SvPrnNumber],
                                parsedFields[(int)GpgsvField.Sat4_ElevationDegrees], parsedFields[(int)GpgsvField.Sat4_Azimuth],
                                parsedFields[(int)GpgsvField.Sat4_SignalToNoiseRatio]);
                        }
                    }
                    else
                    {
                        iSuccessfulyParsed = false;
                    }

                    //This is the last message in the current cycle
                    if(msgNum == msgCount)
                    {
                        // For example, message 3 of 3 completes the cycle, while 2 of 3 leaves
                        // Complete false.
                        iComplete = true;
                    }
                }
            }
            catch
            {
                // Any format or overflow error from the numeric parses ends up here. Satellites
                // added before the error stay in the list.
                iSuccessfulyParsed = false;
            }
        }

        /// <summary>
        /// An empty field leaves the count at its previous value, which is 0 after construction. A
        /// value above 255 throws an overflow, which the caller catches.
        /// </summary>
        private void SetSatellitesInView(string aSatellitesInView)
        {
            if(aSatellitesInView.Length > 0)
            {
                iSatellitesInView = byte.Parse(aSatellitesInView);
            }
        }

        /// <summary>
        /// An empty PRN field drops the whole satellite. Empty elevation, azimuth or SNR fields
        /// default to 0. For example, PRN "12" with the other three fields empty yields
        /// SatelliteInfo(12, 0, 0, 0).
        /// </summary>
        private void AddSatellite(string aPrnNumber, string aElevation, string aAzimuth, string aSignalToNoiseRatio)
        {
            if(aPrnNumber.Length > 0)
            {
                short prn = short.Parse(aPrnNumber);
                short elevation = 0;
                short azimuth = 0;
                short noise = 0;

                if(aElevation.Length > 0)
                {
                    elevation = short.Parse(aElevation);
                }

                if (aAzimuth.Length > 0)
                {
                    azimuth = short.Parse(aAzimuth);
                }

                if (aSignalToNoiseRatio.Length > 0)
                {
                    noise = short.Parse(aSignalToNoiseRatio);
                }

                iSatellites.Add(new SatelliteInfo(prn, elevation, azimuth, noise));
            }
        }
    }
}
