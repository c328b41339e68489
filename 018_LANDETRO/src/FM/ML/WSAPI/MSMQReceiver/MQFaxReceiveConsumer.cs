using System;
using System.Collections.Generic;
using System.Linq;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;

namespace LANDETRO.FM.ML.WSAPI.MSMQReceiver
{
    /// <summary>
    /// Consumer for the fax receive queue: saves incoming faxes and adds or deletes users, with
    /// recovery enabled over 5 queues.
    /// </summary>
    public class MQFaxReceiveConsumer : LANDETRO.FM.ML.WSAPI.MSMQReceiver.MQConsumerBase, IMSMQReceiver
    {
        //Special commands for user addition and database
        protected const ushort COMMANDACTION_INCOMINGFAX = 0;
        protected const ushort COMMANDACTION_ADDUSER = 1;
        protected const ushort COMMANDACTION_DELETEUSER = 2;

        protected IDBReceiveFaxes m_DBEngine;
        protected IRetention m_retentionmanager;


        public MQFaxReceiveConsumer() : base("fmwsapimm","wsapimmrx",5,true) { 
        //the receive does not require any individual properties for init. It will use the ones from the base class
        }

        /// <summary>
        /// Both dependencies must be non-null; nothing else checks for this, and messages that
        /// arrive before Init fail the null check at 594.
        /// </summary>
        public bool Init(IDBReceiveFaxes DBEngine, IRetention RetentionManager)
        {
            if (DBEngine == null)
            {
                _log.Error("Database engine is null");
                return false;
            }


            if (RetentionManager == null)
            {
                _log.Error("Retention Manager is null");
                return false;
            }

            m_DBEngine = DBEngine;
            m_retentionmanager = RetentionManager;
            
            return true;
        }



        protected override bool processReceivedPropertyBagMsg(IDictionary<string, object> messagecontents)
        {
        

            //parse out the messagecontents into the DBRecievedFax struct that is used to put data in database
            DBReceivedFax rxfax = new DBReceivedFax();

            // Stays -1 when the message has no commandid, and -1 falls to the default case, which
            // handles the message as an incoming fax.
            int CommandID = -1;


            foreach (KeyValuePair<string, object> val in messagecontents)
            {
                switch (val.Key)
                {
                    // Convert throws on bad values; the base class catches the exception and
                    // handles the message as failed.
                    case "commandid": CommandID = System.Convert.ToInt32(val.Value); break;
                    case "faxfilename": rxfax.ImageFileName =System.Convert.ToString(val.Value);break;
                    case "receivedtime": rxfax.ReceivedTime = System.Convert.ToDateTime(val.Value); break;
                    case "recipients": rxfax.Recipients = parseRecipients(System.Convert.ToString(val.Value)); break;
                    case "pages": rxfax.Pages = System.Convert.ToInt32(val.Value); break;
                    case "highres": rxfax.Resolution = System.Convert.ToBoolean(val.Value) == false ? DBFaxResolution.Low : DBFaxResolution.High; break;
                    case "remoteid": rxfax.RemoteID = System.Convert.ToString(val.Value); break;
                    case "dtmf": rxfax.DTMF = System.Convert.ToString(val.Value); break;
                    
                    default:
                        break;
                }
            }


            if (m_StopEvent.WaitOne(0, false))
            {
                _log.Info("processReceivedPropertyBagMsg: stop signaled, aborting message and terminating");
                return false;
            }


            DBReceivedFax[] rmvfiles = null;
            if (m_DBEngine != null)
            {
                switch (CommandID)
                {

                    //Default command ID is Incomning Fax
                    case COMMANDACTION_INCOMINGFAX:
                        // A false result is passed back as a failure so that, with recovery on,
                        // the transaction is aborted and the fax is kept.
                        if (m_DBEngine.SaveReceivedFax(rxfax) == false)
                        {
                            _log.Error("processReceivedPropertyBagMsg: Error writing to database, aborting MSMQ Transaction");
                            return false;
                        }
                        break;

                    // Recipients is null if the message had no recipients key, and the foreach
                    // then throws. A failure part way through leaves earlier users added, and a
                    // retry adds them again.
                    case COMMANDACTION_ADDUSER:
                        //For add user command MSMQReceiverConsumer will create all the user one by one
                        foreach (string rcp_user in rxfax.Recipients)
                        {
                            if (m_DBEngine.AddUser(rcp_user) == false)
                            {
                                _log.ErrorFormat("processReceivedPropertyBagMsg: Error adding user '{0}'", rcp_user);
                                return false;
                            }
                            else
                            {
                                _log.Info("Add User Command succeeded");
                            }
                        }
                        break;

                    case COMMANDACTION_DELETEUSER:
                        //For deletion user command delete the user one at a time
                        foreach (string rcp_user in rxfax.Recipients)
                        {
                            rmvfiles = null;
                            // Retention is applied per user right after that user's delete, so a
                            // later failure does not undo files already handled.
                            if (m_DBEngine.DeleteUserData(rcp_user, out rmvfiles) == false)
                            {
                                _log.ErrorFormat("processReceivedPropertyBagMsg: Error deleting user '{0}'", rcp_user);
                                return false;
                            }
                            else
                            {
                                _log.Info("Delete User Command succeeded");
                                //apply retention policies to files
                                m_retentionmanager.RetentionPolicyForDeletedUserFax(rmvfiles);
                            }
                        }
                        break;

                    default:
                        goto case COMMANDACTION_INCOMINGFAX;
                };

            }
            else
            {
                return false;
            }


            return true;
        }
    }
}
