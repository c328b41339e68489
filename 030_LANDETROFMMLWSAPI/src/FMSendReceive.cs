/*
 * Exposes a fax web service: sending faxes, listing and fetching received faxes, deleting them,
 * reading the status of faxes being sent, and looking up the caller's account. Each public
 * operation first sets its out parameters to null and checks the caller, then hands the work to
 * one of three injected engines: a received-fax store, a sending-fax store or a fax sender. Store
 * records are copied into service-facing types by two protected mappers, and every outcome is
 * reported as an FMResult code. The one service object shares these engines and the authenticator
 * across all calls; the authenticator is initialized in the constructor and closed in the
 * finalizer.
 */
using System;
using System.Collections.Generic;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;
using System.IO;
using System.ServiceModel;

namespace LANDETRO.FM.ML.WSAPI
{
    /// <summary>
    /// InstanceContextMode.Single makes WCF use this one object for every request, so the engine
    /// fields and the authenticator are shared by all callers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, Namespace = "DorneNix")]
    public class FMSendReceive : FMServiceBase, IFMSendReceive
    {
        /// <summary>
        /// Received-fax store used for listing, fetching the next fax and deleting.
        /// </summary>
        protected IDBReceiveFaxes m_dbrecengine;
        /// <summary>
        /// Sending-fax store used only for status lookups; GetSendingFaxStatusUpdates checks it for
        /// null before use.
        /// </summary>
        protected IDBSendingFaxes m_dbsendengine;
        protected ISendFax m_sendfaxengine;

        // use pageing from DB for CheckForUnreadFaxes() method
        private const bool USEPAGING = true;
        /// <summary>
        /// Passed with USEPAGING to the received-fax listing; how the page is applied is up to the
        /// store.
        /// </summary>
        private const int PAGESIZE = 100;

        /// <summary>
        /// The authenticator must not be null, because its state is read here; Init runs only when
        /// it is not yet initialized, so an already initialized authenticator is reused as it is.
        /// </summary>
        public FMSendReceive(IDBReceiveFaxes DbFaxReceiveEngine, IDBSendingFaxes DBFaxSendingEngine, ISendFax SendFaxEngine, IUserAuthentication Authenticator)
        {
            m_dbrecengine = DbFaxReceiveEngine;
            m_dbsendengine = DBFaxSendingEngine;
            m_authenticator = Authenticator;
            m_sendfaxengine = SendFaxEngine;

            if (!m_authenticator.isInitialized)
            {
                m_authenticator.Init();
            }
        }

        /// <summary>
        /// Runs when the garbage collector finalizes the object, so when the authenticator is
        /// closed is not predictable.
        /// </summary>
        ~FMSendReceive()
        {
            if (m_authenticator.isInitialized)
            {
                m_authenticator.Close();
            }
        }

        /// <summary>
        /// Null arguments are checked before authentication, so each one returns its own code
        /// without contacting the authenticator; faxjobids stays null on every early return.
        /// </summary>
        public FMResult SendFax(FMUser user, UserDetails senderdetails, List<UserDetails> recipients, MessageDetails messagedetails, out FaxJobID[] faxjobids)
        {
            _log.Info(">>SendFax");

            faxjobids = null;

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
                return FMResult.NoBodyOrAttachmentFile;
            }

            CallerSource source;
            // This overload also yields the caller source, which is passed to the send engine
            // together with the user's email.
            if (!validateFMUser(user, out source))
            {
                _log.Warn("SendFax::WSAPI User Authentication failed");
                return FMResult.UserNotValid;
            }

            // A null recipient list was already caught above; an empty list is only caught here,
            // after authentication, and returns the same NoRecipients code.
            if (recipients.Count <= 0)
            {
                _log.Warn("SendFax:: No Recipients");
                return FMResult.NoRecipients;
            }

            if (string.IsNullOrEmpty(senderdetails.Email))
            {
                _log.Warn("SendFax:: Sender email not set!");
                return FMResult.NoSenderEmail;
            }

            // OK, good enough, try sending
            FMResult res = m_sendfaxengine.SendFaxJob(source, user.Email, senderdetails, recipients, messagedetails, out faxjobids);
            _log.InfoFormat("<<SendFax Result:{0}", res.ToString());

            return res;
        }


        /// <summary>
        /// Lists the faxes returned by GetAllFaxesForUser for the user's email, with paging on, and
        /// converts each one. On a store failure receivedfaxes stays null and DBError is returned.
        /// </summary>
        public FMResult CheckForUnreadFaxes(FMUser user, out ReceivedFaxDetails[] receivedfaxes)
        {
            receivedfaxes = null;

            _log.Info(">> CheckForUnreadFaxes");

            if (user != null && validateFMUser(user))
            {
                DBReceivedFax[] recs = null;
                if (!m_dbrecengine.GetAllFaxesForUser(user.Email, out recs, USEPAGING, PAGESIZE))
                {
                    _log.ErrorFormat("CheckForUnreadFaxes for '{0}' failed", user.Email);
                    return FMResult.DBError;
                }

                // A null record becomes a null element instead of being skipped, because
                // toReceivedFaxDetails returns null for it, so the array length always equals
                // recs.Length.
                receivedfaxes = new ReceivedFaxDetails[recs.Length];

                int q = 0;
                foreach (DBReceivedFax fax in recs)
                {
                    receivedfaxes[q++] = toReceivedFaxDetails(fax);
                }

                // q ends equal to recs.Length, so this logs the number of records returned.
                _log.InfoFormat("<< CheckForUnreadFaxes {0} faxes", q);
            }
            else
            {
                _log.Error("<< CheckForUnreadFaxes - User not valid");
                return FMResult.UserNotValid;
            }

            return FMResult.Success;
        }

        /// <summary>
        /// Copies the record's ID, page count, receive time, DTMF and remote ID into the service
        /// type; a null record gives null.
        /// </summary>
        protected ReceivedFaxDetails toReceivedFaxDetails(DBReceivedFax fax)
        {
            if (fax == null) return null;
            ReceivedFaxDetails ret = new ReceivedFaxDetails();
            ret.FaxUID = fax.ID;
            ret.NosPages = fax.Pages;
            ret.WhenReceived = fax.ReceivedTime;
            // Only Low maps to Normal; every other stored resolution maps to High.
            ret.Resolution = fax.Resolution == DBFaxResolution.Low ? FaxResolution.Normal : FaxResolution.High;
            ret.DTMF_DID = fax.DTMF;
            ret.RemoteID = fax.RemoteID;
            return ret;
        }

        /// <summary>
        /// Asks the store for the next fax with no search criterion and loads its image file whole
        /// into memory. The result is UserNotValid, DBError, NoFaxFound, FaxImageNotFound or
        /// Success; only Success guarantees that both outputs are complete.
        /// </summary>
        public FMResult GetNextFax(FMUser user, out ReceivedFaxDetails faxdetails, out FileData fax)
        {
            fax = null;
            faxdetails = null;

            _log.Info(">> GetNextFax");

            // validate user
            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserNotValid;
            }

            // get the oldest received fax for this user
            DBReceivedFax recfax = null;
            if (!m_dbrecengine.GetNextFaxForUser(user.Email, NextFaxSearchCriteria.None, null, out recfax))
            {
                _log.Error("<< GetNextFax - DB Error");
                return FMResult.DBError;
            }

            if (recfax != null)
            {
                // make return data
                faxdetails = toReceivedFaxDetails(recfax);

                fax = new FileData();
                try
                {
                    // Only the file name is returned to the caller; for example "C:\faxes\123.tif"
                    // becomes "123.tif".
                    fax.Filename = Path.GetFileName(recfax.ImageFileName);
                    _log.InfoFormat("GetNextFax:: Fetching fax {0}", recfax.ImageFileName);
                    fax.Data = File.ReadAllBytes(recfax.ImageFileName);
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("GetNextFax:: exception while reading fax image data, exception: '{0}'", e.Message);
                    // faxdetails and a partly filled fax object stay set on this path even though
                    // the call reports failure.
                    return FMResult.FaxImageNotFound;
                }
            }
            else
            {
                // no faxes available for this user
                return FMResult.NoFaxFound;
            }

            _log.Info("<< GetNextFax");
            return FMResult.Success;
        }

        /// <summary>
        /// Same flow as GetNextFax, but the store searches by DTMF or remote ID for criteriavalue;
        /// unlike GetNextFax, it logs nothing on entry or on a store failure.
        /// </summary>
        public FMResult GetNextFaxByCriteria(FMUser user, SearchCriteria criteria, string criteriavalue, out ReceivedFaxDetails faxdetails, out FileData fax)
        {
            fax = null;
            faxdetails = null;


            // validate user
            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserNotValid;
            }

            // get the oldest received fax for this user
            DBReceivedFax recfax = null;

            // Only SearchCriteria.DTMF maps to DTMF; every other value searches by remote ID.
            Base.NextFaxSearchCriteria newcriteria = (criteria == SearchCriteria.DTMF) ? Base.NextFaxSearchCriteria.DTMF : Base.NextFaxSearchCriteria.RemoteID;
            if (!m_dbrecengine.GetNextFaxForUser(user.Email, newcriteria, criteriavalue, out recfax))
            {
                return FMResult.DBError;
            }

            if (recfax != null)
            {
                // make return data
                faxdetails = toReceivedFaxDetails(recfax);

                fax = new FileData();
                try
                {
                    fax.Filename = Path.GetFileName(recfax.ImageFileName);
                    _log.InfoFormat("GetNextFaxByCriteria:: Fetching fax {0}", recfax.ImageFileName);
                    fax.Data = File.ReadAllBytes(recfax.ImageFileName);
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("GetNextFaxByCriteria:: exception while reading fax image data, exception: '{0}'", e.Message);
                    return FMResult.FaxImageNotFound;
                }
            }
            else
            {
                // no faxes available for this user
                return FMResult.NoFaxFound;
            }
            return FMResult.Success;
        }

        /// <summary>
        /// Deletion is scoped to the validated user's email; any false return from the store is
        /// reported as DBError.
        /// </summary>
        public FMResult DeleteFax(FMUser user, long FaxID)
        {
            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserNotValid;
            }

            if (!m_dbrecengine.DeleteFax(user.Email, FaxID, true))
            {
                return FMResult.DBError;
            }

            return FMResult.Success;
        }

        /// <summary>
        /// Looks up a send job by the user's email and job ID and converts it; FaxStatus is null on
        /// every failure path.
        /// </summary>
        public FMResult GetSendingFaxStatusUpdates(FMUser user, long FaxJobID, out FaxSendingStatus FaxStatus)
        {
            FaxStatus = null;

            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserNotValid;
            }

            // A service built without a sending store answers here with DBError instead of failing
            // on the lookup.
            if (m_dbsendengine == null)
            {
                _log.Error("GetSendingFaxStatusUpdates:: Sending DB is null");
                return FMResult.DBError;
            }

            DBFaxSendStatus rfstatus;
            if (!m_dbsendengine.getSendingFaxStatus(user.Email, FaxJobID, out rfstatus))
            {
                _log.Error("GetSendingFaxStatusUpdates:: failed reading data from DB");
                return FMResult.DBError;
            }

            // make return data
            FaxStatus = toFaxSendingStatus(rfstatus);

            return FMResult.Success;
        }



        // used by method above
        protected FaxSendingStatus toFaxSendingStatus(DBFaxSendStatus status)
        {
            if (status == null)
            {
                return null;
            }

            FaxSendingStatus ret = new FaxSendingStatus();
            // Negative counts are reported as zero; for example, CurrentPage -1 gives
            // CurrentTransmissionPage 0, and 3 stays 3.
            ret.CurrentTransmissionPage = status.CurrentPage >= 0 ? status.CurrentPage : 0;
            ret.TotalPages = status.TotalPages >= 0 ? status.TotalPages : 0;
            ret.RemoteID = status.RemoteID;
            ret.FaxUID = status.ID;

            // simplified status mapping for WSAPI
            switch (status.Status)
            {
                case SendStatus.Pending:
                    ret.Status = SendingStatus.Pending;
                    break;

                case SendStatus.Sent:
                    ret.Status = SendingStatus.Sent;
                    break;

                case SendStatus.Failed:
                    ret.Status = SendingStatus.Failed;
                    break;

                case SendStatus.Queued:
                    ret.Status = SendingStatus.Queued;
                    break;

                case SendStatus.Cancelled:
                    ret.Status = SendingStatus.Cancelled;
                    break;

                case SendStatus.Sending:
                    ret.Status = SendingStatus.Sending;
                    break;

                case SendStatus.Done:
                    ret.Status = SendingStatus.Done;
                    break;

                case SendStatus.Requeued:
                    ret.Status = SendingStatus.Requeued;
                    break;

                case SendStatus.Convertattachment:
                    ret.Status = SendingStatus.ConvertingAttachment;
                    break;

                case SendStatus.Preparing:
                    ret.Status = SendingStatus.Preparing;
                    break;

                case SendStatus.NotDorneNixUser:
                    ret.Status = SendingStatus.NotDorneNixUser;
                    break;

                case SendStatus.NoRecipients:
                    ret.Status = SendingStatus.NoRecipients;
                    break;

                case SendStatus.InvalidDemandLine:
                    ret.Status = SendingStatus.InvalidDemandLine;
                    break;

                case SendStatus.InvalidBillingCode:
                    ret.Status = SendingStatus.InvalidBillingCode;
                    break;

                // Any store status not listed above is reported to callers as Done.
                default:
                    ret.Status = SendingStatus.Done;
                    break;
            }

            return ret;
        }


        /// <summary>
        /// Does not use validateFMUser; the authenticator checks the email and password directly,
        /// and a null result means the credentials were rejected. On success seven profile fields
        /// are copied into the returned details.
        /// </summary>
        public FMResult getAuthenticatedUserAccount(FMUser user, out FMUserDetails details)
        {
            details = null;

            Base.IFMUserDetails dtl = m_authenticator.getUserDetails(user.Email, user.Password);
            if (dtl == null)
            {
                return FMResult.UserNotValid;
            }

            FMUserDetails info = new FMUserDetails();
            info.Company = dtl.Company;
            info.Department = dtl.Department;
            info.Email = dtl.Email;
            info.FaxNumber = dtl.FaxNumber;
            info.FullName = dtl.FullName;
            info.MobileNumber = dtl.MobileNumber;
            info.TelephoneNumber = dtl.TelephoneNumber;

            details = info;
            return FMResult.Success;
        }
    }
}
