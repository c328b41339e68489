using System;
using System.Collections.Generic;
using LANDETRO.FM.ML.WSAPI.FMDataContract;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;
using System.IO;
using System.ServiceModel;

namespace LANDETRO.FM.ML.WSAPI
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, Namespace = "DorneNix")]
    public class FMSendReceive : FMServiceBase, IFMSendReceive
    {
        protected IDBReceiveFaxes m_dbrecengine;
        protected IDBSendingFaxes m_dbsendengine;
        protected ISendFax m_sendfaxengine;

        // use pageing from DB for CheckForUnreadFaxes() method
        private const bool USEPAGING = true;
        private const int PAGESIZE = 100;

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

        ~FMSendReceive()
        {
            if (m_authenticator.isInitialized)
            {
                m_authenticator.Close();
            }
        }

        public FMResult SendFax(FMUser user, UserDetails senderdetails, List<UserDetails> recipients, MessageDetails messagedetails, out FaxJobID[] faxjobids)
        {
            _log.Info(">>SendFax");

            faxjobids = null;

            if (senderdetails == null)
            {
                return FMResult.InvalidSender;
            }
            if (recipients == null)
            {
                return FMResult.InvalidRecipient;
            }
            if (messagedetails == null)
            {
                return FMResult.EmptyMessage;
            }

            CallerSource source;
            if (!validateFMUser(user, out source))
            {
                _log.Warn("SendFax::WSAPI User Authentication failed");
                return FMResult.UserAuthenticationFailed;
            }

            if (recipients.Count <= 0)
            {
                _log.Warn("SendFax:: No Recipients");
                return FMResult.InvalidRecipient;
            }

            if (string.IsNullOrEmpty(senderdetails.Email))
            {
                _log.Warn("SendFax:: Sender email not set!");
                return FMResult.NoSenderEmailAddress;
            }

            // OK, good enough, try sending
            FMResult res = m_sendfaxengine.SendFaxJob(source, senderdetails, recipients, messagedetails, out faxjobids);
            _log.InfoFormat("<<SendFax Result:{0}", res.ToString());

            return res;
        }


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

                receivedfaxes = new ReceivedFaxDetails[recs.Length];

                int q = 0;
                foreach (DBReceivedFax fax in recs)
                {
                    receivedfaxes[q++] = toReceivedFaxDetails(fax);
                }

                _log.InfoFormat("<< CheckForUnreadFaxes {0} faxes", q);
            }
            else
            {
                _log.Error("<< CheckForUnreadFaxes - User not valid");
                return FMResult.UserAuthenticationFailed;
            }

            return FMResult.OK;
        }

        protected ReceivedFaxDetails toReceivedFaxDetails(DBReceivedFax fax)
        {
            if (fax == null) return null;
            ReceivedFaxDetails ret = new ReceivedFaxDetails();
            ret.FaxUID = fax.ID;
            ret.NosPages = fax.Pages;
            ret.WhenReceived = fax.ReceivedTime;
            ret.Resolution = fax.Resolution == DBFaxResolution.Normal ? FaxResolution.Standard : FaxResolution.Fine;
            ret.DTMF_DID = fax.DTMF;
            ret.RemoteID = fax.RemoteID;
            return ret;
        }

        public FMResult GetNextFax(FMUser user, out ReceivedFaxDetails faxdetails, out FileData fax)
        {
            fax = null;
            faxdetails = null;

            _log.Info(">> GetNextFax");

            // validate user
            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserAuthenticationFailed;
            }

            // get the oldest received fax for this user
            DBReceivedFax recfax = null;
            if (!m_dbrecengine.GetNextFaxForUser(user.Email, NextFaxSearchCriteria.OldestUnsetFaxFirst, null, out recfax))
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
                    fax.Filename = Path.GetFileName(recfax.ImageFileName);
                    _log.InfoFormat("GetNextFax:: Fetching fax {0}", recfax.ImageFileName);
                    fax.Data = File.ReadAllBytes(recfax.ImageFileName);
                }
                catch (Exception e)
                {
                    _log.ErrorFormat("GetNextFax:: exception while reading fax image data, exception: '{0}'", e.Message);
                    return FMResult.FileSystemError;
                }
            }
            else
            {
                // no faxes available for this user
                return FMResult.NoFaxAvailable;
            }

            _log.Info("<< GetNextFax");
            return FMResult.OK;
        }

        public FMResult GetNextFaxByCriteria(FMUser user, SearchCriteria criteria, string criteriavalue, out ReceivedFaxDetails faxdetails, out FileData fax)
        {
            fax = null;
            faxdetails = null;


            // validate user
            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserAuthenticationFailed;
            }

            // get the oldest received fax for this user
            DBReceivedFax recfax = null;

            Base.NextFaxSearchCriteria newcriteria = (criteria == SearchCriteria.OldestUnsetFaxThatMatchesDTMFDID) ? Base.NextFaxSearchCriteria.OldestUnsetFaxThatMatchesDTMFDID : Base.NextFaxSearchCriteria.OldestUnsetFaxThatMatchesRemoteID;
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
                    return FMResult.FileSystemError;
                }
            }
            return FMResult.OK;
        }

        public FMResult DeleteFax(FMUser user, long FaxID)
        {
            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserAuthenticationFailed;
            }

            if (!m_dbrecengine.DeleteFax(user.Email, FaxID, true))
            {
                return FMResult.DBError;
            }

            return FMResult.OK;
        }

        public FMResult GetSendingFaxStatusUpdates(FMUser user, long FaxJobID, out FaxSendingStatus FaxStatus)
        {
            FaxStatus = null;

            if (user == null || !validateFMUser(user))
            {
                return FMResult.UserAuthenticationFailed;
            }

            if (m_dbsendengine == null)
            {
                _log.Error("GetSendingFaxStatusUpdates:: Sending DB is null");
                return FMResult.NoDBConnection;
            }

            DBFaxSendStatus rfstatus;
            if (!m_dbsendengine.getSendingFaxStatus(FaxJobID, out rfstatus))
            {
                _log.Error("GetSendingFaxStatusUpdates:: failed reading data from DB");
                return FMResult.DBError;
            }

            // make return data
            FaxStatus = toFaxSendingStatus(rfstatus);

            return FMResult.OK;
        }



        // used by method above
        protected FaxSendingStatus toFaxSendingStatus(DBFaxSendStatus status)
        {
            if (status == null)
            {
                return null;
            }

            FaxSendingStatus ret = new FaxSendingStatus();
            ret.CurrentTransmissionPage = status.CurrentPage >= 0 ? status.CurrentPage : 0;
            ret.TotalPages = status.TotalPages >= 0 ? status.TotalPages : 0;
            ret.RemoteID = status.RemoteID;
            ret.FaxUID = status.ID;

            // simplified status mapping for WSAPI
            switch (status.Status)
            {
                case SendStatus.SentFaxSuccessfully:
                    ret.Status = SendingStatus.Done;
                    break;

                case SendStatus.QueuedForSending:
                    ret.Status = SendingStatus.Queued;
                    break;

                case SendStatus.InProgress:
                    ret.Status = SendingStatus.InProgress;
                    break;

                case SendStatus.Deleted:
                    ret.Status = SendingStatus.Done;
                    break;

                case SendStatus.SendFailedCallFailed:
                    ret.Status = SendingStatus.NoAnswer;
                    break;

                case SendStatus.SendFailedDeviceInUse:
                    ret.Status = SendingStatus.DeviceInUse;
                    break;

                case SendStatus.WaitingForRetry:
                    ret.Status = SendingStatus.Queued;
                    break;

                case SendStatus.SendFailedConversionServerError:
                    ret.Status = SendingStatus.ConversionServerError;
                    break;

                case SendStatus.SendFailedFileFormatError:
                    ret.Status = SendingStatus.FileFormatError;
                    break;

                case SendStatus.SendFailedTiffToFaxInternalError:
                    ret.Status = SendingStatus.TiffToFaxInternalError;
                    break;

                case SendStatus.SendFailedGenericError:
                    ret.Status = SendingStatus.GenericError;
                    break;

                case SendStatus.SendFailedCurrentTransmitDataLost:
                    ret.Status = SendingStatus.CurrentTransmitDataLost;
                    break;

                case SendStatus.TransmissionInitialized:
                    ret.Status = SendingStatus.TransmissionInitialized;
                    break;

                case SendStatus.InitializationOfTransmissionFailed:
                    ret.Status = SendingStatus.InitializationOfTransmissionFailed;
                    break;

                default:
                    ret.Status = SendingStatus.Done;
                    break;
            }

            return ret;
        }


        public FMResult getAuthenticatedUserAccount(FMUser user, out FMUserDetails details)
        {
            details = null;

            Base.IFMUserDetails dtl = m_authenticator.getUserDetails(user.Email, user.Password);
            if (dtl == null)
            {
                return FMResult.UserAuthenticationFailed;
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
            return FMResult.OK;
        }
    }
}
