using System;
using System.Collections.Generic;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;
using System.ServiceModel;

namespace LANDETRO.FM.ML.WSAPI
{
    /// <summary>
    /// With InstanceContextMode.Single, one object serves every call. The engine and authenticator
    /// set here are therefore shared by all concurrent requests.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, Namespace = "DorneNix")]
    public class FMSMSSendReceive : FMServiceBase, IFMSMSSendReceive
    {
        protected ISendFax m_sendengine;

        public FMSMSSendReceive(ISendFax SendEngine, IUserAuthentication Authenticator)
        {
            m_authenticator = Authenticator;
            m_sendengine = SendEngine;

            // Init is skipped for an authenticator that is already initialized, so a shared one is
            // reused as it is.
            if (!m_authenticator.isInitialized)
            {
                m_authenticator.Init();
            }
        }

        ~FMSMSSendReceive()
        {
            if (m_authenticator.isInitialized)
            {
                m_authenticator.Close();
            }
        }

        public FMResult SendSMS(FMUser user, UserDetails senderdetails, List<UserDetails> recipients, SMSMessageDetails messagedetails, out JobID[] jobids)
        {
            _log.Info(">>SendSMS");

            // Set to null first so that every early return hands back null job IDs.
            jobids = null;

            if (senderdetails == null)
            {
                return FMResult.NoSender;
            }
            if (recipients == null)
            {
                return FMResult.NoRecipients;
            }
            if (messagedetails == null)
            {
                return FMResult.NoSMSBody;
            }

            // Null arguments are rejected before authentication and never reach the authenticator.
            // An empty recipient list is reported only after the user passes.
            CallerSource source;
            if (!validateFMUser(user, out source))
            {
                _log.Warn("SendSMS::WSAPI User Authentication failed");
                return FMResult.UserNotValid;
            }

            if (recipients.Count <= 0)
            {
                _log.Warn("SendSMS:: No Recipients");
                return FMResult.NoRecipients;
            }

            if (string.IsNullOrEmpty(senderdetails.Email))
            {
                _log.Warn("SendSMS:: Sender email not set!");
                return FMResult.NoSenderEmail;
            }

            // OK, good enough, try sending
            FMResult res = m_sendengine.SendSMSJob(source, senderdetails, recipients, messagedetails, out jobids);
            _log.InfoFormat("<<SendSMS Result:{0}", res.ToString());

            return res;
        }




    }
}
