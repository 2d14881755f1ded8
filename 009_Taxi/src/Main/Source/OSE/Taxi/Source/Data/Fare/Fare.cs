/*
 * Holds the editable fare screen rows and packs them into a binary fare message. The fixed rows
 * are fare, mileage, waiting time, docket number and extras; an optional gratuity row and an
 * optional signature status row may follow. The constructor adds the five fixed rows in FieldOrder
 * order, so each enum value doubles as the row index used by GetValueAsInt, SetFare and SetExtras;
 * the optional rows are added after them. Values are held as strings on the rows and parsed back
 * to integers only when read or sent. RefreshOptionalFields adds or drops the signature row to
 * match configuration, and SetSignature keeps that row's status text in step with the current job.
 */
using System;
using System.IO;
using Zaltelio.Core.Text;
using Comms;
using Zaltelio.Data;
using Zaltelio.Debug;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.Taxi;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.GenericList;

namespace Zaltelio.Taxi.Data.Fare
{
    public class FareDataSource : GenericDataSource
    {
        /// <summary>
        /// Byte widths of fields in the sent message, each including the 0xFF lead byte written by
        /// GetValueAsBytes. The docket row is formatted with LongDocketLength but sent in
        /// ShortDocketLength bytes, while mileage and waiting time use the same length for both.
        /// </summary>
        private const int ShortFareLength = 5;
        private const int MileageLength = 4;
        private const int WaitingTimeLength = 4;
        private const int ShortDocketLength = 5;
        private const int LongDocketLength = 8;

        private enum FieldOrder
        {
            Fare,
            Mileage,
            WaitingTime,
            DocketNumber,
            Extras,
            Optional
        };
        
        /// <summary>
        /// Each optional row reference is null when that row is not on the screen, and is checked
        /// before every use.
        /// </summary>
        private GenericDataRow iSignatureRow;
        private GenericDataRow iGratuityRow;
        /// <summary>
        /// Both values are set only by SetSignature, which recomputes iSignatureRequired on every
        /// call.
        /// </summary>
        private SignatureRecord iSignature;
        private bool iSignatureRequired;

        public int Fare
        {
            get
            {
                return GetValueAsInt(FieldOrder.Fare);
            }
        }

        public int Distance
        {
            get
            {
                return GetValueAsInt(FieldOrder.Mileage);
            }
        }

        public int WaitingTime
        {
            get
            {
                return GetValueAsInt(FieldOrder.WaitingTime);
            }
        }

        public int DocketNumber
        {
            get
            {
                return GetValueAsInt(FieldOrder.DocketNumber);
            }
        }

        public int Extras
        {
            get
            {
                return GetValueAsInt(FieldOrder.Extras);
            }
        }

        public bool SignatureRequired
        {
            get
            {
                return iSignatureRequired;
            }
        }

        public SignatureRecord Signature
        {
            get
            {
                return iSignature;
            }
        }

        /// <summary>
        /// Row order here fixes the FieldOrder indexes and the hard-coded indexes in
        /// TranslateDataStrings, so inserting a row before Extras would shift them. Titles are
        /// resource keys; the visible names are applied later by TranslateDataStrings.
        /// </summary>
        public FareDataSource()
        {
            Add(new GenericDataRow("FareTitle.EditFare", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Currency)));
            Add(new GenericDataRow("FareTitle.EditMileage", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Mileage, MileageLength)));
            Add(new GenericDataRow("FareTitle.EditWaitingTime", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Time, WaitingTimeLength)));
            Add(new GenericDataRow("FareTitle.EditDocketNumber", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Default, LongDocketLength)));
            Add(new GenericDataRow("FareTitle.EditExtras", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Currency)));

            // The gratuity row is decided once, at construction; unlike the signature row,
            // RefreshOptionalFields does not revisit it.
            if (Configuration.Current.Command.FareScreenShowsGratuity == true)
            {
                iGratuityRow = new GenericDataRow("FareTitle.EditGratuity", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Currency));
                Add(iGratuityRow);
            }

            RefreshOptionalFields();
        }

        /// <summary>
        /// Adds the signature row when signature mode is on and the row is missing, or removes it
        /// when the mode is off, so repeat calls with the same setting only reapply names.
        /// SetSignature(null) gives a newly added row its status text and clears any held
        /// signature.
        /// </summary>
        public void RefreshOptionalFields()
        {
            if (Configuration.Current.Job.SignatureMode == true)
            {
                if (iSignatureRow == null)
                {
                    iSignatureRow = new GenericDataRow("FareTitle.EditSignature", string.Empty, string.Empty, NumericFormatting.Create(FormatType.Default, 0));
                    Add(iSignatureRow);
                    SetSignature(null);
                }
            }
            else
            {
                if (iSignatureRow != null)
                {
                    Remove(iSignatureRow);
                    iSignatureRow = null;
                }
            }

            // Names are reapplied for the current locale on every refresh, before Update is
            // called.
            TranslateDataStrings();
            Update();
        }

        /// <summary>
        /// Assumes rows 0 to 4 are the fixed fields in constructor order. Optional rows are renamed
        /// through their own references because their indexes depend on which of them exist.
        /// </summary>
        public void TranslateDataStrings()
        {
            this[0].Name = Locale.Current.Translations["FareScreen.Fare"];
            this[1].Name = Locale.Current.Translations["FareScreen.Mileage"];
            this[2].Name = Locale.Current.Translations["FareScreen.WaitingTime"];
            this[3].Name = Locale.Current.Translations["FareScreen.DocketNumber"];
            this[4].Name = Locale.Current.Translations["FareScreen.Extras"];

            if (iGratuityRow != null)
            {
                iGratuityRow.Name = Locale.Current.Translations["FareScreen.Gratuity"];
            }

            if (iSignatureRow != null)
            {
                iSignatureRow.Name = Locale.Current.Translations["FareScreen.Signature"];
            }
        }

        /// <summary>
        /// Layout: fare 5 bytes, mileage 4, waiting time 4, docket 5 and extras 5, each as built by
        /// GetValueAsBytes, for 23 bytes. When the gratuity row exists, a byte of value 4 and the
        /// gratuity as a 4-byte little-endian int follow, for 28 bytes, without the 0xFF lead byte.
        /// </summary>
        public byte[] BuildFareMessage()
        {
            using (MemoryStream fareStream = new MemoryStream())
            {
                using (BinaryWriter fareWriter = new BinaryWriter(fareStream))
                {
                    fareWriter.Write(GetValueAsBytes(FieldOrder.Fare, ShortFareLength));
                    fareWriter.Write(GetValueAsBytes(FieldOrder.Mileage, MileageLength));
                    fareWriter.Write(GetValueAsBytes(FieldOrder.WaitingTime, WaitingTimeLength));
                    fareWriter.Write(GetValueAsBytes(FieldOrder.DocketNumber, ShortDocketLength));
                    fareWriter.Write(GetValueAsBytes(FieldOrder.Extras, ShortFareLength));

                    if (iGratuityRow != null)
                    {
                        int gratuity = StringParser.ToInt32(iGratuityRow.Value);
                        fareWriter.Write((byte)4);
                        fareWriter.Write(gratuity);
                    }

                    return fareStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Stores each value as its decimal string for GetValueAsInt to parse later. Docket and
        /// extras are left unchanged and come from SetExtras, and the gratuity is ignored when
        /// there is no gratuity row.
        /// </summary>
        public void SetFare(ulong aFare, int aDistanceTenths, int aWaitingTimeMinutes, uint aGratuity)
        {
            this[(int)FieldOrder.Fare].Value = aFare.ToString();
            this[(int)FieldOrder.Mileage].Value = aDistanceTenths.ToString();
            this[(int)FieldOrder.WaitingTime].Value = aWaitingTimeMinutes.ToString();

            if (iGratuityRow != null)
            {
                iGratuityRow.Value = aGratuity.ToString();
            }
        }

        public void SetExtras(int aDocketNumber, ulong aExtras)
        {
            this[(int)FieldOrder.DocketNumber].Value = aDocketNumber.ToString();
            this[(int)FieldOrder.Extras].Value = aExtras.ToString();
        }

        /// <summary>
        /// Status is Required only when the row exists, there is a current job in signature mode
        /// whose number differs from the last job confirmed sent, and no signature is held. If a
        /// signature is held in that case the status is Supplied; in every other case it is
        /// NotRequired. SignatureRequired stays false whenever the row is absent.
        /// </summary>
        public void SetSignature(SignatureRecord aSignature)
        {
            iSignature = aSignature;
            iSignatureRequired = false;

            if (iSignatureRow != null)
            {
                string resource = "Signature.NotRequired";
                JobDataRow job = TaxiDataSource.Current.JobHistory.CurrentJob;
                if (job != null && job.SignatureMode == true && job.JobNumber != TaxiDataSource.Current.SignatureData.LastJobNumber)
                {
                    iSignatureRequired = iSignature == null;
                    resource = iSignatureRequired ? "Signature.Required" : "Signature.Supplied";
                }

                iSignatureRow.Value = Locale.Current.Translations[resource];
            }
        }

        /// <summary>
        /// Byte 0 is always 0xFF, followed by the value's low-order bytes, least significant first;
        /// bits beyond the width are dropped. Example: width 5 and value 1234 (0x04D2) give FF D2
        /// 04 00 00, and width 4 and value 70000 (0x011170) give FF 70 11 01.
        /// </summary>
        private byte[] GetValueAsBytes(FieldOrder aField, int aFieldLength)
        {
            int value = GetValueAsInt(aField);
            byte[] valueFlie = new byte[aFieldLength];
            valueFlie[0] = 0xFF;
            
            for (int v = 1; v < aFieldLength; v++)
            {
                valueFlie[v] = (byte)value;
                value = value >> 8;
            }
            
            return valueFlie;
        }

        /// <summary>
        /// Returns 0 for a field whose index is not below Count, such as an optional field that was
        /// never added; otherwise the row's string is parsed with StringParser.ToInt32.
        /// </summary>
        private int GetValueAsInt(FieldOrder aField)
        {
            int index = (int)aField;
            
            if (index < this.Count)
            {
                return StringParser.ToInt32(this[index].Value);
            }
            
            return 0;
        }
    }
}
