/*
 * Builds a taxi receipt from one finished trip and fills a text template with it. The constructor
 * takes a snapshot of the meter totals, the journey start time held by MdtStatus, the current
 * local time, and the customer name, pickup and destination of the first job-history entry. Each
 * Process overload reads the template line by line and replaces %...% placeholders with those
 * values and with vehicle, driver and configuration data. One overload produces a PrintJob with an
 * optional logo. The other returns plain strings. Both read the reader to its end and do not
 * dispose it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Core.Printing;
using Zaltelio.Locales;
using Zaltelio.Parameters;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Taxi.Data.Fare
{
    public class ReceiptData
    {
        public ReceiptData(
            uint aDistance, uint aWaitingTime, uint aFare, uint aExtras, int aGratuity, string aReceiptNumber)
        {
            JobDataSource job = TaxiDataSource.Current.JobHistory;
            iDistance = aDistance;
            iWaitingTime = aWaitingTime;
            iFare = aFare;
            iExtras = aExtras;
            // Negative gratuities are clamped to zero before the uint cast, so -50 is stored as 0
            // and 120 stays 120.
            iGratuity = (uint)(aGratuity > 0 ? aGratuity : 0);
            iReceiptNumber = aReceiptNumber;
            var startMillis = MdtStatus.Instance.JourneyStartTimeEpocMillis;
            // A start time of zero or less is stored as DateTime.MinValue, which the Process
            // methods print as an empty %START% field.
            iStartTime = (startMillis <= 0) ? DateTime.MinValue : DateTimeOffset.FromUnixTimeMilliseconds(startMillis).LocalDateTime;
            iEndTime = OpSystem.Current.GetLocalTime();
            iName = string.Empty;
            iPickup = string.Empty;
            iDestination = string.Empty;
            // With no job history, name, pickup and destination stay empty and iBookingID stays
            // null. String.Replace with a null new value removes the placeholder.
            if (job.Count > 0)
            {
                JobDataRow jobRow = job[0];
                int pageCount = jobRow.Pages.Count;
                iBookingID = jobRow.JobNumber.ToString();
                if (pageCount > 0)
                {
                    foreach (JobInfoItem item in jobRow.Pages[0].Items)
                    {
                        // Every address item on the first page overwrites iPickup, so the last
                        // address item on that page wins.
                        if (item.FieldId == JobInfoField.CustomerName)
                        {
                            iName = item.Text;
                        }
                        else if (item.IsAddress)
                        {
                            iPickup = item.Text;
                        }
                    }
                }
                // A destination is taken only when the job has more than one page: from the last
                // address item on the last page. A single-page job leaves it empty.
                if (pageCount > 1)
                {
                    foreach (JobInfoItem item in jobRow.Pages[pageCount - 1].Items)
                    {
                        if (item.IsAddress)
                        {
                            iDestination = item.Text;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces a print job: a %LOGO% line is replaced as a whole by the logo bytes, and any
        /// other text on that line is dropped. If aLogo is null the line is skipped. Every other
        /// line is written with placeholders substituted and a CRLF terminator.
        /// </summary>
        public PrintJob Process(TextReader aTemplateReader, byte[] aLogo)
        {
            PrintJob job = new PrintJob("PrintJob.ZaltelioReceipt", Locale.Current.Encoding);
            string vehicleCallsign = TaxiDataSource.Current.VehicleCallsign;
            string driverCallsign = TaxiDataSource.Current.DriverCallsign;
            string plateNumber = TaxiDataSource.Current.PlateNumber;
            string vatNumber = TaxiDataSource.Current.VatNumber;
            string mdtId = Configuration.Current.Identity.MdtId.ToString();
            string vehicleId = TaxiDataSource.Current.MeterDiagnostics.VehicleId;
            string start = (iStartTime == DateTime.MinValue) ? string.Empty : Locale.Current.ToDateTimeString(iStartTime);
            string end = Locale.Current.ToDateTimeString(iEndTime);
            // Distance goes through InsertDecimalPoint with one decimal place, while waiting time
            // is printed as the raw integer.
            string distance = Locale.Current.InsertDecimalPoint(iDistance.ToString(), 1, false);
            string waiting = iWaitingTime.ToString();
            string extra = ReceiptMoney(iExtras);
            string fare = ReceiptMoney(iFare);
            string gratuity = ReceiptMoney(iGratuity);
            // The total is fare plus extras only. Gratuity is printed separately and is not
            // included.
            string total = ReceiptMoney(iFare + iExtras);
            string line;
            while ((line = aTemplateReader.ReadLine()) != null)
            {
                if (line.IndexOf("%LOGO%") >= 0)
                {
                    if (aLogo != null)
                    {
                        job.Append(aLogo);
                    }
                }
                else
                {
                    line = line.Replace("%VEH%", vehicleCallsign);
                    line = line.Replace("%DRV%", driverCallsign);
                    line = line.Replace("%MDT%", mdtId);
                    line = line.Replace("%VEHID%", vehicleId);
                    line = line.Replace("%START%", start);
                    line = line.Replace("%END%", end);
                    line = line.Replace("%BOOKING%", iBookingID);
                    line = line.Replace("%NUM%", iReceiptNumber);
                    line = line.Replace("%PLATE%", plateNumber);
                    line = line.Replace("%VAT%", vatNumber);
                    line = line.Replace("%DIST%", distance);
                    line = line.Replace("%WAIT%", waiting);
                    line = line.Replace("%EXTRA%", extra);
                    line = line.Replace("%FARE%", fare);
                    line = line.Replace("%GRATUITY%", gratuity);
                    line = line.Replace("%TOTAL%", total);
                    line = line.Replace("%NAME%", iName);
                    line = line.Replace("%PICKUP%", iPickup);
                    line = line.Replace("%DEST%", iDestination);
                    
                    job.Append(line + "\r\n");
                }
            }
            return job;
        }

        /// <summary>
        /// Same substitutions as the print overload, but %LOGO% is just deleted inside the line, so
        /// the line is kept. Lines are returned without line terminators.
        /// </summary>
        public List<string> Process(TextReader aTemplateReader)
        {
            var result = new List<string>();
            string vehicleCallsign = TaxiDataSource.Current.VehicleCallsign;
            string driverCallsign = TaxiDataSource.Current.DriverCallsign;
            string plateNumber = TaxiDataSource.Current.PlateNumber;
            string vatNumber = TaxiDataSource.Current.VatNumber;
            string mdtId = Configuration.Current.Identity.MdtId.ToString();
            string vehicleId = TaxiDataSource.Current.MeterDiagnostics.VehicleId;
            string start = (iStartTime == DateTime.MinValue) ? string.Empty : Locale.Current.ToDateTimeString(iStartTime);
            string end = Locale.Current.ToDateTimeString(iEndTime);
            string distance = Locale.Current.InsertDecimalPoint(iDistance.ToString(), 1, false);
            string waiting = iWaitingTime.ToString();
            string extra = ReceiptMoney(iExtras);
            string fare = ReceiptMoney(iFare);
            string gratuity = ReceiptMoney(iGratuity);
            string total = ReceiptMoney(iFare + iExtras);
            string line;
            while ((line = aTemplateReader.ReadLine()) != null)
            {
                line = line.Replace("%LOGO%", "");
                line = line.Replace("%VEH%", vehicleCallsign);
                line = line.Replace("%DRV%", driverCallsign);
                line = line.Replace("%MDT%", mdtId);
                line = line.Replace("%VEHID%", vehicleId);
                line = line.Replace("%START%", start);
                line = line.Replace("%END%", end);
                line = line.Replace("%BOOKING%", iBookingID);
                line = line.Replace("%NUM%", iReceiptNumber);
                line = line.Replace("%PLATE%", plateNumber);
                line = line.Replace("%VAT%", vatNumber);
                line = line.Replace("%DIST%", distance);
                line = line.Replace("%WAIT%", waiting);
                line = line.Replace("%EXTRA%", extra);
                line = line.Replace("%FARE%", fare);
                line = line.Replace("%GRATUITY%", gratuity);
                line = line.Replace("%TOTAL%", total);
                line = line.Replace("%NAME%", iName);
                line = line.Replace("%PICKUP%", iPickup);
                line = line.Replace("%DEST%", iDestination);

                result.Add(line);
            }

            return result;
        }

        /// <summary>
        /// Passes the digit string and the locale's money decimal-place count to
        /// InsertDecimalPoint, then left-pads to 8 characters so amounts line up. A 5-character
        /// result gets three leading spaces; a result longer than 8 is not cut.
        /// </summary>
        private string ReceiptMoney(uint aAmount)
        {
            int decimalPlaces = Zaltelio.Locales.Locale.Current.MoneyDecimalPlaceCount;
            return Zaltelio.Locales.Locale.Current.InsertDecimalPoint(aAmount.ToString(), decimalPlaces, false).PadLeft(8);
        }

        private uint iDistance;
        private uint iWaitingTime;
        private uint iFare;
        private uint iExtras;
        private uint iGratuity;
        private string iBookingID;
        private string iReceiptNumber;
        private DateTime iStartTime;
        private DateTime iEndTime;
        private string iName;
        private string iPickup;
        private string iDestination;
    }
}
