using System;
using System.IO;
using LANDETRO.FM.ML.WSAPI.Base;
using System.Threading;
using LANDETRO.Common.Logging;
using System.Xml.Serialization;

namespace LANDETRO.FM.ML.WSAPI.RetentionManager
{
    public class Retention : IRetention
    {
        protected enum FileImageAction { Move, Copy };

        private const string DELETEDUSERFAXESFOLDER = "DeletedUser";
        protected string m_retentionfolder = string.Empty;
        private const string DEFAULTRETENTIONFOLDER = @"WSAPI\Retention";

        //delete timespan threhsolds        
        protected TimeSpan PERIODICTIMERELAPSE = new TimeSpan(1, 0, 0, 0); //timer set to fire every day
        protected TimeSpan DELETESENDINGFAXESTIMESPAN = new TimeSpan(10, 0, 0, 0); //delete sendingmonitorstatus after 10 days elapse
        private TimeSpan m_moveawaytimespan;
        private TimeSpan m_notificationstimespan;

        //receiving fax queue engine
        private IDBReceiveFaxes m_dbrecvengine;

        //sending fax queue engine
        private IDBSendingFaxes m_dbsendengine;

        //interface to email notifications
        private IEmailNotifications m_notificationmanager;

        //retention timer to be fired daily
        private Timer m_retentiontimer;

        private bool m_init = false;

        //deserialization manager
        private XmlSerializer m_xmlserializer = new XmlSerializer(typeof(DBReceivedFax));

        //threadpool events
        private ManualResetEvent m_procthreadexitevent;
        /// <summary>
        /// The count starts at 1 so that AddCount in the timer callbacks never runs on a counter
        /// that has already reached zero. AddCount throws in that case.
        /// </summary>
        private CountdownEvent m_cdethreadsfinishedcounter = new CountdownEvent(1);

        protected static ILogger _log = LogManager.GetLogger("WSAPI_RETENTION");

        public Retention(IEmailNotifications NotificationManager, string RetentionFaxesFolder)
        {
            setRetentionFolder(RetentionFaxesFolder);            
            m_notificationmanager = NotificationManager;
        }

        protected void setRetentionFolder(string folder)
        {
            // If the path is null, empty or invalid, the folder falls back to the relative
            // default. That default is resolved against the process's current directory.
            if (folder != null && !string.IsNullOrEmpty(folder))
            {
                try
                {
                    m_retentionfolder = Path.GetFullPath(folder);
                    if (!Directory.Exists(m_retentionfolder))
                    {
                        Directory.CreateDirectory(m_retentionfolder);
                    }
                    _log.InfoFormat("Retention folder set to '{0}'", m_retentionfolder);
                    return;
                }
                catch (Exception ex)
                {
                    _log.ErrorFormat("Retention Folder '{0}' is not valid, reverting to default {1}. exception: {2}",
                        folder, DEFAULTRETENTIONFOLDER, ex.Message);
                }
            }
            
            m_retentionfolder = DEFAULTRETENTIONFOLDER;
            _log.InfoFormat("Retention folder defaulted to '{0}' folder", m_retentionfolder);            
        }


        #region IRetention

        /// <summary>
        /// Initializes the retention manager with user-desired retention time spans for move away faxes
        /// and notifiying end-users of impending fax move away.
        /// </summary>
        /// <param name="moveaway">Move away span</param>
        /// <param name="notifications">Notification span</param>
        /// <returns>true if initialized</returns>
        public bool Init(IDBReceiveFaxes DBRecvEngine, IDBSendingFaxes DBSendEngine, TimeSpan moveaway, TimeSpan notifications)
        {            
            // The spans are stored even when Init fails on a null engine below.
            m_moveawaytimespan = moveaway;
            m_notificationstimespan = notifications;

            if (DBRecvEngine == null || DBSendEngine == null)
            {
                _log.Error("Init:: DBEngine is null");
                return false;
            }

            m_dbrecvengine = DBRecvEngine;
            m_dbsendengine = DBSendEngine;
            m_init = true;

            return m_init;
        }

        public bool Start()
        {
            if (!m_init)
            {
                _log.Error("Retention Manager not initialized");
                return false;
            }            
            
            m_procthreadexitevent = new ManualResetEvent(false);
            // Restores the initial count of 1 that a previous Stop released.
            m_cdethreadsfinishedcounter.Reset();
            // A due time of zero makes the first run start right away. After that, the timer fires
            // every PERIODICTIMERELAPSE.
            m_retentiontimer = new Timer(new TimerCallback(timerThreadProc), null, new TimeSpan(0), PERIODICTIMERELAPSE);            

            return true;
        }        

        public void Stop()
        {
            if (m_retentiontimer != null)
            {
                //signal threadpooled methods to exit
                m_procthreadexitevent.Set();                
                // Releases the initial count of 1 that the CountdownEvent was built with. Without
                // this, Wait would never reach zero even when no timer callback is running.
                m_cdethreadsfinishedcounter.Signal();

                // Waits up to 10 seconds (10 * 1000 ms) for any timer callback in progress. Each
                // step of the callback checks the exit event first, so a run still in progress
                // stops at its next step.
                if (!m_cdethreadsfinishedcounter.Wait(10 * 1000))
                {
                    _log.Error("Retention timer threadpool execution terminated abruptly");
                }
                m_retentiontimer.Dispose();
            }
        }

        /// <summary>
        /// Called by delete fax service methods to execute retention policy for deleted user faxes.
        /// </summary>
        /// <param name="deletedfaxes">deleted user faxes. move ALL faxes in one folder, ignoring settings.</param>
        public void RetentionPolicyForDeletedUserFax(DBReceivedFax[] deletedfaxes)
        {
            // This returns at once. The move is done on a thread-pool thread, and that work is not
            // counted by the CountdownEvent that Stop waits on.
            ThreadPool.QueueUserWorkItem(new WaitCallback(DeletedUsersFaxesRetentionThreadProc), deletedfaxes);
        }

        /// <summary>
        /// Threaded execution method to move away user faxes pending deletion to retention folder.        
        /// retention DeleteUser folder is created every time method is invoked. It is assumed that method will be
        /// invoked infrequently.
        /// </summary>
        /// <param name="state">DBReceveFax[] deleted user faxes</param>
        protected void DeletedUsersFaxesRetentionThreadProc(object state)
        {
            if (state == null)
                return;

            DBReceivedFax[] deletedfaxes = (DBReceivedFax[])state;
            string deleteduserspath = Path.Combine(m_retentionfolder, DELETEDUSERFAXESFOLDER);
            
            //create folder if not already existing
            try
            {
                if (!Directory.Exists(deleteduserspath))
                {
                    Directory.CreateDirectory(deleteduserspath);
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("Creating DeletedUsers' faxes folder failded, folder: '{0}', exception: '{1}'", 
                    deleteduserspath, ex.Message);
                return;
            }

            //move files
            foreach (DBReceivedFax fax in deletedfaxes)
            {
                // Images of deleted users are moved rather than copied. This ignores the retention
                // time spans.
                SerializeFaxMetaDataToFolder(fax, deleteduserspath, FileImageAction.Move);
            }
        }

        protected void SerializeFaxMetaDataToFolder(DBReceivedFax fax, string folder, FileImageAction fileaction)
        {
            try
            {
                // The target file keeps the source file name. If a file with that name is already
                // in the folder, File.Move or File.Copy throws, and the XML is then not written
                // for this fax.
                string newfilename = Path.Combine(Path.GetFullPath(folder), Path.GetFileName(fax.ImageFileName));
                string serializedfilename = Path.ChangeExtension(newfilename, ".xml");
                
                //move/copy image file as well
                if (File.Exists(fax.ImageFileName))
                {
                    if (fileaction == FileImageAction.Move)
                    {
                        File.Move(fax.ImageFileName, newfilename);
                    }
                    else
                    {
                        File.Copy(fax.ImageFileName, newfilename);
                    }
                    // The record's path is updated only when the image existed and was moved or
                    // copied, so the serialized XML points at the new location.
                    fax.ImageFileName = newfilename;
                }

                // The XML sits next to the image with the same base name, and an existing XML file
                // of that name is overwritten.
                using (StreamWriter writer = new StreamWriter(serializedfilename))
                {
                    m_xmlserializer.Serialize(writer, fax);
                }
            }
            catch(Exception ex)
            {
                _log.ErrorFormat("SerialzeFaxMetaDataToFolder exception {0}", ex.Message);
            }
        }

        #endregion


        #region ThreadPooled methods

        /// <summary>
        /// Threaded execution method invoked by the timer daily. Methods that do not respond to 
        /// feature switch should be executed on this method.
        /// </summary>
        /// <param name="stateinfo">n/a</param>
        protected void timerThreadProc(object stateinfo)
        {
            // Adds one count for the duration of this run, so Stop's Wait blocks until the run has
            // finished. The count starts at 1 and Stop signals it once, so Wait can only reach
            // zero after every running callback has signalled.
            if (!m_cdethreadsfinishedcounter.TryAddCount())
            {
                return;
            }

            try
            {
                // Checks the exit event with a zero timeout, so this only polls and never blocks. Once
                // Stop has set the event, each remaining step is skipped.
                if (!m_procthreadexitevent.WaitOne(0))
                {
                    // The move-away runs before the expiry warnings. It only picks up faxes whose
                    // notification status is Sent, so a fax warned in this run is not moved until a
                    // later run.
                    MoveAwayOldFaxes();
                }

                if (!m_procthreadexitevent.WaitOne(0))
                {
                    DeleteOldSendingMonitorStatus();
                }            

                if (!m_procthreadexitevent.WaitOne(0))
                {
                    SendFaxTILExpiringWarning();
                }
            }
            catch (Exception ex)
            {
                _log.ErrorFormat("timerThreadProc exception {0}", ex.Message);
            }
            finally
            {
                m_cdethreadsfinishedcounter.Signal();
            }
        }

        /// <summary>
        /// excute notification policy for faxes in existence for notification timespan + move away timespan.
        /// </summary>
        protected void SendFaxTILExpiringWarning()
        {
            DBReceivedFax[] faxestonotify = null;
            // For example, with a move-away span of 30 days and a notification span of 5 days,
            // this gives now minus 25 days. Faxes older than that get warned about 5 days before
            // they are moved away. This uses local time, while MoveAwayOldFaxes uses UTC.
            DateTime notificationdatetime = DateTime.Now - m_moveawaytimespan + m_notificationstimespan;

            _log.Info("Checking for TTL expiring notifications");
            // Only faxes with status None are selected, so a fax that has already been warned is
            // not warned again.
            if (!m_dbrecvengine.GetFaxesOlderThanDate(notificationdatetime, NotificationStatus.NoNotification, out faxestonotify))
            {
                _log.ErrorFormat("SendFaxTILExpiringWarning:: GetFaxesOlderThanData {0} {1} failed",
                    notificationdatetime.ToShortDateString(), notificationdatetime.ToShortTimeString());

                return;
            }

            if (faxestonotify != null && faxestonotify.Length > 0)
            {
                // The status is marked Sent only after the email succeeds. If the email fails, the
                // faxes stay at None and are retried on the next daily run.
                if (m_notificationmanager != null && m_notificationmanager.SendWarningNotificationFaxTILExpiring(faxestonotify, m_moveawaytimespan.Days))
                {
                    //change notification status for sent fax notifications
                    if (!m_dbrecvengine.setFaxesNotificationStatus(faxestonotify, NotificationStatus.ExpiringWarningSent))
                    {
                        _log.Error("SendFaxTILExpiringWarning:: Setting fax notification status to notification sent failed");
                        return;
                    }
                    _log.InfoFormat("{0} notifications sent", faxestonotify.Length);
                }
                else
                {
                    _log.Error("SendFaxTILExpiringWarning:: Sending of notification failed.");
                    return;
                }                
            }
        }

        /// <summary>
        /// moves away old faxes to retention folder and notifies administator of move away via email.
        /// </summary>
        protected void MoveAwayOldFaxes()
        {
            DBReceivedFax[] faxestomoveaway = null;
            // This is UTC, unlike the local-time cutoffs in the other two steps.
            DateTime moveawaydatetime = DateTime.UtcNow - m_moveawaytimespan;

            _log.InfoFormat("Moving to retention faxes older than {0}", moveawaydatetime.ToShortDateString());

            // Selecting only faxes with status Sent means a fax is never moved away unless its
            // owner was warned first.
            if (!m_dbrecvengine.GetFaxesOlderThanDate(moveawaydatetime, NotificationStatus.ExpiringWarningSent, out faxestomoveaway))
            {
                _log.ErrorFormat("MoveAwayOldFaxes:: GetFaxesOlderThanData {0} {1} failed",
                    moveawaydatetime.ToShortDateString(), moveawaydatetime.ToShortTimeString());

                return;
            }

            if (faxestomoveaway != null && faxestomoveaway.Length > 0)
            {
                //create folder if not already existing
                if (!Directory.Exists(m_retentionfolder))
                {
                    Directory.CreateDirectory(m_retentionfolder);
                }
                
                //move files
                foreach (DBReceivedFax fax in faxestomoveaway)
                {
                    // The image is copied, not moved. DeleteFax on the next line is called with
                    // true, and the XML file written here records the new path in the retention
                    // folder.
                    string originalimagefilename = fax.ImageFileName;
                    SerializeFaxMetaDataToFolder(fax, m_retentionfolder, FileImageAction.Copy);

                    // Only the first recipient is passed to DeleteFax. The fax is kept if an
                    // existing image was not copied to the retention folder.
                    if (File.Exists(originalimagefilename) && fax.ImageFileName == originalimagefilename)
                    {
                        _log.WarnFormat("MoveAwayOldFaxes:: Failed copying fax {0} to retention folder", fax.ID);
                        continue;
                    }
                    if (!m_dbrecvengine.DeleteFax(fax.Recipients[0], fax.ID, true))
                    {
                        _log.WarnFormat("MoveAwayOldFaxes:: Failed deleting fax {0} from DB", fax.ID);
                    }

                    _log.InfoFormat("Moved to retention folder fax {0}", fax.ImageFileName);                    
                }

                //send notification email
                if (m_notificationmanager == null || !m_notificationmanager.SendFaxDeletedNotification(faxestomoveaway, m_retentionfolder, m_moveawaytimespan.Days))
                {
                    _log.Error("MoveAwayOldFaxes:: Failed sending delete notification.");
                }
            }
        }

        /// <summary>
        /// deletes old sending monitor status
        /// </summary>
        protected void DeleteOldSendingMonitorStatus()
        {
            DateTime dt = DateTime.Now - DELETESENDINGFAXESTIMESPAN;
            if (!m_dbsendengine.deleteSendingStatusOlderThan(dt))
            {
                _log.Error("DeleteOldSendingMonitorStatus:: Delete outdated Sending Status failed");
            }
        }

        #endregion
    }
}
