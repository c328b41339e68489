namespace LANDETRO.DorneNix.Archiving.DataLayer.Other
{
    using System;
    using System.Data;
    using System.Collections.Generic;
    using LANDETRO.DorneNix.Utilities.Extensions;
    using LANDETRO.DorneNix.Archiving.DataLayer.Common;

    /// <summary>
    /// Static builders that turn IDataReader rows into archive entities and report rows. Each
    /// method reads the reader forward but never closes or disposes it; the caller owns the reader
    /// and its connection. Column names must match the query aliases exactly.
    /// </summary>
    internal sealed class Helper
    {
        /// <summary>
        /// Create List<InboundFax> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<InboundFax></returns>
        public static IList<InboundFax> GetInboundFaxesFromReader(IDataReader dataReader)
        {
            // An empty reader yields an empty list, never null.
            IList<InboundFax> inboundFaxes = new List<InboundFax>();
            InboundFax entity = null;

            Logger.Instance.Info("GetInboundFaxesFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new InboundFax();

                entity.ID = dataReader.GetDBValue<string>("ID").ToGuid();
                entity.ProcessedDate = dataReader.GetDBValue<DateTime>("PROCESS_DATE");
                entity.HostName = dataReader.GetDBValue<string>("HOST_NAME");
                entity.CallerFaxNumber = dataReader.GetDBValue<string>("CALLER_FAX_NUMBER");
                entity.CallerAreaCode = dataReader.GetDBValue<int>("CALLER_AREA_CODE");
                entity.CallerRegionCode = dataReader.GetDBValue<string>("CALLER_REGION_CODE");
                entity.CallerCountryCode = dataReader.GetDBValue<int>("CALLER_COUNTRY_CODE");
                entity.CallerCSID = dataReader.GetDBValue<string>("CALLER_CSID");
                entity.CalledFaxNumber = dataReader.GetDBValue<string>("CALLED_FAX_NUMBER");
                entity.CalledDtmfDID = dataReader.GetDBValue<string>("CALLED_DTMF_DID");
                entity.RoutedTo = dataReader.GetDBValue<string>("ROUTED_TO");
                entity.FaxName = dataReader.GetDBValue<string>("FAX_NAME");
                entity.Subject = dataReader.GetDBValue<string>("SUBJECT");
                entity.PagesTransferred = dataReader.GetDBValue<int>("PAGES_TRANSFERRED");
                entity.AttachmentsCount = dataReader.GetDBValue<int>("ATTACH_COUNT");
                entity.CallDuration = dataReader.GetDBValue<int>("CALL_DURATION");
                entity.RoutedOCRText = dataReader.GetDBValue<string>("ROUTED_OCR_TEXT");
                entity.RoutingMechanism = dataReader.GetDBValue<int>("ROUTING_MECHANISM");
                // Casting an int to an enum never validates it, so a stored value outside
                // Resolution's members still produces an enum value with that number.
                entity.Resolution = (Resolution)dataReader.GetDBValue<int>("RESOLUTION");
                entity.Speed = dataReader.GetDBValue<int>("SPEED");
                entity.Line = dataReader.GetDBValue<int>("LINE");
                entity.LineType = (LineType)dataReader.GetDBValue<int>("LINE_TYPE");
                // The same unchecked cast applies; any stored integer becomes an EnumDataStoreType
                // value.
                entity.ArchiveTo = (LANDETRO.DorneNix.Common.EnumDataStoreType)dataReader.GetDBValue<int>("ARCHIVE_TO");
                // Status codes are cast without checks, so unknown codes pass through as raw
                // numbers.
                entity.StatusCode = (StatusCodeFax)dataReader.GetDBValue<int>("STATUS_CODE");
                entity.Information = dataReader.GetDBValue<string>("INFO");
                // Logs the INFO text of every row, so large result sets produce one log line per
                // fax.
                Logger.Instance.Info("inboundFax Information field " + entity.Information);
                inboundFaxes.Add(entity);
            }

            Logger.Instance.Info("GetInboundFaxesFromReader:: Build objects from command result ({0})", inboundFaxes.Count);

            return inboundFaxes;
        }

        /// <summary>
        /// Create List<OutboundFax> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<OutboundFax></returns>
        public static IList<OutboundFax> GetOutboundFaxesFromReader(IDataReader dataReader)
        {
            // An empty reader yields an empty list, never null.
            IList<OutboundFax> outboundFaxes = new List<OutboundFax>();
			OutboundFax entity = null;

            Logger.Instance.Info("GetOutboundFaxesFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new OutboundFax();

                entity.ID = dataReader.GetDBValue<string>("ID").ToGuid();
                entity.ProcessedDate = dataReader.GetDBValue<DateTime>("PROCESS_DATE");
                entity.HostName = dataReader.GetDBValue<string>("HOST_NAME");
                entity.CallerEmail = dataReader.GetDBValue<string>("CALLER_EMAIL");
                entity.CallerName = dataReader.GetDBValue<string>("CALLER_NAME");
                entity.CalledName = dataReader.GetDBValue<string>("CALLED_NAME");
                entity.CalledCompany = dataReader.GetDBValue<string>("CALLED_COMPANY");
                entity.CalledNumber = dataReader.GetDBValue<string>("CALLED_NUMBER");
                entity.CalledCSID = dataReader.GetDBValue<string>("CALLED_CSID");
                entity.CalledAreaCode = dataReader.GetDBValue<int>("CALLED_AREA_CODE");
                entity.CalledRegionCode = dataReader.GetDBValue<string>("CALLED_REGION_CODE");
                entity.CalledCountryCode = dataReader.GetDBValue<int>("CALLED_COUNTRY_CODE");
                entity.FaxName = dataReader.GetDBValue<string>("FAX_NAME");
                entity.FullSubject = dataReader.GetDBValue<string>("FULL_SUBJECT");
                entity.Subject = dataReader.GetDBValue<string>("SUBJECT");
                entity.TotalPages = dataReader.GetDBValue<int>("TOTAL_PAGES");
                entity.PagesTransferred = dataReader.GetDBValue<int>("PAGES_TRANSFERRED");
                entity.AttachmentsCount = dataReader.GetDBValue<int>("ATTACH_COUNT");
                entity.CallDuration = dataReader.GetDBValue<int>("CALL_DURATION");
                // An unchecked cast; unknown submission type numbers are kept as raw values.
                entity.SubmissionType = (SubmissionType)dataReader.GetDBValue<int>("SUBMISSION_TYPE");
                entity.Resolution = (Resolution)dataReader.GetDBValue<int>("RESOLUTION");
                entity.Speed = dataReader.GetDBValue<int>("SPEED");
                entity.Line = dataReader.GetDBValue<int>("LINE");
                entity.LineType = (LineType)dataReader.GetDBValue<int>("LINE_TYPE");
                entity.BillingCode = dataReader.GetDBValue<string>("BILLING_CODE");
                entity.Attempts = dataReader.GetDBValue<int>("ATTEMPTS");
                entity.ArchiveTo = (LANDETRO.DorneNix.Common.EnumDataStoreType)dataReader.GetDBValue<int>("ARCHIVE_TO");
                entity.SenderClip = dataReader.GetDBValue<string>("SENDER_CLIP");
                entity.FaxPages = dataReader.GetDBValue<int>("FAX_PAGES");
                entity.StatusCode = (StatusCodeFax)dataReader.GetDBValue<int>("STATUS_CODE");
                entity.Information = dataReader.GetDBValue<string>("INFO");
                // The job id is read as long, so the column must hold a 64-bit value.
                entity.JobID = dataReader.GetDBValue<long>("WSAPI_JOBID");
                Logger.Instance.Info("outboundFax Information field " + entity.Information);
                outboundFaxes.Add(entity);
            }

            Logger.Instance.Info("GetOutboundFaxesFromReader:: Build objects from command result ({0})", outboundFaxes.Count);

            return outboundFaxes;
        }

        /// <summary>
        /// Create List<OutboundFaxAttachment> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<OutboundFaxAttachment></returns>
        public static IList<OutboundFaxAttachment> GetOutboundFaxAttachmentsItemsFromReader(IDataReader dataReader)
        {
            IList<OutboundFaxAttachment> outboundFaxAttachments = new List<OutboundFaxAttachment>();
            OutboundFaxAttachment entity = null;

            Logger.Instance.Info("GetOutboundFaxAttachmentsItemsFromReader:: Build objects from command result");
            while (dataReader.Read())
            {
                entity = new OutboundFaxAttachment();

                // The attachment ID is taken from FAX_ID, so it is the owning fax's id. Several
                // attachments of one fax share the same ID.
                entity.ID = dataReader.GetDBValue<string>("FAX_ID").ToGuid();
                entity.AttachmentType = (AttachmentType)dataReader.GetDBValue<int>("ATTACHMENT_TYPE");
                entity.Filename = dataReader.GetDBValue<string>("FILE_NAME");
                entity.Size = dataReader.GetDBValue<int>("ATTACHMENT_SIZE");
                // The whole attachment body is loaded into memory for every row, so memory grows
                // with the total size of all attachments read.
                entity.Data = dataReader.GetDBValue<byte[]>("ATTACHMENT_DATA");
                // oldID is always reset to 0 for rows built from this reader.
                entity.oldID = 0;

                outboundFaxAttachments.Add(entity);
            }

            Logger.Instance.Info("GetOutboundFaxAttachmentsItemsFromReader:: Build objects from command result ({0})", outboundFaxAttachments.Count);

            return outboundFaxAttachments;
        }

        /// <summary>
        /// Create List<InboundFaxAttachment> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<InboundFaxAttachment></returns>
        public static IList<InboundFaxAttachment> GetInboundFaxAttachmentsItemsFromReader(IDataReader dataReader)
        {
            IList<InboundFaxAttachment> inboundFaxAttachments = new List<InboundFaxAttachment>();
            InboundFaxAttachment entity = null;

            Logger.Instance.Info("GetInboundFaxAttachmentsItemsFromReader:: Build objects from command result");
            while (dataReader.Read())
            {
                entity = new InboundFaxAttachment();

                // As for outbound attachments, ID holds the owning fax's id, shared by all of that
                // fax's attachments.
                entity.ID = dataReader.GetDBValue<string>("FAX_ID").ToGuid();
                entity.AttachmentType = (AttachmentType)dataReader.GetDBValue<int>("ATTACHMENT_TYPE");
                entity.Filename = dataReader.GetDBValue<string>("FILE_NAME");
                entity.Size = dataReader.GetDBValue<int>("ATTACHMENT_SIZE");
                // The full attachment data is held in memory per row.
                entity.Data = dataReader.GetDBValue<byte[]>("ATTACHMENT_DATA");
                entity.oldID = 0;

                inboundFaxAttachments.Add(entity);
            }

            Logger.Instance.Info("GetInboundFaxAttachmentsItemsFromReader:: Build objects from command result ({0})", inboundFaxAttachments.Count);

            return inboundFaxAttachments;
        }

        /// <summary>
        /// Create List<InboundSMS> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<InboundSMS></returns>
        public static IList<InboundSMS> GetInboundSMSFromReader(IDataReader dataReader)
        {
            // An empty reader yields an empty list, never null.
            IList<InboundSMS> inboundSMSObjects = new List<InboundSMS>();
            InboundSMS entity = null;

            Logger.Instance.Info("GetInboundSMSFromReader:: Build objects from command result");
            while (dataReader.Read())
            {
                entity = new InboundSMS();

                entity.ID = dataReader.GetDBValue<string>("ID").ToGuid();
                entity.ProcessedDate = dataReader.GetDBValue<DateTime>("PROCESS_DATE");
                entity.HostName = dataReader.GetDBValue<string>("HOST_NAME");
                entity.Sender = dataReader.GetDBValue<string>("SENDER");
                entity.SenderAreaCode = dataReader.GetDBValue<int>("SENDER_AREA_CODE");
                entity.SenderRegionCode = dataReader.GetDBValue<string>("SENDER_REGION_CODE");
                entity.SenderCountryCode = dataReader.GetDBValue<int>("SENDER_COUNTRY_CODE");
                // RECIPIENTS is stored in the singular Recipient property as a single string.
                entity.Recipient = dataReader.GetDBValue<string>("RECIPIENTS");
                entity.TotalCharacters = dataReader.GetDBValue<int>("TOTAL_CHARACTERS");
                entity.TotalMessages = dataReader.GetDBValue<int>("TOTAL_MESSAGES");
                entity.MessageText = dataReader.GetDBValue<string>("MESSAGE_TEXT");
                // An unchecked cast; unknown SMS status numbers are kept as raw values.
                entity.StatusCode = (StatusCodeSMS)dataReader.GetDBValue<int>("STATUS_CODE");
                entity.Information = dataReader.GetDBValue<string>("INFO");
                Logger.Instance.Info("inboundSMS Information field " + entity.Information);

                inboundSMSObjects.Add(entity);
            }
            Logger.Instance.Info("GetInboundSMSFromReader:: Build objects from command result ({0})", inboundSMSObjects.Count);

            return inboundSMSObjects;
        }

        /// <summary>
        /// Create List<OutboundSMS> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<OutboundSMS></returns>
        public static IList<OutboundSMS> GetOutboundSMSFromReader(IDataReader dataReader)
        {
            // An empty reader yields an empty list, never null.
            IList<OutboundSMS> outboundSMSObjects = new List<OutboundSMS>();
            OutboundSMS entity = null;

            Logger.Instance.Info("GetOutboundSMSFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new OutboundSMS();

                entity.ID = dataReader.GetDBValue<string>("ID").ToGuid();
                entity.ProcessedDate = dataReader.GetDBValue<DateTime>("PROCESS_DATE");
                entity.HostName = dataReader.GetDBValue<string>("HOST_NAME");
                entity.Sender = dataReader.GetDBValue<string>("SENDER");
                entity.RecipientAreaCode = dataReader.GetDBValue<int>("RECIPIENT_AREA_CODE");
                entity.RecipientRegionCode = dataReader.GetDBValue<string>("RECIPIENT_REGION_CODE");
                entity.RecipientCountryCode = dataReader.GetDBValue<int>("RECIPIENT_COUNTRY_CODE");
                entity.Recipient = dataReader.GetDBValue<string>("RECIPIENTS");
                entity.TotalCharacters = dataReader.GetDBValue<int>("TOTAL_CHARACTERS");
                entity.TotalMessages = dataReader.GetDBValue<int>("TOTAL_MESSAGES");
                entity.MessageText = dataReader.GetDBValue<string>("MESSAGE_TEXT");
                entity.SubmissionType = (SubmissionType)dataReader.GetDBValue<int>("SUBMISSION_TYPE");
                // Same unchecked status cast as for inbound messages.
                entity.StatusCode = (StatusCodeSMS)dataReader.GetDBValue<int>("STATUS_CODE");
                entity.JobID = dataReader.GetDBValue<long>("WSAPI_JOBID"); ;
                entity.Information = dataReader.GetDBValue<string>("INFO");
                Logger.Instance.Info("outboundSMS Information field " + entity.Information);

                outboundSMSObjects.Add(entity);
            }

            Logger.Instance.Info("GetOutboundSMSFromReader:: Build objects from command result ({0})", outboundSMSObjects.Count);

            return outboundSMSObjects;
        }

        /// <summary>
        /// Create FaxTrafficSummary from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>FaxTrafficSummary</returns>
        public static FaxTrafficSummary GetFaxActivitySummaryFromReader(IDataReader dataReader)
        {
			// This instance is what gets returned if the reader has no rows, so an empty result
			// yields a summary with default totals rather than null.
			FaxTrafficSummary faxTrafficSummary = new FaxTrafficSummary();

            Logger.Instance.Info("GetFaxActivitySummaryFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                // A fresh object replaces the default one, so fields come only from the row that
                // was read.
                faxTrafficSummary = new FaxTrafficSummary();
                faxTrafficSummary.TotalInboundFaxes = dataReader.GetDBValue<int>("TOTALINBOUNDFAXES");
                faxTrafficSummary.TotalInboundFaxPages = dataReader.GetDBValue<int>("TOTALINBOUNDFAXPAGES");
                faxTrafficSummary.TotalOutboundFaxes = dataReader.GetDBValue<int>("TOTALOUTBOUNDFAXES");
                faxTrafficSummary.TotalOutboundFaxPages = dataReader.GetDBValue<int>("TOTALOUTBOUNDFAXPAGES");
                // Only the first row is used; any further rows are left unread on the reader. The
                // query is expected to return a single aggregate row.
                break;
            }

            Logger.Instance.Info("GetFaxActivitySummaryFromReader:: Build objects from command result finished");

            return faxTrafficSummary;
        }

        /// <summary>
        /// Create List<DailyTrafficActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<DailyTrafficActivity></returns>
        public static IList<DailyTrafficActivity> GetTrafficGroupByDayFromReader(IDataReader dataReader)
        {
			IList<DailyTrafficActivity> faxActivityDaily = new List<DailyTrafficActivity>();
            DailyTrafficActivity entity = null;

            Logger.Instance.Info("GetTrafficGroupByDayFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new DailyTrafficActivity();
				
                // ACTIVITYDATE is expected to be the grouping day returned by the query; it is not
                // truncated here.
                entity.Date = dataReader.GetDBValue<DateTime>("ACTIVITYDATE");
                entity.TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND");
                entity.TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND");
                faxActivityDaily.Add(entity);
            }

            Logger.Instance.Info("GetTrafficGroupByDayFromReader:: Build objects from command result ({0})", faxActivityDaily.Count);

            return faxActivityDaily;
        }

        /// <summary>
        /// Create List<WeeklyTrafficActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<WeeklyTrafficActivity></returns>
        public static IList<WeeklyTrafficActivity> GetTrafficGroupByWeekFromReader(IDataReader dataReader)
        {
			IList<WeeklyTrafficActivity> faxActivityWeekly = new List<WeeklyTrafficActivity>();
            WeeklyTrafficActivity entity = null;

            Logger.Instance.Info("GetTrafficGroupByWeekFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new WeeklyTrafficActivity();

                // A week is identified by WEEKNO together with YR; the week number alone repeats
                // every year.
                entity.WeekNo = dataReader.GetDBValue<int>("WEEKNO");
                entity.Year = dataReader.GetDBValue<int>("YR");
                entity.TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND");
                entity.TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND");
                faxActivityWeekly.Add(entity);
            }

            Logger.Instance.Info("GetTrafficGroupByWeekFromReader:: Build objects from command result ({0})", faxActivityWeekly.Count);

            return faxActivityWeekly;
        }

        /// <summary>
        /// Create List<UserTrafficActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<UserTrafficActivity></returns>
        public static IList<UserTrafficActivity> GetTrafficGroupByUserFromReader(IDataReader dataReader)
        {
            IList<UserTrafficActivity> faxActivityUser = new List<UserTrafficActivity>();
            UserTrafficActivity entity = null;

            Logger.Instance.Info("GetTrafficGroupByUserFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new UserTrafficActivity();

                // USR is whatever user key the query groups by; it is stored as is.
                entity.User = dataReader.GetDBValue<string>("USR");
                entity.TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND");
                entity.TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND");
                faxActivityUser.Add(entity);
            }

            Logger.Instance.Info("GetTrafficGroupByUserFromReader:: Build objects from command result ({0})", faxActivityUser.Count);

            return faxActivityUser;
        }

        /// <summary>
        /// Create List<LineTrafficActivitySummary> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<LineTrafficActivitySummary></returns>
        public static IList<LineTrafficActivitySummary> GetTrafficGroupByLineSummary(IDataReader dataReader)
        {
            IList<LineTrafficActivitySummary> faxActivitySummaryLine = new List<LineTrafficActivitySummary>();

            Logger.Instance.Info("GetTrafficGroupByLineSummary:: Build objects from command result");

            while (dataReader.Read())
            {
                LineTrafficActivitySummary line = new LineTrafficActivitySummary();
                // One row per line is expected; duplicate LINE values produce separate entries
                // here, since no grouping is done.
                line.Line = dataReader.GetDBValue<int>("LINE");
                line.TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND");
                line.TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND");
                faxActivitySummaryLine.Add(line);
            }

            Logger.Instance.Info("GetTrafficGroupByLineSummary:: Build objects from command result finished");

            return faxActivitySummaryLine;
        }

        /// <summary>
        /// Create List<LineAndDayTrafficActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<LineAndDayTrafficActivity></returns>
        public static IList<LineAndDayTrafficActivity> GetTrafficGroupByLineAndDayFromReader(IDataReader dataReader)
        {
            IList<LineAndDayTrafficActivity> faxActivityLineDaily = new List<LineAndDayTrafficActivity>();
            // Groups rows by LINE. Rows for one line need not be adjacent in the result set; each
            // row is appended to its line's list, so per-line lists keep the reader's row order.
            IDictionary<int, IList<DailyTrafficActivity>> dtLines = new Dictionary<int, IList<DailyTrafficActivity>>();
            DailyTrafficActivity dli = null;

            Logger.Instance.Info("GetTrafficGroupByLineAndDayFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                IList<DailyTrafficActivity> dts;
                int line = dataReader.GetDBValue<int>("LINE");

                // First sighting of a line creates its list. Later rows with the same line reuse
                // it, so duplicate line values merge into one group rather than throwing on Add.
                if (dtLines.ContainsKey(line))
                {
                    dts = dtLines[line];
                }
                else
                {
                    dts = new List<DailyTrafficActivity>();
                    dtLines.Add(new KeyValuePair<int, IList<DailyTrafficActivity>>(line, dts));
                }

                dli = new DailyTrafficActivity
                {
					Date = dataReader.GetDBValue<DateTime>("ACTIVITYDATE"),
                    TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND"),
                    TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND"),
                };

                dts.Add(dli);
            }

            // One output item per distinct line. The output order follows dictionary enumeration,
            // which is not a guaranteed sort, so callers that need lines in order must sort them.
            // An empty reader gives an empty list.
            foreach (int line in dtLines.Keys)
            {
                faxActivityLineDaily.Add(new LineAndDayTrafficActivity()
                {
                    Line = line,
                    Activities = dtLines[line]
                });
            }

            Logger.Instance.Info("GetTrafficGroupByLineAndDayFromReader:: Build objects from command result ({0})", faxActivityLineDaily.Count);

            return faxActivityLineDaily;
        }

        /// <summary>
        /// Create List<LineAndWeekTrafficActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<LineAndWeekTrafficActivity></returns>
        public static IList<LineAndWeekTrafficActivity> GetTrafficGroupByLineAndWeekFromReader(IDataReader dataReader)
        {
            IList<LineAndWeekTrafficActivity> faxActivityLineWeekly = new List<LineAndWeekTrafficActivity>();
            // Same grouping as the daily version, keyed by LINE with week rows collected per line
            // in reader order.
            IDictionary<int, IList<WeeklyTrafficActivity>> dtLines = new Dictionary<int, IList<WeeklyTrafficActivity>>();
            WeeklyTrafficActivity dli = null;

            Logger.Instance.Info("GetTrafficGroupByLineAndWeekFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                IList<WeeklyTrafficActivity> dts;
                int line = dataReader.GetDBValue<int>("LINE");

                // Repeated line values share one list, so a line appears once in the output
                // however many weeks it has.
                if (dtLines.ContainsKey(line))
                {
                    dts = dtLines[line];
                }
                else
                {
                    dts = new List<WeeklyTrafficActivity>();
                    dtLines.Add(new KeyValuePair<int, IList<WeeklyTrafficActivity>>(line, dts));
                }

                dli = new WeeklyTrafficActivity
                {
                    WeekNo = dataReader.GetDBValue<int>("WEEKNO"),
                    Year = dataReader.GetDBValue<int>("YR"),
                    TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND"),
                    TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND"),
                };

                dts.Add(dli);
            }

            // Output order is dictionary enumeration order, not a guaranteed line order.
            foreach (int line in dtLines.Keys)
            {
                faxActivityLineWeekly.Add(new LineAndWeekTrafficActivity()
                {
                    Line = line,
                    Activities = dtLines[line]
                });
            }

            Logger.Instance.Info("GetTrafficGroupByLineAndWeekFromReader:: Build objects from command result ({0})", faxActivityLineWeekly.Count);

            return faxActivityLineWeekly;
        }

        /// <summary>
        /// Create List<LineAndUserTrafficActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<LineAndUserTrafficActivity></returns>
        public static IList<LineAndUserTrafficActivity> GetTrafficGroupByLineAndUserFromReader(IDataReader dataReader)
        {
            IList<LineAndUserTrafficActivity> faxActivityLineUser = new List<LineAndUserTrafficActivity>();
            // Same grouping, keyed by LINE with user rows collected per line.
            IDictionary<int, IList<UserTrafficActivity>> dtLines = new Dictionary<int, IList<UserTrafficActivity>>();
            UserTrafficActivity dli = null;

            Logger.Instance.Info("GetTrafficGroupByLineAndUserFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                IList<UserTrafficActivity> dts;
                int line = dataReader.GetDBValue<int>("LINE");

                // Repeated line values share one list; a user can appear in several lines' lists.
                if (dtLines.ContainsKey(line))
                {
                    dts = dtLines[line];
                }
                else
                {
                    dts = new List<UserTrafficActivity>();
                    dtLines.Add(new KeyValuePair<int, IList<UserTrafficActivity>>(line, dts));
                }

                dli = new UserTrafficActivity
                {
					User = dataReader.GetDBValue<string>("USR"),
                    TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND"),
                    TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND"),
                };

                dts.Add(dli);
            }

            // One result per distinct line; order is not guaranteed sorted.
            foreach (int line in dtLines.Keys)
            {
                faxActivityLineUser.Add(new LineAndUserTrafficActivity()
                {
                    Line = line,
                    Activities = dtLines[line]
                });
            }

            Logger.Instance.Info("GetTrafficGroupByLineAndWeekFromReader:: Build objects from command result ({0})", faxActivityLineUser.Count);

            return faxActivityLineUser;
        }

        /// <summary>
        /// Create List<LineAndStatusTrafficActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<LineAndStatusTrafficActivity></returns>
        public static IList<LineAndStatusTrafficActivity> GetTrafficGroupByLineAndStatusFromReader(IDataReader dataReader)
        {
            IList<LineAndStatusTrafficActivity> faxActivityLineStatus = new List<LineAndStatusTrafficActivity>();
            // Same grouping, keyed by LINE with one entry per status code row.
            IDictionary<int, IList<StatusTrafficActivity>> dtLines = new Dictionary<int, IList<StatusTrafficActivity>>();
            StatusTrafficActivity dli = null;

            Logger.Instance.Info("GetTrafficGroupByLineAndStatusFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                IList<StatusTrafficActivity> dts;
                int line = dataReader.GetDBValue<int>("LINE");

                // Repeated line values share one list, so all status rows of a line end up
                // together.
                if (dtLines.ContainsKey(line))
                {
                    dts = dtLines[line];
                }
                else
                {
                    dts = new List<StatusTrafficActivity>();
                    dtLines.Add(new KeyValuePair<int, IList<StatusTrafficActivity>>(line, dts));
                }

                dli = new StatusTrafficActivity
                {
                    StatusCode = dataReader.GetDBValue<int>("STATUS_CODE"),
                    TotalInbound = dataReader.GetDBValue<int>("TOTALINBOUND"),
                    TotalOutbound = dataReader.GetDBValue<int>("TOTALOUTBOUND"),
                };

                dts.Add(dli);
            }

            // One result per distinct line; order is not guaranteed sorted.
            foreach (int line in dtLines.Keys)
            {
                faxActivityLineStatus.Add(new LineAndStatusTrafficActivity()
                {
                    Line = line,
                    Activities = dtLines[line]
                });
            }

            Logger.Instance.Info("GetTrafficGroupByLineAndStatusFromReader:: Build objects from command result ({0})", faxActivityLineStatus.Count);

            return faxActivityLineStatus;
        }

        /// <summary>
        /// Create List<DailyStatusActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<DailyStatusActivity></returns>
        public static IList<DailyStatusActivity> GetStatusGroupByDayFromReader(IDataReader dataReader)
        {
            IList<DailyStatusActivity> faxActivityDaily = new List<DailyStatusActivity>();
            DailyStatusActivity entity = null;

            Logger.Instance.Info("GetStatusGroupByDayFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new DailyStatusActivity();

                // Success and fail totals come directly from the query; no total is derived here.
                entity.Date = dataReader.GetDBValue<DateTime>("ACTIVITYDATE");
                entity.TotalSuccess = dataReader.GetDBValue<int>("TOTALSUCCESS");
                entity.TotalFail = dataReader.GetDBValue<int>("TOTALFAIL");
                faxActivityDaily.Add(entity);
            }

            Logger.Instance.Info("GetStatusGroupByDayFromReader:: Build objects from command result ({0})", faxActivityDaily.Count);

            return faxActivityDaily;
        }

        /// <summary>
        /// Create List<WeeklyStatusActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<WeeklyStatusActivity></returns>
        public static IList<WeeklyStatusActivity> GetStatusGroupByWeekFromReader(IDataReader dataReader)
        {
            IList<WeeklyStatusActivity> faxActivityWeekly = new List<WeeklyStatusActivity>();
            WeeklyStatusActivity entity = null;

            Logger.Instance.Info("GetStatusGroupByWeekFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new WeeklyStatusActivity();

                // WEEKNO pairs with YR to identify a week across years.
                entity.WeekNo = dataReader.GetDBValue<int>("WEEKNO");
                entity.Year = dataReader.GetDBValue<int>("YR");
                entity.TotalSuccess = dataReader.GetDBValue<int>("TOTALSUCCESS");
                entity.TotalFail = dataReader.GetDBValue<int>("TOTALFAIL");
                faxActivityWeekly.Add(entity);
            }

            Logger.Instance.Info("GetStatusGroupByWeekFromReader:: Build objects from command result ({0})", faxActivityWeekly.Count);

            return faxActivityWeekly;
        }

        /// <summary>
        /// Create List<UserStatusActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<UserStatusActivity></returns>
        public static IList<UserStatusActivity> GetStatusGroupByUserFromReader(IDataReader dataReader)
        {
            IList<UserStatusActivity> faxActivityUser = new List<UserStatusActivity>();
            UserStatusActivity entity = null;

            Logger.Instance.Info("GetStatusGroupByUserFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new UserStatusActivity();

                entity.User = dataReader.GetDBValue<string>("USR");
                entity.TotalSuccess = dataReader.GetDBValue<int>("TOTALSUCCESS");
                entity.TotalFail = dataReader.GetDBValue<int>("TOTALFAIL");
                faxActivityUser.Add(entity);
            }

            Logger.Instance.Info("GetStatusGroupByUserFromReader:: Build objects from command result ({0})", faxActivityUser.Count);

            return faxActivityUser;
        }

        /// <summary>
        /// Create List<LineStatusActivity> from IDataReader
        /// </summary>
        /// <param name="dataReader">IDataReader</param>
        /// <returns>List<LineStatusActivity></returns>
        public static IList<LineStatusActivity> GetStatusGroupByLineFromReader(IDataReader dataReader)
        {
            IList<LineStatusActivity> faxActivityLine = new List<LineStatusActivity>();
            LineStatusActivity entity = null;

            Logger.Instance.Info("GetStatusGroupByLineFromReader:: Build objects from command result");

            while (dataReader.Read())
            {
                entity = new LineStatusActivity();

                // Rows are not merged, so a line repeated in the result appears more than once.
                entity.Line = dataReader.GetDBValue<int>("LINE");
                entity.TotalSuccess = dataReader.GetDBValue<int>("TOTALSUCCESS");
                entity.TotalFail = dataReader.GetDBValue<int>("TOTALFAIL");
                faxActivityLine.Add(entity);
            }

            Logger.Instance.Info("GetStatusGroupByLineFromReader:: Build objects from command result ({0})", faxActivityLine.Count);

            return faxActivityLine;
        }

        /// <summary>
        /// Determines the type of attachment based on its name in Archiving DB
        /// </summary>
        /// <param name="sFileName">string</param>
        /// <returns>attachment type</returns>
        public static int GetAttachmentType(string sFileName)
        {
            // Order matters here: a name containing ".fax", or ".tif" without ".tg4", is a fax.
            // Only a ".tif" name that also contains ".tg4" falls through to Tiff below. IndexOf
            // matches anywhere in the name, not only at the end, so "a.tif.pdf" is treated as a
            // fax. The search is case-sensitive, so "SCAN.TIF" matches none of the checks and
            // returns -1. A null sFileName throws before any check runs.
            if (sFileName.IndexOf(".fax") != -1 || (sFileName.IndexOf(".tif") != -1 && sFileName.IndexOf(".tg4") == -1))
                return (int)AttachmentType.TIF3;

            else if (sFileName.IndexOf(".tif") != -1)
                return (int)AttachmentType.TIF4;

            else if (sFileName.IndexOf(".pdf") != -1)
                return (int)AttachmentType.PDF;

            else if (sFileName.IndexOf(".txt") != -1)
                return (int)AttachmentType.TXT;

            // Reached when no known extension appears in the name. Callers must handle -1, which
            // is not an AttachmentType value the shown code returns elsewhere.
            return -1;
        }

    }
}
