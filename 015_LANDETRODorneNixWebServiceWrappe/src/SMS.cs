using System;
using System.Linq;
using LANDETRO.Common.Logging;
using LANDETRO.DorneNix.WebServiceWrapper.Models;
using LANDETRO.FM.ML.WSAPI.FMDataContract;

namespace LANDETRO.DorneNix.WebServiceWrapper
{
    /// <summary>
    /// Failures here end in SystemError, while Fax uses Failure for the same case.
    /// </summary>
    public class SMS
    {
        const string FMWEBCLIENTAPPLICATIONID = "{a4b545b9-1ca3-4929-add0-072a9912bb10}";
        readonly string _url;
        ILogger _logger;

        public SMS(string url, ILogger logger)
        {
            _url = url;
            _logger = logger;
        }
        /// <summary>
        /// A null to makes Select throw inside the try, which returns SystemError. An empty array
        /// is still sent to the service.
        /// </summary>
        public Result SendSMS(string username, string password, string[] to, string message)
        {
            try
            {
                using (var wrapper = new WebServiceFactory<IFMSMSSendReceive>(_url))
                {
                    // Each number becomes an SMS-only recipient. The sender is identified by email
                    // only.
                    var recipients = to.Select(s => new UserDetails() { SMSNumber = s }).ToList();
                    JobID[] jobIds;
                    var dorneNixResult = wrapper.ObjectChannel.SendSMS(new FMUser()
                                                                {
                                                                    ApplicationID = FMWEBCLIENTAPPLICATIONID,
                                                                    Email = username,
                                                                    Password = password
                                                                },
                                                           new UserDetails() { Email = username },
                                                           recipients,
                                                           new SMSMessageDetails() { MessageContent = message },
                                                           out jobIds);
                    ErrorCode result;
                    // TryParse matches the service result by its enum name, not by its number, so
                    // the names must match ErrorCode names.
                    Enum.TryParse<ErrorCode>(dorneNixResult.ToString(), out result);
                    return new Result()
                    {
                        Error = result
                    };
                }
            }
            catch (Exception ex)
            {
                if (_logger != null)
                    _logger.Error("SMS.SendSMS::Exception: failed to send sms. ", ex);
            }
            return new Result()
            {
                Error = ErrorCode.SystemError
            };
        }
    }
}
