using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.ServiceModel;
using System.Text;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.WebServiceWrapper.Models;
using LANDETRO.FM.ML.WSAPI.FMDataContract;

namespace LANDETRO.DorneNix.WebServiceWrapper
{
    public class Fax
    {
        /// <summary>
        /// Sent as ApplicationID with every call. SMS carries the same value, so change both
        /// together.
        /// </summary>
        const string FMWEBCLIENTAPPLICATIONID = "{a4b545b9-1ca3-4929-add0-072a9912bb10}";
        readonly string _url;
        ILogger _logger;

        public Fax(string url, ILogger logger)
        {
            _url = url;
            _logger = logger;
        }
        
        /// <summary>
        /// Validates in a fixed order: recipients, then body or attachments, then schedule date.
        /// The first failed check returns that error without contacting the service.
        /// </summary>
        public FaxResult SendFax (string username, string password, List<UserDetails> recipients, 
            List<FileData> faxFiles, CoverPageDetailsModel coverPage, FaxPriority priority, 
            FaxResolution resolution, FaxSchedule schedule, string billingCode, DateTime? scheduledDate = null)
        {
            if (recipients == null || recipients.Count == 0)
            {
                return new FaxResult()
                {
                    Error = ErrorCode.NoRecipients
                };
            }

            
            // A fax with no files is allowed only when the cover page has Content, which becomes
            // the body file below.
            if (faxFiles == null || faxFiles.Count == 0)
            {
                //No attachment client has provided only one file in content which must be converted to message body file.
                if (coverPage == null || String.IsNullOrEmpty(coverPage.Content))
                    return new FaxResult()
                    {
                        Error = ErrorCode.NoBodyOrAttachmentFile
                    };
            }
            // A scheduled send needs a date. For Immediate sends, scheduledDate is ignored even
            // when given.
            if (schedule == FaxSchedule.Scheduled && scheduledDate == null)
            {
                return new FaxResult()
                {
                    Error = ErrorCode.InvalidScheduleDate
                };
            }

            var messageDetails = new MessageDetails()
            {
                Priority = priority,
                Resolution = resolution,
                Attachments = faxFiles,
                BillingCode = billingCode
            };

            if (coverPage != null)
            {
                if (!String.IsNullOrEmpty(coverPage.Subject))
                    messageDetails.Subject = coverPage.Subject;

                if (!String.IsNullOrEmpty(coverPage.Name))
                    messageDetails.Coverpage = coverPage.Name;

                if (!String.IsNullOrEmpty(coverPage.Content))
                {
                    // The UTF-8 preamble (3 bytes, EF BB BF) goes before the text. For example,
                    // "Hi" gives a 5-byte file.
                    var bytes = Encoding.UTF8.GetBytes(coverPage.Content);

                    var preambleBytes = Encoding.UTF8.GetPreamble();
                    var codeSegment = new byte[preambleBytes.Length + bytes.Length];
                    System.Buffer.BlockCopy(preambleBytes, 0, codeSegment, 0, preambleBytes.Length);
                    System.Buffer.BlockCopy(bytes, 0, codeSegment, preambleBytes.Length, bytes.Length);
                    messageDetails.MessageBodyFile = new FileData()
                    {
                        Data = codeSegment,
                        Filename = "CoverPageBody.txt"
                    };
                }
            }

            if (schedule == FaxSchedule.Scheduled && scheduledDate != null)
            {
                messageDetails.Schedule = scheduledDate.Value;
            }
            
            // Any exception from channel setup, the call or Dispose is logged and reported as
            // Failure.
            try
            {
                using (var wrapper = new WebServiceFactory<IFMSendReceive>(_url))
                {
                    var fmUser = new FMUser()
                    {
                        Email = username,
                        Password = password,
                        ApplicationID = FMWEBCLIENTAPPLICATIONID
                    };
                    var userDetails = new UserDetails()
                    {
                        Email = username
                    };

                    FaxJobID[] jobIds;
                    // The service result is cast to ErrorCode by number, so ErrorCode values must
                    // keep the service's numbering.
                    var result = wrapper.ObjectChannel.SendFax(fmUser, userDetails, recipients, messageDetails, out jobIds);

                    return new FaxResult()
                    {
                        Error = (ErrorCode)result,
                        FaxJobIds = jobIds
                    };
                }
            }
            catch (Exception ex)
            {
                // A logger is optional. Without one, the failure is reported only through the
                // returned code.
                if (_logger != null)
                    _logger.Error("Fax.SendFax::Exception: failed to send fax. ", ex);
            }
            return new FaxResult()
            {
                Error = ErrorCode.Failure
            };
            
        }
        /// <summary>
        /// Each string becomes a fax-number-only recipient. A null array throws, and an empty array
        /// gives an empty list.
        /// </summary>
        List<UserDetails> GetFaxJobRecipients(string[] faxRecipients)
        {
            if (faxRecipients == null)
                throw new ArgumentNullException("faxRecipients");

            var recipients = new List<UserDetails>();
            foreach (var recipient in faxRecipients)
            {
                //case only fax addresses considered.
                recipients.Add(new UserDetails() { FaxNumber = recipient });
            }
            return recipients;
        }        
    }
}
