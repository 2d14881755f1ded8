/*
 * Shared logic for applying programming data to the device's stores: parameters, driver messages,
 * zones, zone polygons, channel info and device security. A subclass first calls Init, which picks
 * the working copies and pauses the zone locator. It then calls the Write methods, each of which
 * marks its store as written, then Save, which persists only the written stores, and finally
 * Cleanup to resume the zone locator. In a full program the first write to a list store clears it,
 * so the saved result holds only the received entries; otherwise writes merge into the existing
 * data.
 */
using System.Collections.Generic;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.DriverMessages;
using Zaltelio.Taxi.Data.ZoneChannels;
using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Taxi.Data.Zones;

namespace Zaltelio.Taxi.Data.Parameters
{
    public class ProgrammerBase
    {
        protected Configuration iParameters;
        protected DriverMessageDataSource iDriverMessages;
        protected ZoneDataSource iZones;
        protected ZonePolygons iZonePolygons;
        protected ZoneChannelsInfo iAutoChChInfo;
        protected DeviceSecurity iDeviceSecurity;
        /// <summary>
        /// While true, the first write to each list store clears that store.
        /// </summary>
        protected bool iFullProgram = true;

        /// <summary>
        /// Text encoding for the current programming pass; Init sets it from the locale, and it is
        /// re-derived from the country code whenever parameter 145 is written.
        /// </summary>
        private System.Text.Encoding iEncoding;
        /// <summary>
        /// One written flag per store; Init resets them and Save reads them.
        /// </summary>
        private bool iWrittenParameters;
        private bool iWrittenDriverMessages;
        private bool iWrittenZones;
        private bool iWrittenZonePolygons;
        private bool iWrittenAutoChCh;
        private bool iWrittenDeviceSecurity;

        public ProgrammerBase()
        {
        }

        protected System.Text.Encoding Encoding
        {
            get { return iEncoding; }
        }

        /// <summary>
        /// Must run before any Write call, since every Write dereferences the working copies set
        /// here.
        /// </summary>
        protected void Init(bool aUpdate)
        {
            iEncoding = Locale.Current.Encoding;
            iWrittenParameters = false;
            iWrittenDriverMessages = false;
            iWrittenZones = false;
            iWrittenZonePolygons = false;
            iWrittenAutoChCh = false;
            iWrittenDeviceSecurity = false;
            if (aUpdate)
            {
                ushort parametersVersion;
                // When aUpdate is true, each store is loaded from the storage database and a null
                // result falls back to the live object, so later writes then change the live
                // object directly.
                iParameters = TaxiDataSource.Current.StorageDatabase.Parameters.Load(out parametersVersion, true);
                if (iParameters == null)
                {
                    iParameters = Configuration.Current;
                }
                iDriverMessages = TaxiDataSource.Current.StorageDatabase.DriverMessages.Load(true);
                if (iDriverMessages == null)
                {
                    iDriverMessages = TaxiDataSource.Current.DriverMessages;
                }
                iZones = TaxiDataSource.Current.StorageDatabase.Zones.Load(true);
                if (iZones == null)
                {
                    iZones = TaxiDataSource.Current.ZoneInformation;
                }
                iZonePolygons = TaxiDataSource.Current.StorageDatabase.ZonePoints.Load(true);
                if (iZonePolygons == null)
                {
                    iZonePolygons = TaxiDataSource.Current.ZoneLocator.ZonePolygons;
                }
                iAutoChChInfo = TaxiDataSource.Current.StorageDatabase.AutoChCh.Load(true);
                if (iAutoChChInfo == null)
                {
                    iAutoChChInfo = TaxiDataSource.Current.ZoneChannelsInfo;
                }
                iDeviceSecurity = TaxiDataSource.Current.StorageDatabase.DeviceSecurity.Load(true);
                if (iDeviceSecurity == null)
                {
                    iDeviceSecurity = DeviceSecurity.Current;
                }
            }
            else
            {
                iParameters = Configuration.Current;
                iDriverMessages = TaxiDataSource.Current.DriverMessages;
                iZones = TaxiDataSource.Current.ZoneInformation;
                iZonePolygons = TaxiDataSource.Current.ZoneLocator.ZonePolygons;
                iAutoChChInfo = TaxiDataSource.Current.ZoneChannelsInfo;
                iDeviceSecurity = DeviceSecurity.Current;
            }
            // The zone locator stays paused until Cleanup runs, even if programming stops partway.
            TaxiDataSource.Current.ZoneLocator.Paused = true;
        }

        protected void Cleanup()
        {
            TaxiDataSource.Current.ZoneLocator.Paused = false;
        }

        /// <summary>
        /// aUpdate is passed through to each save. Once zones are saved, FilterZones runs on the
        /// live zone information.
        /// </summary>
        protected void Save(bool aUpdate)
        {
            if (iWrittenParameters)
            {
                TaxiDataSource.Current.SaveParameters(iParameters, aUpdate);
            }
            if (iWrittenDriverMessages)
            {
                TaxiDataSource.Current.StorageDatabase.DriverMessages.Save(iDriverMessages, aUpdate);
            }
            if (iWrittenZones)
            {
                TaxiDataSource.Current.StorageDatabase.Zones.Save(iZones, aUpdate);
                TaxiDataSource.Current.ZoneInformation.FilterZones();
            }
            if (iWrittenZonePolygons)
            {
                TaxiDataSource.Current.StorageDatabase.ZonePoints.Save(iZonePolygons, aUpdate);
            }
            if (iWrittenAutoChCh)
            {
                TaxiDataSource.Current.StorageDatabase.AutoChCh.Save(iAutoChChInfo, aUpdate);
            }
            if (iWrittenDeviceSecurity)
            {
                TaxiDataSource.Current.StorageDatabase.DeviceSecurity.Save(iDeviceSecurity, aUpdate);
            }
        }

        protected void WriteParameter(ushort aId, string aValue)
        {
            iWrittenParameters = true;
            iParameters.SetParameter(aId, aValue);
            if (145 == aId)
            {
                iEncoding = Locale.GetEncoding(iParameters.Identity.CountryCode);
            }
        }

        protected void WriteSecuritySettings(ushort aId, string aValue)
        {
            iWrittenDeviceSecurity = true;
            iDeviceSecurity.Set(aId, aValue);
        }

        /// <summary>
        /// Writes after the first one add or update entries. byte.Parse throws on text outside
        /// 0..255, and by then the written flag and any clear have already taken effect.
        /// </summary>
        protected void WriteDriverMessage(ushort aId, string aMaxResponseLength, string aMessage)
        {
            if (!iWrittenDriverMessages)
            {
                if (iFullProgram)
                {
                    iDriverMessages.Clear();
                }
                iWrittenDriverMessages = true;
            }
            byte maxResponseLength = byte.Parse(aMaxResponseLength);
            iDriverMessages.UpdateDriverMessage((short)aId, aMessage, maxResponseLength);
        }

        protected void WriteZone(ushort aId, string aName, string aNumberOfPoints)
        {
            if (!iWrittenZones)
            {
                if (iFullProgram)
                {
                    iZones.ClearZones();
                }
                iWrittenZones = true;
            }
            byte numberOfPoints = byte.Parse(aNumberOfPoints);
            iZones.UpdateZone((short)aId, aName, numberOfPoints);
        }

        /// <summary>
        /// The first write here clears the polygons in a full program, as the other Write methods
        /// do for their stores.
        /// </summary>
        protected void WriteZonePoint(ushort aId, string aPoint, string aY, string aX, string aAttribute)
        {
            if (!iWrittenZonePolygons)
            {
                if (iFullProgram)
                {
                    iZonePolygons.Clear();
                }
                iWrittenZonePolygons = true;
            }
            byte point = byte.Parse(aPoint);
            // Y comes before X in both this method's parameters and the Update call.
            int pointX = int.Parse(aX);
            int pointY = int.Parse(aY);
            byte attribute = byte.Parse(aAttribute);
            iZonePolygons.Update((short)aId, point, pointY, pointX, attribute);
        }

        /// <summary>
        /// aChannels needs at least four entries: the first four become the main channels and any
        /// further ones are added as data channels. For example, ["1","2","3","4","9"] gives
        /// channels 1–4 plus data channel 9.
        /// </summary>
        protected void WriteAutoChCh(ushort aId, IList<string> aChannels)
        {
            if (!iWrittenAutoChCh)
            {
                if (iFullProgram)
                {
                    iAutoChChInfo.Clear();
                }
                iWrittenAutoChCh = true;
            }
            byte channel1 = byte.Parse(aChannels[0]);
            byte channel2 = byte.Parse(aChannels[1]);
            byte channel3 = byte.Parse(aChannels[2]);
            byte channel4 = byte.Parse(aChannels[3]);
            ZoneChannels.ZoneChannels zoneChannels = new ZoneChannels.ZoneChannels(channel1, channel2, channel3, channel4);
            for (int index = 4; index < aChannels.Count; index++)
            {
                byte dataChannel = byte.Parse(aChannels[index]);
                zoneChannels.AddDataChannel(dataChannel);
            }
            iAutoChChInfo.Update((short)aId, zoneChannels);
        }
    }
}
