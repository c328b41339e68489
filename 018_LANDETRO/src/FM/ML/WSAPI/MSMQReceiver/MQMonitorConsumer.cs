using System;
using System.Collections.Generic;
using System.Linq;
using LANDETRO.FM.ML.WSAPI.Base;
using LANDETRO.Common.Logging;

namespace LANDETRO.FM.ML.WSAPI.MSMQReceiver
{
    /// <summary>
    /// Consumer for send progress updates on a single queue with recovery off, so every failed
    /// update is committed and lost.
    /// </summary>
    public class MQMonitorConsumer : MQConsumerBase, IMSMQMonitor
    {
      protected IDBSendingFaxes m_DBEngine;


      public MQMonitorConsumer()
        : base("fmwsapimom","wsapimonrx",1,false)
        { 
            //the receive does not require any individual properties for init. It will use the ones from the base class
        }

      public bool Init(IDBSendingFaxes DBEngine)
        {
            if (DBEngine == null)
            {
                _log.Error("Database engine is null");
                return false;
            }
            m_DBEngine = DBEngine;
            return true;
        }


        protected override bool processReceivedPropertyBagMsg(IDictionary<string, object> messagecontents)
        {
             DBFaxSendStatus statusinfo = new DBFaxSendStatus();

           
             foreach (KeyValuePair<string, object> val in messagecontents)
             {
                 switch (val.Key)
                 {
                     // Casts the integer straight to SendStatus with no range check.
                     case "status": statusinfo.Status = (SendStatus)System.Convert.ToInt32(val.Value);  break;
                     case "pages": statusinfo.TotalPages = System.Convert.ToInt32(val.Value); break;
                     case "currentpage": statusinfo.CurrentPage = System.Convert.ToInt32(val.Value); break;
                     case "remoteid": statusinfo.RemoteID = System.Convert.ToString(val.Value); break;
                     case "uid":
                         {
                             try
                             {
                                 // Only the uid conversion is guarded; a failure here returns
                                 // false rather than throwing. A message without uid leaves ID at
                                 // its default value.
                                 statusinfo.ID = System.Convert.ToInt64(val.Value);
                             }
                             catch (Exception ex)
                             {
                                 _log.ErrorFormat("processReceivedPropertyBagMsg: failed converting ID {0} exception: {1}", val.Value.ToString(), ex.Message);
                                 return false;
                             }

                             break;
                         }



                     default:
                         // Unknown keys are logged, and a null value throws here.
                         _log.InfoFormat("Received Monitor message {0} {1}", val.Key, val.Value.ToString());
                         break;

                 }
             }


             if (m_StopEvent.WaitOne(0, false))
             {
                 _log.Info("processReceivedPropertyBagMsg: stop signaled, aborting message and terminating");
                 return false;
             }


             //update the sending statistics
             if (m_DBEngine == null)
             {
                 _log.Error("processReceivedPropertyBagMsg: DB Engine is null!");
                 return false;
             }


             if (m_DBEngine.updateSendingFaxStatus(statusinfo.ID, statusinfo) == false)
             {
                 _log.Error("processReceivedPropertyBagMsg:: Failed updating sending fax monitor update");
                 return false;
             }


             return true;
        }
    }
}
