using System;
using System.Collections.Generic;
using System.IO;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Text;
using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Taxi.Data.Addresses;
using Zaltelio.Taxi.Data.CurrentJobActions;
using Zaltelio.Taxi.Data.Messages;

namespace Zaltelio.Taxi.Data.Jobs
{
    /// <summary>
    /// Represents a row in the job logging history table.
    /// </summary>
    public class JobDataRow : TableDataRow
    {
        /// <summary>
        /// Bit 0 of the fare recalculation flags byte.
        /// </summary>
        private const byte KFareRecalculationFlagAutomaticWaitingTime = 1;
        private const byte KBinaryPriceFlagFixed = 1;
        /// <summary>
        /// These are bits of iMiscFlags. A value of 3 means both hide destination and request fare.
        /// </summary>
        private const uint KMiscFlagHideDestination = 1;
        private const uint KMiscFlagRequestFare = 2;
        /// <summary>
        /// Sentinel meaning no fixed price. MeterTariff data shorter than 5 bytes leaves it in
        /// place.
        /// </summary>
        private const uint KFixedPriceNotSet = uint.MaxValue;
        private const byte KNoForcedMeterTariff = 255;
        /// <summary>
        /// Field ids below this are text decoded with the locale encoding. Ids from here up are
        /// passed to ParseBinaryField.
        /// </summary>
        private const byte KFirstBinaryField = 64;

        /// <summary>Passenger index used when a page has no passenger.</summary>
        protected const byte KNoPassenger = 255;

        private MapPoint iPickup;
        private MapPoint iDestination;
        private long iJobNumber;
        private byte iDispatchType;
        private bool iSignatureMode;
        private string iShortLineText;
        private string iTime;
        /// <summary>
        /// MinValue until SetPickupDueToday or the setter assigns it, and BuildHistoryData needs a
        /// real date.
        /// </summary>
        private DateTime iPickupDueDate = DateTime.MinValue;
        /// <summary> A list containing the job information ordered by stage.</summary>
        private List<JobInfoItems> iPages;
        /// <summary>
        /// This is the page targeted by Coordinate and PassengerIndex fields. Only
        /// ApplyModifications sets it, so during the initial parse it is null and those fields are
        /// skipped.
        /// </summary>
        private JobInfoItems iPageToModify;
        private uint iFare;
        private uint iGratuity;
        private uint iFixedPrice = KFixedPriceNotSet;
        private byte iForcedTariff = KNoForcedMeterTariff;
        private JobMeterInfo iMeterInfo;
        private List<FavouriteAddressDataRow> iFavouriteAddresses;
        private uint iMiscFlags;
        private bool iFareRecalculation;
        private byte iRecalculateFareFlags;
        private bool iFareFixed;

        /// <summary>
        /// Pickup due date and time.
        /// </summary>
        public DateTime PickupDueDate
        {
            get { return iPickupDueDate; }
            set { iPickupDueDate = value; }
        }

        /// <summary>
        /// A shorter version of the pickup adress.
        /// </summary>
        public string ShortLineText
        {
            get { return iShortLineText; }
        }

        /// <summary>
        /// Coordinates of the pickup.
        /// </summary>
        public MapPoint Pickup
        {
            get { return iPickup; }
            set { iPickup = value; }
        }

        /// <summary>
        /// Cordinates of the destination.
        /// </summary>
        public MapPoint Destination
        {
            get { return iDestination; }
            set { iDestination = value; }
        }

        /// <summary>
        /// The time the passenger requested for the pickup.
        /// </summary>
        public string Time
        {
            get { return iTime; }
            set { iTime = value; }
        }

        /// <summary>
        /// The old format radio job info.
        /// </summary>
        /// <value> <see cref="string.Empty"/> for <see cref="JobBinaryDataRow"/>s and the txt file content for <see cref="JobTextDataRow"/>s.</value>
        public virtual string OldFormatText
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Additional information on the type of job.
        /// </summary>
        public byte DispatchType
        {
            get { return iDispatchType; }
        }

        /// <summary>
        /// Set if the job requires a signature.
        /// </summary>
        public bool SignatureMode
        {
            get { return iSignatureMode; }
            set { iSignatureMode = value; }
        }

        /// <summary>
        /// The unique job identifier, used when sending status updates etc.
        /// </summary>
        public long JobNumber
        {
            get { return iJobNumber; }
            set { iJobNumber = value; }
        }

        /// <summary> Gets the pages the job information is displayed by. </summary>
        public List<JobInfoItems> Pages
        {
            get { return iPages; }
        }

        /// <summary>Gets or sets the current pickup. Never set to untill you have checked <see cref="IsMultiPickup"/> as it'll throw an exception if used for standard jobs.</summary>
        public virtual int CurrentStage
        {
            get { return -1; }
            set { }
        }

        /// <summary>
        /// Gets the current passenger name and telephone number.
        /// </summary>
        /// <value>The current passenger, null if we have no idea who they are.</value>
        public virtual PassengerInfo CurrentPassenger
        {
            get { return null; }
        }

        /// <summary>Returns true if the job has multiple pickup stages.</summary>
        public bool IsMultiPickup
        {
            // The base CurrentStage is always -1, so only a subclass that overrides it with a
            // value of 0 or more is multi-pickup.
            get { return CurrentStage >= 0; }
        }

        /// <summary>The fare of the job.</summary>
        public uint Fare
        {
            get { return iFare; }
        }

        /// <summary>The gratuity for the job.</summary>
        public uint Gratuity
        {
            get { return iGratuity; }
        }

        /// <summary>True if the fare is forced.</summary>
        public bool FareFixed
        {
            get { return iFareFixed; }
        }

        /// <summary>The fixed price of the job or <see cref="uint.MaxValue"/> if not set.</summary>
        public uint FixedPrice
        {
            get { return iFixedPrice; }
        }

        /// <summary>The forced meter tariff of the job. 255 if not set.</summary>
        public byte ForcedTariff
        {
            get { return iForcedTariff; }
        }

        /// <summary>The meter tariff information.</summary>
        internal JobMeterInfo MeterInfo
        {
            get { return iMeterInfo; }
        }

        /// <summary>Set of addresses to favourite.</summary>
        public IList<FavouriteAddressDataRow> FavouriteAddresses
        {
            get { return iFavouriteAddresses; }
        }

        /// <summary>
        /// The miscellaneous flags sent with the job.
        /// </summary>
        public uint MiscFlags
        {
            get { return iMiscFlags; }
        }

        /// <summary> Gets if the fare should be recalculated after the job completes.</summary>
        public bool FareRecalculation
        {
            get { return iFareRecalculation; }
        }

        /// <summary>Gets if the fare should be recalculated including automatic waiting time.</summary>
        public bool RecalculateFareAutomaticWaitingTime
        {
            get { return ((iRecalculateFareFlags & KFareRecalculationFlagAutomaticWaitingTime) != 0); }
        }

        /// <summary> Gets if the destination in throw away style jobs should be hidden.</summary>
        public bool HideDestination
        {
            get { return ((iMiscFlags & KMiscFlagHideDestination) != 0); }
        }

        /// <summary>Gets if the driver should prompt for the fare.</summary>
        public bool RequestFare
        {
            get { return ((iMiscFlags & KMiscFlagRequestFare) != 0); }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public JobDataRow()
        {
            iPickup = MapPoint.Invalid;
            iDestination = MapPoint.Invalid;
            iTime = string.Empty;
            iShortLineText = string.Empty;
            iPages = new List<JobInfoItems>();
        }

        /// <summary>
        /// Copy constructor to convert between <see cref="JobBinaryDataRow"/>
        /// and <see cref="JobMultiPickupDataRow"/>.
        /// </summary>
        /// <param name="aCopyFrom">Job data to copy from.</param>
        /// <param name="aMultiPickup">
        /// True if destination <see cref="JobDataRow"/> should be
        /// <see cref="JobMultiPickupDataRow"/>.
        /// </param>
        protected JobDataRow(JobDataRow aCopyFrom, bool aMultiPickup)
        {
            // Scalar state is copied field by field. Only the pages are rebuilt below, filtered by
            // job type.
            iPickupDueDate = aCopyFrom.iPickupDueDate;
            iPickup = aCopyFrom.iPickup;
            iDestination = aCopyFrom.iDestination;
            iJobNumber = aCopyFrom.iJobNumber;
            iDispatchType = aCopyFrom.iDispatchType;
            iSignatureMode = aCopyFrom.iSignatureMode;
            iShortLineText = aCopyFrom.iShortLineText;
            iTime = aCopyFrom.iTime;
            iFare = aCopyFrom.iFare;
            iGratuity = aCopyFrom.iGratuity;
            iFixedPrice = aCopyFrom.iFixedPrice;
            iForcedTariff = aCopyFrom.iForcedTariff;
            iMeterInfo = aCopyFrom.iMeterInfo;

            if (aCopyFrom.iFavouriteAddresses != null)
            {
                // Creates a new List with every entry in a copy of the original list. Copies to keep original list Immutable.
                iFavouriteAddresses = new List<FavouriteAddressDataRow>(aCopyFrom.iFavouriteAddresses);
            }

            iFareRecalculation = aCopyFrom.iFareRecalculation;
            iRecalculateFareFlags = aCopyFrom.iRecalculateFareFlags;
            iFareFixed = aCopyFrom.iFareFixed;
            iMiscFlags = aCopyFrom.iMiscFlags;

            JobInfoItems viaPage = null;
            iPages = new List<JobInfoItems>();
            for (int i = 0; i < aCopyFrom.iPages.Count; i++)
            {
                JobInfoItems page = aCopyFrom.iPages[i];

                // || binds tighter than ?:, so this reads (viaPage == null || aMultiPickup) ?
                // page.Count > 0 : (...). Multi-pickup copies, and the first copied page, open a
                // new page only for a non-empty source page. A standard job opens one for the
                // first two pages and for the last source page; the pages in between are merged
                // into the second.
                if (viaPage == null || aMultiPickup ? page.Count > 0
                                           : (iPages.Count < 2 || i + 1 == aCopyFrom.iPages.Count))
                {
                    // Note: 
                    // Start page for standard jobs, we don't want vias or stages.
                    // Start page and end page for multi-pickup jobs, we don't want vias.
                    viaPage = new JobInfoItems(page);
                    iPages.Add(viaPage);
                }

                // For a standard job, only address items are copied from the second source page
                // on, so notes on merged pages are dropped.
                foreach (JobInfoItem item in page)
                {
                    // If the item is and via but we are a multi-pickup job, and the last item was not a via.
                    if (aMultiPickup && item.FieldId == JobInfoField.AndVia)
                    {
                        // In a multi-pickup copy every 'and via' item starts a page of its own and
                        // is stored as a plain via.
                        viaPage = new JobInfoItems(page);
                        iPages.Add(viaPage);

                        viaPage.Add(new JobInfoItem("JobMessageTag.Via", item.Text, item.ShowBeforeAccept, JobInfoField.Via));
                    }
                    else
                        // Add the item if its an address OR we are using a multi-pickup job OR (its the first page and its not an 'and via' field
                        // between two stages or times)
                        if (aMultiPickup || item.IsAddress || i == 0)
                        {
                            if (item.FieldId == JobInfoField.Via && i > 1 && !aMultiPickup)
                            {
                                // single pickup jobs are limited to 2 stages, so for job page 3+, replace any
                                // 'vias' with <and via>
                                viaPage.Add(new JobInfoItem("JobMessageTag.AndVia", item.Text, item.ShowBeforeAccept, JobInfoField.AndVia));
                            }
                            else
                            {
                                viaPage.Add(item);
                            }
                        }

                    // We're in the middle of a stage so we want to copy stats like the passenger for every item until we reach a new stage.
                    if (item.IsAddress)
                    {
                        viaPage.SetAddress(aMultiPickup, item);
                    }
                }
            }
        }

        /// <summary>
        /// Prefixes the binary job data with the pickup due date for the history.
        /// </summary>
        /// <param name="aData">Binary job data.</param>
        /// <returns>Serialized data.</returns>
        public byte[] BuildHistoryData(byte[] aData)
        {
            using (MemoryStream aStream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(aStream))
            {
                // ToFileTime converts local time to UTC and throws ArgumentOutOfRangeException for
                // times before 1601. That includes the default DateTime.MinValue, so the due date
                // must be set first.
                writer.Write(iPickupDueDate.ToFileTime());

                // Written without a length prefix. A reader takes the 8-byte timestamp and then
                // the rest of the stream as job data.
                writer.Write(aData);

                return aStream.ToArray();
            }
        }

        /// <summary>
        /// Returns true if any page holds details that should be shown before the job is accepted.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsShowDetailsBeforeAccept()
        {
            foreach ( JobInfoItems items in Pages )
            {
                if ( items.IsShowDetailsBeforeAccept() )
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the details text of all pages shown before the job is accepted.
        /// </summary>
        /// <returns>The text to include on the ordinary job detail screen.</returns>
        public virtual string BuildPreAcceptDetailsText()
        {
            string lDetails = string.Empty;
        
            // For each stage... 
            foreach ( JobInfoItems items in Pages )
            {
                lDetails += items.BuildPreAcceptDetailsText();
            }

            return lDetails;
        }
        
        /// <summary>Creates text with spoken words to be put into a text message intended to be spoken on the terminal.</summary>
        /// <returns>Text with spoken words to be spoken on the terminal.</returns>
        public string CreateJobTTS()
        {
            string lJobTTS = string.Empty;

            foreach (JobInfoItems items in Pages)
            {
                lJobTTS += items.CreateJobTTS();
            }

            return lJobTTS;
        }

        /// <summary>Test whether two jobs were identical.</summary>
        /// <param name="aRow">The <see cref="JobDataRow"/> data to compare.</param>
        /// <returns>True if the data in the two <see cref="JobDataRow"/> were identical, otherwise false.</returns>
        public virtual bool IdenticalTo(JobDataRow aRow)
        {
            // Compares coordinates, short text and time first, then every page in order. A
            // different page count is never identical.
            if (Pickup.IdenticalTo(aRow.Pickup)
                && Destination.IdenticalTo(aRow.Destination)
                && ShortLineText.CompareTo(aRow.ShortLineText) == 0
                && Time.CompareTo(aRow.Time) == 0)
            {
                List<JobInfoItems> lPages = Pages;
                List<JobInfoItems> lOtherPages = aRow.Pages;

                if (lPages.Count == lOtherPages.Count)
                {
                    for (int i = 0; i < lPages.Count; i++)
                    {
                        if (!lPages[i].IdenticalTo(lOtherPages[i]))
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Set the completed stages flags.
        /// </summary>
        /// <param name="aBitmask"></param>
        /// <returns>False - normal jobs always return false.</returns>
        public virtual bool SetCompletedStages(byte[] aBitmask)
        {
            return false;
        }

        /// <summary>
        /// Sets the destination of the job.
        /// </summary>
        /// <param name="aDestination"></param>
        public virtual void SetDestination(FavouriteAddressDataRow aDestination)
        {
            // aDestination must not be null. Only the last page is updated, whichever screen it
            // shows.
            iDestination = aDestination.Coordinate;

            List<JobInfoItems> pages = Pages;
            if (pages.Count > 0)
            {
                pages[pages.Count - 1].SetDestination(aDestination);
            }
        }

        /// <summary>
        /// Updates the fare with exchanged FareUpdate messages.
        /// </summary>
        /// <param name="aMessage">aMessage contains updated fare information.</param>
        public void UpdateFare(FareUpdateMessage aMessage)
        {
            // Fare and its fixed flag change together. A message carrying only a gratuity leaves
            // both as they were.
            if (aMessage.HaveFare)
            {
                iFare = aMessage.Fare;
                iFareFixed = aMessage.FareFixed;
            }

            if (aMessage.HaveGratuity)
            {
                iGratuity = aMessage.Gratuity;
            }
        }


        /// <summary>
        /// Sets the pickup due date, guessing the date from the time.
        /// </summary>
        public void SetPickupDueToday()
        {
            DateTime lNow = DateTime.Now;
            if (!string.IsNullOrEmpty(iTime))
            {
                // Parses "H:MM" with trailing non-digits trimmed, so "14:30 ASAP" gives 14 hours
                // and 30 minutes. The hours come from the text before the first colon.
                int lIndex = iTime.IndexOf(':');
                int lEnd = iTime.Length;
                while ((lEnd > 0) && (!char.IsDigit(iTime[lEnd - 1])))
                    lEnd--;

                // Needs a colon that is not the first character and at least one digit after it.
                // Otherwise the due date falls back to now.
                if ((0 < lIndex) && (lIndex + 1 < lEnd))
                {
                    int lHours = StringParser.ToInt32(iTime.Substring(0, lIndex));
                    int lMinutes = StringParser.ToInt32(iTime.Substring(lIndex + 1, lEnd - (lIndex + 1)));
                    DateTime lTime = lNow.Date + new TimeSpan(lHours, lMinutes, 0);
                    TimeSpan lHalfADay = TimeSpan.FromHours(12);

                    // Keeps the result within 12 hours of now. Example: at 23:00 a time of "01:15"
                    // is 21 h 45 min in the past, so it moves to 01:15 tomorrow. At 01:00 a time
                    // of "23:30" moves to yesterday. Exactly 12 hours either way is kept.
                    if (lTime < lNow - lHalfADay)
                        lTime += TimeSpan.FromDays(1);
                    else if (lTime > lNow + lHalfADay)
                        lTime -= TimeSpan.FromDays(1);

                    iPickupDueDate = lTime;
                    return;
                }
            }

            // Either no time, an invalid time, or single word time e.g "As directed".
            iPickupDueDate = lNow;
        }

        /// <summary>
        /// Applies the actions extracted from the messages to the jobs.
        /// </summary>
        /// <param name="aReader"></param>
        /// <param name="aChanges"></param>
        /// <returns>Modified job data row.</returns>
        public JobDataRow ApplyModifications(BinaryReader aReader, List<JobInfoItem> aChanges)
        {
            // Message layout is an ignored byte, the stage count and the multi-pickup count. Stage
            // entries, passenger entries and general items follow, each section prefixed by a
            // one-byte count.
            aReader.ReadByte(); // ignore... screen id for the location of the cursor post modification

            byte totalStages = aReader.ReadByte();
            byte totalMultiPickups = aReader.ReadByte();

            JobDataRow aRow;

            // The row is rebuilt as the matching type before any changes, and all changes are
            // applied to the returned row.
            if (totalMultiPickups > 0)
            {
                aRow = new JobMultiPickupDataRow(this, totalStages);
            }
            else
            {
                aRow = new JobBinaryDataRow(this, totalStages);
            }

            byte entriesCount = aReader.ReadByte();

            for (int e = 0; e < entriesCount; e++)
            {
                byte stage = aReader.ReadByte();
                byte itemCount = aReader.ReadByte();
                int lPageIndex;

                int lItemIndex = 0;

                // Standard jobs hold only pickup, via and destination pages. With totalStages 4,
                // stage 0 maps to page 0, stages 1 and 2 map to page 1, and stage 3 or more maps
                // to page 2.
                if (aRow.IsMultiPickup || stage == 0)
                    lPageIndex = stage;
                else if (stage < totalStages - 1)
                {
                    lPageIndex = 1;
                    JobInfoItems infoItem = aRow.Pages[lPageIndex];
                    // Pickup stage index.
                    int lStageIndex = 0;
                    // Finds the item index of the stage's address on the via page by skipping
                    // stage - 1 earlier addresses. Example: stage 2 on [Via A, Note, AndVia B]
                    // gives index 2. With too few addresses the index ends at Count.
                    for (; lItemIndex < infoItem.Count; lItemIndex++)
                    {
                        if (infoItem[lItemIndex].IsAddress)
                        {
                            if (lStageIndex >= (stage - 1))
                                break;
                            lStageIndex++;
                        }
                    }
                }
                else
                {
                    // Destination.
                    lPageIndex = 2;
                }

                // This must be set before the items are parsed, because Coordinate and
                // PassengerIndex fields act on iPageToModify while parsing. An out-of-range index
                // leaves the page from the previous entry.
                if (lPageIndex < aRow.Pages.Count)
                    aRow.iPageToModify = aRow.Pages[lPageIndex];

                for (int i = 0; i < itemCount; i++)
                {
                    JobInfoField aPageFieldId = JobInfoField.None;
                    JobInfoItem aPageItem = aRow.ParseField(aReader, out aPageFieldId);

                    aRow.ModifyStage(aPageItem, lPageIndex, lItemIndex, aChanges);
                }
                // Runs once per entry, after all its items.
                aRow.FixViaWithPassenger();
            }


            byte passengerCount = aReader.ReadByte();

            for (int p = 0; p < passengerCount; p++)
            {
                byte passenger = aReader.ReadByte();
                byte itemCount = aReader.ReadByte();

                for (int i = 0; i < itemCount; i++)
                {
                    JobInfoField aPageFieldId = JobInfoField.None;
                    JobInfoItem aPageItem = aRow.ParseField(aReader, out aPageFieldId);

                    aRow.ModifyPassenger(aPageItem, passenger, aChanges);
                }
                // Refreshed once per passenger, after all its items.
                aRow.RefreshPassengerDetails(passenger);
            }

            byte lGeneralItemCount = aReader.ReadByte();
            for (int i = 0; i < lGeneralItemCount; i++)
            {
                JobInfoField aPageFieldId = JobInfoField.None;
                JobInfoItem aPageItem = aRow.ParseField(aReader, out aPageFieldId);

                // Adding page 0 and index 0 adds it to _all_ stages.
                aRow.ModifyPage(aPageItem, 0, 0, aChanges, true);
            }

            return aRow;
        }

        public override TableDataRowColumnCollection GetTableData()
        {
            TableDataRowColumnCollection rowData = new TableDataRowColumnCollection();
            // Column order is time, then short line text.
            rowData.Add(new TableDataRowColumn(iTime, TableDataRowColumn.TableDataType.String));
            rowData.Add(new TableDataRowColumn(iShortLineText, TableDataRowColumn.TableDataType.String));

            return rowData;
        }

        
        /// <summary> Adds a new page without a passenger to the job. </summary>
        protected JobInfoItems AddPage(JobActionScreen aScreen, string aTabLabel, MapPoint aMapPoint)
        {
            return AddPage(aScreen, aTabLabel, aMapPoint, KNoPassenger);
        }

        /// <summary> Adds a new page to the job. </summary>
        protected JobInfoItems AddPage(JobActionScreen aScreen, string aTabLabel, MapPoint aMapPoint, byte aPassenger)
        {
            JobInfoItems lNewItem = new JobInfoItems(aScreen, aTabLabel, aMapPoint, aPassenger);
            iPages.Add(lNewItem);
            return lNewItem;
        }

        /// <summary>
        /// Reads 8 little-endian bytes, latitude first, then longitude, while MapPoint takes
        /// longitude first. Example: bytes 10 00 00 00 at aStart give latitude 16. Returns Invalid
        /// if fewer than 8 bytes remain.
        /// </summary>
        protected MapPoint ParseMapPoint(byte[] aData, int aStart)
        {
            if (aData.Length >= (aStart + 8))
            {
                int lLatitude = 0;
                int lLongitude = 0;
                for (int aIndex = 3; aIndex >= 0; aIndex--)
                {
                    lLatitude = (lLatitude << 8) | aData[aStart + aIndex];
                    lLongitude = (lLongitude << 8) | aData[aStart + aIndex + 4];
                }
                return new MapPoint(lLongitude, lLatitude);
            }
            return MapPoint.Invalid;
        }

        protected MapPoint ParseMapPoint(BinaryReader aReader)
        {
            // Uses the same order as the byte array form: latitude then longitude, each a
            // little-endian Int32 from BinaryReader.
            int lLatitude = aReader.ReadInt32();
            int lLongitude = aReader.ReadInt32();
            return new MapPoint(lLongitude, lLatitude);
        }

        protected JobInfoItem ParseField(BinaryReader aReader, out JobInfoField aJobFieldType)
        {
            // Field layout is an id byte, a length byte (0 to 255), then that many data bytes. Bit
            // 7 of the id marks show-before-accept and bits 0 to 6 are the field type, so 0x85 is
            // field 5 shown before accept.
            byte aFieldId = aReader.ReadByte();

            byte lFieldType = (byte)(aFieldId & 0x7f);
            bool aShowBeforeAccept = ((aFieldId & 0x80) != 0);

            aJobFieldType = (JobInfoField)lFieldType;

            // Multi-pickup rows store every 'and via' as a plain via.
            if (aJobFieldType == JobInfoField.AndVia && IsMultiPickup)
            {
                aJobFieldType = JobInfoField.Via;
            }

            string aText;
            int aByteCount = aReader.ReadByte();

            byte[] aFieldData = aReader.ReadBytes(aByteCount);
            // Binary fields update row state. Their item text is empty except for the gratuity.
            if ((byte)aJobFieldType < KFirstBinaryField)
            {
                aText = Locale.Current.Encoding.GetString(aFieldData, 0, aByteCount);
            }
            else
            {
                aText = ParseBinaryField(aJobFieldType, aFieldData);
            }

            string lTag = string.Empty;
            // Field types GetTag does not list keep an empty tag and their original text.
            GetTag(aJobFieldType, ref lTag, ref aText);

            return new JobInfoItem(lTag, aText, aShowBeforeAccept, aJobFieldType);
        }

        protected virtual void SetShortLineText(string aText)
        {
            iShortLineText = aText;
        }

        /// <summary>
        /// Refreshes the pages from the details of the given passenger.
        /// </summary>
        /// <param name="aPassenger"></param>
        protected virtual void RefreshPassengerDetails(byte aPassenger)
        { }

        /// <summary>
        /// Refreshes the page from the passenger selected on the page.
        /// </summary>
        /// <param name="aPage"></param>
        protected virtual void RefreshPassengerDetails(JobInfoItems aPage)
        { }

        /// <summary>
        ///  Replaces the item on the requested page and, if requested, records the modification
        /// so that it can be replayed later.
        /// </summary>
        /// <param name="aItem"></param>
        /// <param name="aPageIndex"></param>
        /// <param name="itemIndex"></param>
        /// <param name="aChanges"></param>
        /// <param name="aRecord">Record the modification in the list of changes.</param>
        protected void ModifyPage(JobInfoItem aItem, int aPageIndex, int itemIndex, List<JobInfoItem> aChanges, bool aRecord)
        {
            // An out-of-range page index applies nothing and records nothing.
            if (0 <= aPageIndex && aPageIndex < iPages.Count)
            {
                iPages[aPageIndex].Replace(aItem, itemIndex);

                if (aRecord)
                {
                    aChanges.Add(aItem);
                }
            }
        }


        protected void ModifyStage(JobInfoItem aItem, int aPageIndex, int aItemIndex, List<JobInfoItem> aChanges)
        {
            // This is checked before ModifyPage so the item cannot match itself. An address
            // already held by some page is applied but not recorded, which keeps it out of
            // aChanges.
            bool lDupWithMultiPickup = aItem.IsAddress && ContainsAddress(aItem.Text);
            ModifyPage(aItem, aPageIndex, aItemIndex, aChanges, !lDupWithMultiPickup);

            // Only a pickup-page address updates the short line text.
            if (aPageIndex == 0 && aItem.IsAddress)
            {
                SetShortLineText(aItem.Text);
            }
        }

        protected virtual void ModifyPassenger(JobInfoItem aItem, byte aPassenger, List<JobInfoItem> aChanges)
        {
            // Passenger details (if any) go into all stages...
            ModifyPage(aItem, 0, 0, aChanges, true);

            // A time change also recomputes the pickup due date from the new text.
            if (aItem.FieldId == JobInfoField.Time)
            {
                Time = aItem.Text;
                SetPickupDueToday();
            }
        }


        /// <summary>Parses special fields.</summary>
        /// <param name="aFieldId">The type of the packet.</param>
        /// <param name="aData">The bytes to parse.</param>
        /// <returns></returns>
        protected virtual string ParseBinaryField(JobInfoField aFieldId, byte[] aData)
        {
            switch (aFieldId)
            {
                case JobInfoField.MeterTariff:
                    if (aData.Length > 0)
                    {
                        iForcedTariff = aData[0];
                        if (aData.Length > 4)
                        {
                            // Bytes 1 to 4 are a little-endian price, so [2, 0xE8, 0x03, 0, 0]
                            // gives tariff 2 and fixed price 1000. Fewer than 5 bytes keep the
                            // previous price.
                            iFixedPrice = (uint)aData[4] << 24
                                    | (uint)aData[3] << 16
                                    | (uint)aData[2] << 8
                                    | (uint)aData[1] << 0;
                        }
                    }

                    break;

                case JobInfoField.FavouriteDestinations:
                    ParseFavouriteDestinations(aData);
                    break;

                case JobInfoField.MeterTariff2:
                    iMeterInfo = new JobMeterInfo(aData);
                    break;

                case JobInfoField.BinaryPrice:
                    if (aData.Length >= 4)
                    {
                        // BitConverter uses the machine byte order. A 4-byte payload leaves
                        // iFareFixed unchanged.
                        iFare = BitConverter.ToUInt32(aData, 0);
                        if (aData.Length > 4)
                        {
                            iFareFixed = ((aData[4] & KBinaryPriceFlagFixed) != 0);
                        }
                    }

                    break;

                case JobInfoField.GratuityAmount:
                    String lGratuityString;
                    
                    if (aData.Length >= 4)
                    {
                        iGratuity = BitConverter.ToUInt32(aData, 0);

                        // The gratuity is the only binary field whose text is shown. Shorter data
                        // yields empty text and leaves iGratuity unchanged.
                        lGratuityString = Locale.Current.ToMoneyString(iGratuity.ToString());
                       
                        return lGratuityString;
                    }
                    break;
                case JobInfoField.DispatchType:
                    if (aData.Length > 0)
                        iDispatchType = aData[0];
                    break;

                case JobInfoField.FareRecalculation:
                    // The field's presence alone enables recalculation, and its flags byte is
                    // optional.
                    iFareRecalculation = true;
                    if (aData.Length > 0)
                    {
                        iRecalculateFareFlags = aData[0];
                    }

                    break;

                case JobInfoField.Coordinate:
                    if (iPageToModify != null)
                    {
                        iPageToModify.MapPoint = ParseMapPoint(aData, 0);
                    }

                    break;

                case JobInfoField.PassengerIndex:
                    if (iPageToModify != null && aData.Length > 0)
                    {
                        iPageToModify.Passenger = aData[0];
                        RefreshPassengerDetails(iPageToModify);
                    }

                    break;

                case JobInfoField.MiscFlags:
                    // Up to 4 little-endian bytes, as ReadFlags reads them.
                    iMiscFlags = ReadFlags(aData, 0);
                    break;
            }

            return string.Empty;
        }

        private void ParseFavouriteDestinations(byte[] aData)
        {
            // Layout is a count byte, then for each address a length byte, its text, an Int16 zone
            // and 8 coordinate bytes. Any earlier list is replaced. Empty data leaves the list as
            // it was, and a truncated record throws EndOfStreamException.
            if (aData.Length > 0)
            {
                using (MemoryStream lMemoryStream = new MemoryStream(aData))
                using (BinaryReader lBinaryReader = new BinaryReader(lMemoryStream))
                {
                    int lAddressCount = lBinaryReader.ReadByte();
                    iFavouriteAddresses = new List<FavouriteAddressDataRow>(lAddressCount);

                    for (int lIndex = 0; lIndex < lAddressCount; lIndex++)
                    {
                        int favouriteAddressLength = lBinaryReader.ReadByte();
                        byte[] favouriteAddressData = lBinaryReader.ReadBytes(favouriteAddressLength);

                        string favouriteAddress = Locale.Current.Encoding.GetString(favouriteAddressData, 0, favouriteAddressData.Length);

                        short favouriteAddressZoneId = lBinaryReader.ReadInt16();
                        MapPoint favouriteAddressMapPoint = ParseMapPoint(lBinaryReader);

                        iFavouriteAddresses.Add(new FavouriteAddressDataRow(favouriteAddress, favouriteAddressZoneId, favouriteAddressMapPoint));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the display tag for a field, and for some fields also replaces the text or sets row
        /// state.
        /// </summary>
        private void GetTag(JobInfoField aFieldId, ref string aTag, ref string aText)
        {
            switch (aFieldId)
            {
                case JobInfoField.Pickup:
                case JobInfoField.PickupWithCoordinates:
                    aTag = "JobMessageTag.From";
                    break;

                case JobInfoField.Destination:
                case JobInfoField.DestinationWithCoordinates:
                    aTag = "JobMessageTag.To";
                    break;

                case JobInfoField.Note:
                    aTag = "JobMessageTag.Note";
                    break;

                case JobInfoField.Customer:
                    aTag = "JobMessageTag.Pickup";
                    break;
                
                case JobInfoField.Via:
                case JobInfoField.ViaWithCoordinates:
                    aTag = "JobMessageTag.Via";
                    break;

                case JobInfoField.AndVia:
                    aTag = "JobMessageTag.AndVia";
                    break;

                // Payment-type fields replace the text with a translation but keep the tag as
                // passed in, so their tag stays empty.
                case JobInfoField.CashJob:
                    aText = Locale.Current.Translations["JobMessageText.Cash"];
                    break;

                case JobInfoField.CardJob:
                    aText = Locale.Current.Translations["JobMessageText.Card"];
                    break;

                case JobInfoField.AccountJob:
                    aText = Locale.Current.Translations["JobMessageText.Account"];
                    break;

                case JobInfoField.PaymentMethod:
                    aTag = "JobMessageTag.Payment";
                    break;

                case JobInfoField.CustomerName:
                    aTag = "JobMessageTag.Customer";
                    break;

                case JobInfoField.CustomerPhone:
                    aTag = "JobMessageTag.Phone";
                    break;

                case JobInfoField.JobNumber:
                    aTag = "JobMessageTag.JobNumber";
                    // This also sets the row's job number from the text.
                    JobNumber = StringParser.ToInt64(aText);
                    break;

                case JobInfoField.SignatureMode:
                    aTag = "JobMessageTag.Signature";
                    aText = Locale.Current.Translations["JobMessageText.Required"];
                    SignatureMode = true;
                    break;

                case JobInfoField.MultiJobRef:
                    aTag = "JobMessageTag.MultiJobRef";
                    break;

                case JobInfoField.AccountInfo:
                    aTag = "JobMessageTag.AccountInfo";
                    break;

                case JobInfoField.JourneyJobCode:
                    aTag = "JobMessageTag.JourneyJobCode";
                    break;

                case JobInfoField.Price:
                    aTag = "JobMessageTag.Price";
                    break;

                case JobInfoField.Cost:
                    aTag = "JobMessageTag.Cost";
                    break;

                case JobInfoField.Fare:
                    aTag = "JobMessageTag.Fare";
                    break;

                case JobInfoField.GratuityAmount: //gratuity amount should be displayed before the accepting a job
                    aTag = "JobMessageTag.Gratuity";
                    break;

                case JobInfoField.PickupZone:
                    aTag = "JobMessageTag.PickupZone";
                    break;

                case JobInfoField.JobTypes:
                    aTag = "JobMessageTag.JobTypes";
                    break;

                case JobInfoField.BookedForCompany:
                    aTag = "JobMessageTag.BookedForCompany";
                    break;

                case JobInfoField.FlightNumber:
                    aTag = "JobMessageTag.FlightNumber";
                    break;

                case JobInfoField.ExtBookingRef:
                    aTag = "JobMessageTag.ExternalBookingReference";
                    break;

                case JobInfoField.YourReference:
                    aTag = "JobMessageTag.YourReference";
                    break;

                case JobInfoField.Passengers:
                    aTag = "JobMessageTag.Passengers";
                    break;

                case JobInfoField.DropOffTime:
                    aTag = "JobMessageTag.DropOffTime";
                    break;

                case JobInfoField.Extras:
                    aTag = "JobMessageTag.Extras";

                    // "Extras: " is 8 characters, so the prefix is removed only when it matches
                    // exactly, case included.
                    if (aText.StartsWith("Extras: "))
                        aText = aText.Substring(8);
                    break;

                case JobInfoField.Luggage:
                    aTag = "JobMessageTag.Luggage";
                    break;
                case JobInfoField.House:
                    aTag = "JobMessageTag.House";
                    break;
            }
        }

        private bool ContainsAddress(string aAddress)
        {
            foreach (JobInfoItems lJobInfoItems in iPages)
            {
                // Exact string comparison, so differences in case or spacing count as different
                // addresses.
                if (lJobInfoItems.Address == aAddress)
                {
                    return true;
                }
            }

            return false;
        }

        private void FixViaWithPassenger()
        {
            // Via pages of a multi-pickup job carry no passenger, so one set by a modification is
            // cleared and the page is refreshed. The screen must equal ViaMulti exactly.
            if (iPageToModify != null &&
            iPageToModify.Passenger != KNoPassenger &&
            iPageToModify.Screen == JobActionScreen.ViaMulti)
            {
                iPageToModify.Passenger = KNoPassenger;
                RefreshPassengerDetails(iPageToModify);
            }
        }

        private uint ReadFlags(byte[] aData, int aOffset)
        {
            uint lReturnValue = 0;
            // Reads at most 4 bytes from aOffset, highest first. [0x01, 0x02] gives 0x0201 = 513,
            // and bytes past the fourth are ignored.
            int lIndex = Math.Min(aOffset + 4, aData.Length); // Last little-endian byte
            while (lIndex > aOffset)
            {
                lIndex--;
                lReturnValue = (lReturnValue << 8) | aData[lIndex];
            }
            return lReturnValue;
        }
    }
}
