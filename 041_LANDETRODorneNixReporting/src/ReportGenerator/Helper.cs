using System;
using System.Collections.Generic;
using System.Text;
using LANDETRO.DorneNix.Archiving.DataLayer.Common;
using System.Resources;

namespace LANDETRO.DorneNix.Reporting.ReportGenerator
{
    /// <summary>
    /// Builds flat ArchiveExport rows from the four archive record kinds and supplies the matching
    /// translated headers. Any property a converter does not set stays null, and the report shows
    /// it as a blank cell.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Converts InboundFaxItems to ArchiveExports.
        /// </summary>
        /// <param name="inboundFaxes">Inbound Fax Items.</param>
        /// <returns>Converted to ArchiveExports list.</returns>
        public static IList<ArchiveExport> ConvertInboundFaxItemsToArchiveExport(IList<InboundFax> inboundFaxes)
        {
            IList<ArchiveExport> convertedItems = new List<ArchiveExport>();
            ArchiveExport archiveExport;

            // An empty input list gives an empty result list. A null list throws when the loop
            // starts.
            foreach (InboundFax fax in inboundFaxes)
            {
                archiveExport = new ArchiveExport();

                archiveExport.Type = Strings.Fax;
                archiveExport.Direction = Strings.Inbound;

                // The date text follows the current culture. Day, Month and Year are unpadded
                // numbers, so the 5th of March gives Day "5" and Month "3".
                archiveExport.Date = fax.ProcessedDate.ToShortDateString();
                archiveExport.Day = fax.ProcessedDate.Day.ToString();
                archiveExport.Month = fax.ProcessedDate.Month.ToString();
                archiveExport.Year = fax.ProcessedDate.Year.ToString();

                // The time text follows the current culture. Hour is on a 24-hour scale (0 to 23),
                // so 2:07 PM gives Hour "14" and Minute "7".
                archiveExport.Time = fax.ProcessedDate.ToShortTimeString();
                archiveExport.Hour = fax.ProcessedDate.Hour.ToString();
                archiveExport.Minute = fax.ProcessedDate.Minute.ToString();

                archiveExport.HostName = fax.HostName;

                RoutingMechanism routingMechanism;

                int enumValue = (int)fax.RoutingMechanism;
                // The code turns the enum into its number, then parses that text back into
                // RoutingMechanism. A numeric string parses even when no member has that value, so
                // an undefined value comes out as its digits, for example "7". If parsing fails,
                // MethodSubmitted is left null.
                bool isValid = Enum.TryParse(enumValue.ToString(), out routingMechanism);

                if (isValid)
                {
                    // Only the Default mechanism gets translated router text. Every other
                    // mechanism is exported as its enum member name, which is not translated.
                    archiveExport.MethodSubmitted = routingMechanism == RoutingMechanism.Default ? Strings.RoutingDefaultRouter : routingMechanism.ToString();
                }

                // Misc Tab

                archiveExport.Sender = fax.CallerFaxNumber;
                // Inbound faxes fill Sender with the caller's fax number, while outbound faxes put
                // the caller's email there. The column can hold both kinds of value.
                archiveExport.RecipientNumber = fax.CalledFaxNumber;

                // Inbound faxes leave BillingCode, SenderClip, recipient name and company,
                // FaxPages, TotalPagesSMS and Retries unset.
                archiveExport.Line = fax.Line.ToString();
                archiveExport.PagesTransferred = fax.PagesTransferred.ToString();

                // Fax Tab

                archiveExport.Resolution = (int)fax.Resolution != -1 ? fax.Resolution.ToString() : string.Empty;
                archiveExport.Speed = fax.Speed.ToString();
                archiveExport.Duration = fax.CallDuration.ToString();

                // The resource key is the prefix plus the status code, so status code 3 looks up
                // "_FaxStatus3". If the key does not exist, GetString returns null and the Status
                // cell stays empty.
                archiveExport.Status = GetResourceString("_FaxStatus" + fax.StatusCode.ToString());
                archiveExport.Information = fax.Information;

                convertedItems.Add(archiveExport);
            }

            return convertedItems;
        }

        /// <summary>
        /// Converts OutboundFaxItems to ArchiveExports.
        /// </summary>
        /// <param name="outboundFaxes">Outbound Fax Items.</param>
        /// <returns>Converted to ArchiveExports list.</returns>
        public static IList<ArchiveExport> ConvertOutboundFaxItemsToArchiveExport(IList<OutboundFax> outboundFaxes)
        {
            IList<ArchiveExport> convertedItems = new List<ArchiveExport>();
            ArchiveExport archiveExport;

            foreach (OutboundFax fax in outboundFaxes)
            {
                archiveExport = new ArchiveExport();

                archiveExport.Type = Strings.Fax;
                archiveExport.Direction = Strings.Outbound;

                archiveExport.Date = fax.ProcessedDate.ToShortDateString();
                archiveExport.Day = fax.ProcessedDate.Day.ToString();
                archiveExport.Month = fax.ProcessedDate.Month.ToString();
                archiveExport.Year = fax.ProcessedDate.Year.ToString();

                archiveExport.Time = fax.ProcessedDate.ToShortTimeString();
                archiveExport.Hour = fax.ProcessedDate.Hour.ToString();
                archiveExport.Minute = fax.ProcessedDate.Minute.ToString();

                archiveExport.HostName = fax.HostName;
                // A value of -1 means no submission type was recorded, and it is exported as an
                // empty string rather than the enum text.
                archiveExport.MethodSubmitted = (int)fax.SubmissionType != -1 ? fax.SubmissionType.ToString() : string.Empty;

                // Misc tab

                archiveExport.BillingCode = fax.BillingCode;
                archiveExport.SenderClip = fax.SenderClip;
                archiveExport.Sender = fax.CallerEmail;
                archiveExport.RecipientNumber = fax.CalledNumber;
                archiveExport.RecipientName = fax.CalledName;
                archiveExport.RecipientCompany = fax.CalledCompany;
                

                archiveExport.Line = fax.Line.ToString();
                // FaxPages excludes the cover page, and TotalPages includes it. One page plus a
                // cover page gives "1" and "2".
                archiveExport.FaxPages = fax.FaxPages.ToString();
                archiveExport.TotalPagesSMS = fax.TotalPages.ToString();
                archiveExport.PagesTransferred = fax.PagesTransferred.ToString();

                // Fax Tab

                archiveExport.Resolution = (int)fax.Resolution != -1? fax.Resolution.ToString() : string.Empty;
                archiveExport.Speed = fax.Speed.ToString();
                // Attempts is exported under the Retries column.
                archiveExport.Retries = fax.Attempts.ToString();
                archiveExport.Duration = fax.CallDuration.ToString();

                archiveExport.Status = GetResourceString("_FaxStatus" + fax.StatusCode.ToString());
                archiveExport.Information = fax.Information;

                convertedItems.Add(archiveExport);
            }

            return convertedItems;
        }

        /// <summary>
        /// Converts InboundSMSItems to ArchiveExports.
        /// </summary>
        /// <param name="inboundSMSs">Inbound SMS Items.</param>
        /// <returns>Converted to ArchiveExports list.</returns>
        public static IList<ArchiveExport> ConvertInboundSMSItemsToArchiveExport(IList<InboundSMS> inboundSMSs)
        {
            IList<ArchiveExport> convertedItems = new List<ArchiveExport>();
            ArchiveExport archiveExport;

            foreach (InboundSMS sms in inboundSMSs)
            {
                // Inbound messages set only the date parts, host, sender, recipient, status and
                // information. MethodSubmitted and TotalPagesSMS stay null.
                archiveExport = new ArchiveExport();

                archiveExport.Type = Strings.SMS;
                archiveExport.Direction = Strings.Inbound;

                archiveExport.Date = sms.ProcessedDate.ToShortDateString();
                archiveExport.Day = sms.ProcessedDate.Day.ToString();
                archiveExport.Month = sms.ProcessedDate.Month.ToString();
                archiveExport.Year = sms.ProcessedDate.Year.ToString();

                archiveExport.Time = sms.ProcessedDate.ToShortTimeString();
                archiveExport.Hour = sms.ProcessedDate.Hour.ToString();
                archiveExport.Minute = sms.ProcessedDate.Minute.ToString();

                archiveExport.HostName = sms.HostName;

                // Misc tab

                archiveExport.Sender = sms.Sender;
                archiveExport.RecipientNumber = sms.Recipient;

                // SMS statuses use their own "_SMSStatus" key set. The same numeric code can
                // therefore show different text for a fax and for a message.
                archiveExport.Status = GetResourceString("_SMSStatus" + sms.StatusCode.ToString());
                archiveExport.Information = sms.Information;

                convertedItems.Add(archiveExport);
            }

            return convertedItems;
        }

        /// <summary>
        /// Converts OutboundSMSItems to ArchiveExports.
        /// </summary>
        /// <param name="outboundSMSs">Outbound SMS Items.</param>
        /// <returns>Converted to ArchiveExports list.</returns>
        public static IList<ArchiveExport> ConvertOutboundSMSItemsToArchiveExport(IList<OutboundSMS> outboundSMSs)
        {
            IList<ArchiveExport> convertedItems = new List<ArchiveExport>();
            ArchiveExport archiveExport;

            foreach (OutboundSMS sms in outboundSMSs)
            {
                archiveExport = new ArchiveExport();

                archiveExport.Type = Strings.SMS;
                archiveExport.Direction = Strings.Outbound;

                archiveExport.Date = sms.ProcessedDate.ToShortDateString();
                archiveExport.Day = sms.ProcessedDate.Day.ToString();
                archiveExport.Month = sms.ProcessedDate.Month.ToString();
                archiveExport.Year = sms.ProcessedDate.Year.ToString();

                archiveExport.Time = sms.ProcessedDate.ToShortTimeString();
                archiveExport.Hour = sms.ProcessedDate.Hour.ToString();
                archiveExport.Minute = sms.ProcessedDate.Minute.ToString();

                archiveExport.HostName = sms.HostName;
                // A value of -1 means no submission type was recorded, and it is exported as an
                // empty cell.
                archiveExport.MethodSubmitted = (int)sms.SubmissionType != -1 ? sms.SubmissionType.ToString() : string.Empty;

                // Misc tab

                archiveExport.Sender = sms.Sender;
                archiveExport.RecipientNumber = sms.Recipient;

                // The message count goes into the same column that holds total pages for faxes.
                // The headers from GetSMSExportColumns label it as a message count.
                archiveExport.TotalPagesSMS = sms.TotalMessages.ToString();

                archiveExport.Status = GetResourceString("_SMSStatus" + sms.StatusCode.ToString());
                archiveExport.Information = sms.Information;

                convertedItems.Add(archiveExport);
            }

            return convertedItems;
        }

        //Get all export columns as dictionary where first value is the original index as column name and
        // the value is the translated column text as header.
        public static IDictionary<string, string> GetAllExportColumns()
        {
            // Each key must match an ArchiveExport property name exactly, because it names the
            // column being bound. Adding the same key twice throws ArgumentException.
            IDictionary<string, string> columns = new Dictionary<string, string>();

            columns.Add("Type", Strings.ExportColumnType);
            columns.Add("Direction", Strings.ExportColumnDirection);
            columns.Add("Date", Strings.ExportColumnDate);
            columns.Add("Day", Strings.ExportColumnDay);
            columns.Add("Month", Strings.ExportColumnMonth);
            columns.Add("Year", Strings.ExportColumnYear);
            columns.Add("Time", Strings.ExportColumnTime);
            columns.Add("Hour", Strings.ExportColumnHour);
            columns.Add("Minute", Strings.ExportColumnMinute);
            columns.Add("HostName", Strings.ExportColumnHostName);
            columns.Add("MethodSubmitted", Strings.ExportColumnMethodSubmitted);
            columns.Add("BillingCode", Strings.ExportColumnBillingCode);
            columns.Add("SenderClip", Strings.ExportColumnSenderClip);
            columns.Add("Sender", Strings.ExportColumnSender);
            columns.Add("RecipientNumber", Strings.ExportColumnRecipientNumber);
            columns.Add("RecipientName", Strings.ExportColumnRecipientName);
            columns.Add("RecipientCompany", Strings.ExportColumnRecipientCompany);
            columns.Add("Line", Strings.ExportColumnLine);
            columns.Add("FaxPages", Strings.ExportColumnFaxPageNoCp);
            columns.Add("PagesTransferred", Strings.ExportColumnFaxPgWithCp);
            // This column mixes page totals for faxes and message totals for SMS, so its header
            // covers both.
            columns.Add("TotalPagesSMS", Strings.ExportColumnTotalPagesOrSMS);
            columns.Add("Resolution", Strings.ExportColumnResolution);
            columns.Add("Speed", Strings.ExportColumnSpeed);
            columns.Add("Retries", Strings.ExportColumnRetries);
            columns.Add("Duration", Strings.ExportColumnDuration);
            columns.Add("Status", Strings.ExportColumnStatus);
            columns.Add("Information", Strings.Information);
            

            return columns;
        }

        //Get all fax export columns as dictionary where first value is the original index as column name and
        // the value is the translated column text as header.
        public static IDictionary<string, string> GetFaxExportColumns()
        {
            IDictionary<string, string> columns = new Dictionary<string, string>();

            columns.Add("Type", Strings.ExportColumnType);
            columns.Add("Direction", Strings.ExportColumnDirection);
            columns.Add("Date", Strings.ExportColumnDate);
            columns.Add("Day", Strings.ExportColumnDay);
            columns.Add("Month", Strings.ExportColumnMonth);
            columns.Add("Year", Strings.ExportColumnYear);
            columns.Add("Time", Strings.ExportColumnTime);
            columns.Add("Hour", Strings.ExportColumnHour);
            columns.Add("Minute", Strings.ExportColumnMinute);
            columns.Add("HostName", Strings.ExportColumnHostName);
            columns.Add("MethodSubmitted", Strings.ExportColumnMethodSubmitted);
            columns.Add("BillingCode", Strings.ExportColumnBillingCode);
            columns.Add("SenderClip", Strings.ExportColumnSenderClip);
            columns.Add("Sender", Strings.ExportColumnSender);
            columns.Add("RecipientNumber", Strings.ExportColumnRecipientNumber);
            columns.Add("RecipientName", Strings.ExportColumnRecipientName);
            columns.Add("RecipientCompany", Strings.ExportColumnRecipientCompany);
            columns.Add("Line", Strings.ExportColumnLine);
            columns.Add("FaxPages", Strings.ExportColumnFaxPageNoCp);
            columns.Add("PagesTransferred", Strings.ExportColumnFaxPgWithCp);
            // This is the same TotalPagesSMS column as in the full set, but its header names pages
            // only, because only fax rows are expected here.
            columns.Add("TotalPagesSMS", Strings.ExportColumnTotalPages);
            columns.Add("Resolution", Strings.ExportColumnResolution);
            columns.Add("Speed", Strings.ExportColumnSpeed);
            columns.Add("Retries", Strings.ExportColumnRetries);
            columns.Add("Duration", Strings.ExportColumnDuration);
            columns.Add("Status", Strings.ExportColumnStatus);
            columns.Add("Information", Strings.Information);

            return columns;
        }

        //Get all SMS export columns as dictionary where first value is the original index as column name and
        // the value is the translated column text as header.
        public static IDictionary<string, string> GetSMSExportColumns()
        {
            // This set omits the fax-only columns (billing code, sender clip, recipient name and
            // company, line, page counts, resolution, speed, retries and duration). The SMS
            // converters never fill them.
            IDictionary<string, string> columns = new Dictionary<string, string>();

            columns.Add("Type", Strings.ExportColumnType);
            columns.Add("Direction", Strings.ExportColumnDirection);
            columns.Add("Date", Strings.ExportColumnDate);
            columns.Add("Day", Strings.ExportColumnDay);
            columns.Add("Month", Strings.ExportColumnMonth);
            columns.Add("Year", Strings.ExportColumnYear);
            columns.Add("Time", Strings.ExportColumnTime);
            columns.Add("Hour", Strings.ExportColumnHour);
            columns.Add("Minute", Strings.ExportColumnMinute);
            columns.Add("HostName", Strings.ExportColumnHostName);
            columns.Add("MethodSubmitted", Strings.ExportColumnMethodSubmitted);
            columns.Add("Sender", Strings.ExportColumnSender);
            columns.Add("RecipientNumber", Strings.ExportColumnRecipientNumber);
            // For SMS rows, TotalPagesSMS holds the message count, so the header names messages.
            columns.Add("TotalPagesSMS", Strings.ExportColumnTotalSMS);
            columns.Add("Status", Strings.ExportColumnStatus);
            columns.Add("Information", Strings.Information);

            return columns;
        }

        private static string GetResourceString(string keyName)
        {
            // The lookup goes through the Strings resources with the current UI culture, so Status
            // follows the same language as the column headers.
            ResourceManager resourceManager = new ResourceManager(typeof(Strings));

            return resourceManager.GetString(keyName);

        }
    }
}
