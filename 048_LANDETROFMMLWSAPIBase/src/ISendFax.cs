using System.Collections.Generic;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using LANDETRO.FM.ML.WSAPI.Base;

namespace LANDETRO.FM.ML.WSAPI.Base
{
    /// <summary>
    /// Interface containing the methods to send a Fax. 
    /// </summary>
    public interface ISendFax
    {
        /// <summary>
        /// Init takes the status store that the send calls rely on, so it comes before SendFaxJob
        /// or SendSMSJob.
        /// </summary>
        bool Init(IDBSendingFaxes DBEngine);

        /// <summary>
        /// One FaxJobID is returned per created job through faxjobids; the FMResult carries the
        /// overall outcome. username is the web-service user that owns the jobs.
        /// </summary>
        FMResult SendFaxJob(CallerSource source, string username, UserDetails senderdetails, List<UserDetails> recipients, MessageDetails messagedetails, out FaxJobID[] faxjobids);

        FMResult SendSMSJob(CallerSource source,UserDetails senderdetails, List<UserDetails> recipients, SMSMessageDetails messagedetails, out JobID[] jobids);

    }
}
